/*
 * Control whose Type is fixed to EMSType, ignoring assigned values.
 */
namespace ZenroRo.ElitePI.DesignerV2.Controls;

public class EMSControl : Control
{
    public override string Type => "EMSType";
}
