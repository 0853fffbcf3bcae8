/*
 * Describes a captured screen with its own size, a zoomed size, optional Base64 source text and a
 * content type.
 */
namespace ZenroRo.Elite.TotalClient
{
    public record GetScreenResponsePayload
    {
        public record _Screen
        {
            public long Width { get; set; }

            public long Height { get; set; }

        }
        public _Screen Screen { get; set; }

        public _Screen Zoomed { get; set; }

        public string? SourceBase64 { get; set; }
        public string ContentType { get; set; }
    }
}
