/*
 * A control that only overrides its reported type name, as AdvancedType.
 */
namespace ZenroRo.ElitePI.DesignerV2.Controls
{
      public class AdvancedControl : Control
      {
            public override string Type => "AdvancedType";

      }
}
