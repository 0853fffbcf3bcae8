/*
 * Holds four string forms of one path: Elite, normalized, provider and physical. The four-argument
 * constructor stores its inputs without null checks. The single-argument one derives the other
 * three by removing the first '~' from the Elite path and requires that path to start with '~'.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage
{
    public record WritePathTuple
    {
        public WritePathTuple(string? ElitePath, string? NormalizedPath, string? ProviderPath, string? PhysicalPath)
        {
            this.ElitePath = ElitePath!;
            this.NormalizedPath = NormalizedPath!;
            this.ProviderPath = ProviderPath!;
            this.PhysicalPath = PhysicalPath!;
        }


        public string ElitePath
        {
            get;

            init;
        }

        public string NormalizedPath
        {
            get;

            init;
        }

        public string ProviderPath
        {
            get;

            init;
        }

        public string PhysicalPath
        {
            get;

            init;
        }



        /// <summary>
        /// "~/img/a.png" gives "/img/a.png" for all three derived paths; the validation below runs
        /// only after those derived values have been computed.
        /// </summary>
        public WritePathTuple(string ElitePath) : this(ElitePath, PathCleaner.ReplaceFirst(ElitePath, "~", ""), PathCleaner.ReplaceFirst(ElitePath, "~", ""), PathCleaner.ReplaceFirst(ElitePath, "~", ""))
        {
            if(string.IsNullOrWhiteSpace(ElitePath))
            {
                throw new ArgumentException($"'{nameof(ElitePath)}' cannot be null or whitespace.", nameof(ElitePath));
            }

            if(!ElitePath.StartsWith("~"))
            {
                throw new ArgumentException($"'{nameof(ElitePath)}' must start with ~.", nameof(ElitePath));
            }

        }
    }
}
