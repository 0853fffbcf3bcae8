// Stand-in for Microsoft.FluentUI.AspNetCore.Components.Emoji (not served): the emojis the ECM shows,
// each a blank placeholder picture of the emoji's size.
using System.IO.Compression;
using System.Text;

namespace Microsoft.FluentUI.AspNetCore.Components
{
    internal static class PlaceholderEmoji
    {
        /// <summary>
        /// An empty square, gzip-compressed as the emoji classes carry their pictures.
        /// </summary>
        public static byte[] Content { get; } = Compress("<rect width=\"32\" height=\"32\" rx=\"4\" fill=\"none\" stroke=\"currentColor\" />");

        private static byte[] Compress(string svg)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                gzip.Write(Encoding.UTF8.GetBytes(svg));
            }
            return output.ToArray();
        }
    }
}

namespace Microsoft.FluentUI.AspNetCore.Components.Emojis.PeopleBody.Color.Light
{
    public class ConstructionWorker() : Emoji("Construction Worker", EmojiSize.Size32, EmojiGroup.People_Body, EmojiSkintone.Light, EmojiStyle.Color, PlaceholderEmoji.Content);
}

namespace Microsoft.FluentUI.AspNetCore.Components.Emojis.TravelPlaces.Color.Default
{
    public class Construction() : Emoji("Construction", EmojiSize.Size32, EmojiGroup.Travel_Places, EmojiSkintone.Default, EmojiStyle.Color, PlaceholderEmoji.Content);
}
