/*
 * A mutable record for one text effect layer: a color, X and Y offsets and a TextEffectStyle, each
 * held in a private field behind a property. Being a record, two instances with equal field values
 * compare equal.
 */
#nullable disable
namespace ZenroRo.Drawing.Abstractions;


public record TextEffect
{
    private ColorARBG color;
    private int offsetX;
    private int offsetY;
    private TextEffectStyle style;
    public ColorARBG Color
    {
        get
        {
            return color;
        }
        set
        {
            color = value;
        }
    }
    public int OffsetX
    {
        get
        {
            return offsetX;
        }
        set
        {
            offsetX = value;
        }
    }
    public int OffsetY
    {
        get
        {
            return offsetY;
        }
        set
        {
            offsetY = value;
        }
    }
    public TextEffectStyle Style
    {
        get
        {
            return style;
        }
        set
        {
            style = value;
        }
    }
    /// <summary>
    /// The color starts as opaque black (A 255, R, G and B 0). Offsets start at 0, and the style
    /// starts at Normal, the enum's zero value.
    /// </summary>
    public TextEffect()
    {
        color = new ColorARBG()
        {
            A = 255,
            R = 0,
            G = 0,
            B = 0,
        };
    }
}
