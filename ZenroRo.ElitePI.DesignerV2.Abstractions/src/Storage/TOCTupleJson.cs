/*
 * A mutable record holding one entry's Elite, normalized and provider paths, content type, length,
 * hash bytes and error messages. Every value except Errors starts null; Errors starts as an empty
 * list so messages can be added directly.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage
{
    public record TOCTupleJson
    {
        public string? ElitePath
        {
            get;

            set;
        }

        public string? NormalizedPath
        {
            get;

            set;
        }

        public string? ProviderPath
        {
            get;

            set;
        }

        public string? ContentType
        {
            get;

            set;
        }

        public long? ContentLength
        {
            get;

            set;
        }

        public byte[]? Hash
        {
            get;

            set;
        }

        public List<string> Errors { get; set; } = new List<string>();

    }
}
