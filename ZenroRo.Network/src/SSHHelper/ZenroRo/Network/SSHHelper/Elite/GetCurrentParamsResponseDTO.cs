/*
 * Holds the device parameters read by a remote query and turns two of its text fields into typed
 * values, falling back to zeros when the text does not parse.
 */
namespace ZenroRo.Network.SSHHelper.ZenroRo.Network.SSHHelper.Elite
{
    public record GetCurrentParamsResponseDTO
    {
        public string? ExecutablePath { get; set; }

        public string? ParamConfigFilename { get; set; }

        public string? ProductVerTextOnly { get; set; }

        public string? ScreenWidthHeigth { get; set; }

        public Version GetVersionOfDefault()
        {
            // Version.TryParse needs two to four numeric parts, so "1.2.3" parses, while null,
            // "abc" or just "1" fall through to 0.0.0.0.
            if (Version.TryParse(ProductVerTextOnly, out var v))
            {
                return v;
            }

            return new Version(0, 0, 0, 0);
        }

        public (int Width, int Height) GetResolutionOrDefault()
        {
            // Expects "WIDTHxHEIGHT", e.g. "1024x768"; any other form, or null, gives (0, 0).
            string[] strarr = (ScreenWidthHeigth??string.Empty).Split('x');
            // The split is case-sensitive, so "1024X768" stays one part and gives (0, 0).
            if (strarr.Length == 2
                && int.TryParse(strarr[0], out var width)
                && int.TryParse(strarr[1], out var height)
                )
            {
                return (width, height);
            }
            return (0, 0);
        }
    }

}
