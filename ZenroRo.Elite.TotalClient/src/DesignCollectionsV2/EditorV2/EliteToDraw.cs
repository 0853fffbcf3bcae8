/*
 * Converts design-side text styling values into the drawing library's types: effect style, font
 * style flags, alignment, colour, and the x/y offset of a text effect from its direction and
 * depth. The class holds no state, and each method is an independent mapping. Unlisted enum values
 * fall back to defaults: no effect, left alignment, or a positive depth offset.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using AbstractsDraw = ZenroRo.Drawing.Abstractions;
namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal class EliteToDraw : IEliteDesignToDrawingConverter
    {
        /// <summary>
        /// Any effect style other than Shadow, Border or Fill maps to None.
        /// </summary>
        public AbstractsDraw.TextEffectStyle MapEliteEffectStyle(EffectStyle effectStyle)
        {
            return effectStyle switch
            {
                EffectStyle.Shadow => AbstractsDraw.TextEffectStyle.Shadow,
                EffectStyle.Border => AbstractsDraw.TextEffectStyle.Border,
                EffectStyle.Fill => AbstractsDraw.TextEffectStyle.Fill,
                _ => AbstractsDraw.TextEffectStyle.None,
            };
        }

        /// <summary>
        /// Each of Bold, Italic and Underline is OR-ed in separately, so Bold|Underline becomes
        /// Bold|Underline in the drawing enum. Any other design flag is dropped.
        /// </summary>
        public AbstractsDraw.FontDrawingStyle MapEliteFontStyle(DesignFontStyle style)
        {
            AbstractsDraw.FontDrawingStyle newStyle = AbstractsDraw.FontDrawingStyle.Normal;
            if (style.HasFlag(DesignFontStyle.Bold))
            {
                newStyle |= AbstractsDraw.FontDrawingStyle.Bold;
            }

            if (style.HasFlag(DesignFontStyle.Italic))
            {
                newStyle |= AbstractsDraw.FontDrawingStyle.Italic;
            }

            if (style.HasFlag(DesignFontStyle.Underline))
            {
                newStyle |= AbstractsDraw.FontDrawingStyle.Underline;
            }

            return newStyle;
        }

        /// <summary>
        /// Any alignment other than Left, Center or Right falls back to Left.
        /// </summary>
        public AbstractsDraw.TextDrawingAlignment MapEliteAlignment(TextAlignment align)
        {
            return align switch
            {
                TextAlignment.Left => AbstractsDraw.TextDrawingAlignment.Left,
                TextAlignment.Center => AbstractsDraw.TextDrawingAlignment.Center,
                TextAlignment.Right => AbstractsDraw.TextDrawingAlignment.Right,
                _ => AbstractsDraw.TextDrawingAlignment.Left
            };
        }

        /// <summary>
        /// The result is always opaque (alpha 255), whatever the source colour.
        /// </summary>
        public AbstractsDraw.ColorARBG MapEliteColorToDrawColor(ColorDTO eliteColor)
        {
            return new AbstractsDraw.ColorARBG { R = eliteColor.R, G = eliteColor.G, B = eliteColor.B, A = byte.MaxValue };
        }

        /// <summary>
        /// Used together with MapYOffset to place an effect relative to the text. For example,
        /// UpLeft with depth 3 gives (-3, -3), Down gives (0, 3), and DownRight or any unlisted
        /// direction gives (3, 3), so the default is down-right.
        /// </summary>
        public int MapXOffset(EffectDirection direction, int depth)
        {
            return direction switch
            {
                // Left, Up Left, Down Left -> Offset X = -depth
                EffectDirection.DownLeft => -depth,
                EffectDirection.Left => -depth,
                EffectDirection.UpLeft => -depth,

                // Up, Down -> Offset X = 0
                EffectDirection.Up => 0,
                EffectDirection.Down => 0,
                // Default: Offset X = depth
                _ => depth,
            };
        }

        /// <summary>
        /// Directions not listed here, such as Down and DownLeft, take the positive depth, moving
        /// the effect downward.
        /// </summary>
        public int MapYOffset(EffectDirection direction, int depth)
        {
            return direction switch
            {
                // Up, Up Left, Up Right -> Offset Y = -depth
                EffectDirection.Up => -depth,
                EffectDirection.UpRight => -depth,
                EffectDirection.UpLeft => -depth,

                // Left, Right -> Offset Y = 0
                EffectDirection.Right => 0,
                EffectDirection.Left => 0,
                // Default: Offset Y = depth
                _ => depth,
            };
        }
    }
}
