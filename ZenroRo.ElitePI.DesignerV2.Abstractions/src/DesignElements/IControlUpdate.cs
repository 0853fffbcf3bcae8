/*
 * Write-only counterpart of the read-only control contract, with the same eleven properties. Each
 * one can be set, but none can be read back through this interface.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IControlUpdate
{
    string AdvType { set; }

    DisplayElementDTO BaseElement { set; }

    RectDTO Bounds { set; }

    int CarNumber { set; }

    string EMSType { set; }

    LocationDTO Location { set; }

    bool Locked { set; }

    string Name { set; }

    string SectionName { set; }

    string Type { set; }

    bool Visible { set; }
}
