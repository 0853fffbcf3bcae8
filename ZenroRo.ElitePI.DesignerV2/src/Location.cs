using System.Globalization;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.ElitePI.DesignerV2;

/// <summary>
/// A rectangle on the design, in pixels.
/// </summary>
public record Rect
{
    public int Left { get; init; }
    public int Top { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }

    public RectDTO AsDTO() => new() { Left = Left, Top = Top, Width = Width, Height = Height };
}

/// <summary>
/// Where a control sits and how it shows, stored as one line
/// <c>Location=left,top,width,height,car,locked,visible,flags,layer,hidelayer,name</c>; locked and
/// visible are 1 or 0, flags and the layers may be empty, and the name takes the rest of the line.
/// </summary>
public class Location
{
    private const string KEY = "Location";

    public Rect Bounds { get; set; } = new();
    public int CarNumber { get; set; }
    public bool Locked { get; set; }
    public bool Visible { get; set; } = true;
    public int? Flags { get; set; }
    public int? Layer { get; set; }
    public int? HideLayer { get; set; }
    public string ElementName { get; set; } = string.Empty;

    public static Location Parse(string text, Location location)
    {
        var fields = text.Split(',', 11);
        int Number(int index) => index < fields.Length && int.TryParse(fields[index].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        int? OptionalNumber(int index) => index < fields.Length && int.TryParse(fields[index].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;

        location.Bounds = new Rect { Left = Number(0), Top = Number(1), Width = Number(2), Height = Number(3) };
        location.CarNumber = Number(4);
        location.Locked = Number(5) != 0;
        location.Visible = fields.Length <= 6 || Number(6) != 0;
        location.Flags = OptionalNumber(7);
        location.Layer = OptionalNumber(8);
        location.HideLayer = OptionalNumber(9);
        location.ElementName = fields.Length > 10 ? fields[10] : string.Empty;
        return location;
    }

    public IReadOnlyList<string> GetSectionLineItems() =>
    [
        string.Create(CultureInfo.InvariantCulture,
            $"{KEY}={Bounds.Left},{Bounds.Top},{Bounds.Width},{Bounds.Height},{CarNumber},{(Locked ? 1 : 0)},{(Visible ? 1 : 0)},{Flags},{Layer},{HideLayer},{ElementName}")
    ];

    public LocationDTO AsDTO() => new()
    {
        Bounds = Bounds.AsDTO(),
        CarNumber = CarNumber,
        ElementName = ElementName,
        Flags = Flags,
        HideLayer = HideLayer,
        Layer = Layer,
        Locked = Locked,
        Visible = Visible,
    };
}
