/*
 * An immutable ARGB color record with byte channels, conversion to "#RRGGBB" or "#AARRGGBB" text,
 * and parsing back from those forms. Parsing strips leading '#', checks the length, then reads
 * each two-digit pair as base 16. Any conversion failure is rethrown as an ArgumentException that
 * carries the input and the original exception as its cause.
 */
using System;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements
{
    public record ColorDTO : IColorRO
    {
        /// <summary>
        /// Opaque black: alpha 255 with all color channels 0.
        /// </summary>
        public static ColorDTO Default = new ColorDTO { A = 255, B = 0, G = 0, R = 0 };



        public byte A
        {
            get;

            init;

        }

        public byte B
        {
            get;

            init;

        }

        public byte G
        {
            get;

            init;

        }

        public byte R
        {
            get;

            init;

        }

        /// <summary>
        /// Each channel is written as two uppercase hex digits and alpha is dropped, so R=255,
        /// G=128, B=0 gives "#FF8000".
        /// </summary>
        public string AsHexRGB()
        {
            return $"#{this.R:X2}{this.G:X2}{this.B:X2}";
        }

        public string AsHexARGB()
        {
            return $"#{this.A:X2}{this.R:X2}{this.G:X2}{this.B:X2}";
        }

        public static ColorDTO CreateFromHexRGB(string hexRGB)
        {
            // TrimStart removes every leading '#', so "##FF8000" also passes; the six-character
            // check counts only what remains.
            string working = hexRGB.TrimStart('#');

            if (working.Length != 6)
            {
                throw new ArgumentException("Invalid length for hex color format. Expecting [#]RRGGBB actual '" + hexRGB + "'");
            }

            try
            {
                // Colors parsed from RGB text are always fully opaque.
                return new ColorDTO
                {
                    A = 255,
                    R = Convert.ToByte(working.Substring(0, 2), 16),
                    G = Convert.ToByte(working.Substring(2, 2), 16),
                    B = Convert.ToByte(working.Substring(4, 2), 16)
                };

            }
            catch (Exception cause)
            {
                throw new ArgumentException("Invalid hex color format. Expecting [#]RRGGBB actual '" + hexRGB + "'", cause);
            }
        }

        public static ColorDTO CreateFromHexARGB(string hexARGB)
        {
            string working = hexARGB.TrimStart('#');

            if (working.Length != 8)
            {
                throw new ArgumentException("Invalid length for hex color format. Expecting [#]AARRGGBB actual '" + hexARGB + "'");
            }

            try
            {
                // Alpha comes first in the string, so "#80FF8000" yields A=128, R=255, G=128, B=0.
                return new ColorDTO
                {
                    A = Convert.ToByte(working.Substring(0, 2), 16),
                    R = Convert.ToByte(working.Substring(2, 2), 16),
                    G = Convert.ToByte(working.Substring(4, 2), 16),
                    B = Convert.ToByte(working.Substring(6, 2), 16)
                };
            }
            catch (Exception cause)
            {
                throw new ArgumentException("Invalid hex color format. Expecting [#]AARRGGBB actual '" + hexARGB + "'", cause);
            }
        }
    }
}
