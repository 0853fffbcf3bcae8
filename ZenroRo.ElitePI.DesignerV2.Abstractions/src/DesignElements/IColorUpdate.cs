/*
 * Write-only counterpart of the colour view, setting each byte channel separately.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IColorUpdate
{
    byte A { set; }
    byte B { set; }
    byte G { set; }
    byte R { set; }
}
