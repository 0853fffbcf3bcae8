using System.Text;

namespace ZenroRo.Elite.TotalClient
{
    /// <summary>
    /// Turns a text such as a content type ("image/png") into a name that is safe as a file name on
    /// every system, and back.
    /// </summary>
    internal static class FilenameEncoder
    {
        public static string EncodeFilename(string text) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static string DecodeFilename(string filename)
        {
            var base64 = filename.Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
