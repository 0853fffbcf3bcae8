namespace ZenroRo.ElitePI.DesignerV2.Controls;

/// <summary>
/// The core control 'Control Element'
/// </summary>
public class GenericControl : Control
{

}
