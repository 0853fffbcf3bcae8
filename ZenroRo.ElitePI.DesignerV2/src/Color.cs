/*
 * Holds a colour as four bytes and converts it to and from the V1 "$AABBGGRR" text form and a DTO.
 * The text form keeps its first byte inverted against A: FromArgb and ColorFromHexString store 255
 * minus that byte, and ToHexString subtracts it again, so text round-trips unchanged.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;

namespace ZenroRo.ElitePI.DesignerV2
{
    public record Color : IColorRO, IColorUpdate
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte B { get; set; }

        public byte G { get; set; }

        internal static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            // Alpha is stored inverted, so passing a = 0 gives A = 255.
            return new Color() { A = (byte)(255 - a), B = b, G = g, R = r };
        }

        
        /// <summary>
        /// Returns the color needed to create the V1 string
        /// e.g. $FF0000FF
        /// </summary>
        internal string ToHexString()
        {
            return string.Format("${0:X2}{1:X2}{2:X2}{3:X2}", 255 - A, B, G, R);
        }

        /// <summary>
        /// Example: "$FF0000FF" reads AA=FF, BB=00, GG=00, RR=FF, giving A=0, R=255, G=0, B=0, and
        /// ToHexString writes "$FF0000FF" again. A string shorter than nine characters makes
        /// Substring throw ArgumentOutOfRangeException, which is not wrapped here.
        /// </summary>
        public static Color ColorFromHexString(string value)
        {
            // $AABBGGRR = ARGB(255-AA, RR, GG, BB);
            if (value.StartsWith("$"))
            {

                try
                {
                    return Color.FromArgb(
                        hexbyte(value.Substring(1, 2)),       // A
                        hexbyte(value.Substring(7, 2)),       // R
                        hexbyte(value.Substring(5, 2)),       // G
                        hexbyte(value.Substring(3, 2))        // B
                );
                }
                catch (FormatException ex)
                {
                    // Non-hex digits surface as ArgumentException, with the parse failure as the
                    // inner exception.
                    throw new ArgumentException("Invalid color string", nameof(value), ex);
                }
            }

            throw new ArgumentException("Invalid color string", nameof(value));
        }

        private static byte hexbyte(string value)
        {
            return byte.Parse(value,
                                System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        private static int hexint(string value)
        {
            return int.Parse(value,
                                System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// DTO channels are copied as they are, with no alpha inversion, unlike the hex form.
        /// </summary>
        internal static Color CreateFromDTO(ColorDTO color)
        {
            return new Color() { A = color.A, B = color.B, G = color.G, R = color.R };
        }

        internal ColorDTO AsDTO()
        {
            return new ColorDTO() { A = this.A, B = this.B, G = this.G, R = this.R };
        }
    }
}
