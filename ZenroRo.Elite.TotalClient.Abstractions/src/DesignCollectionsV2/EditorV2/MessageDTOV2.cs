/*
 * Defines a message record for a display control within a design, identified by three required
 * keys (design, control and message). It carries the font, effects, optional media, text lines and
 * preview URL, with font and effects starting at their defaults rather than null.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System.Diagnostics.CodeAnalysis;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2
{
    /// <summary>
    /// Message Data Transfer Object
    /// </summary>
    public record MessageDTOV2 : IDesignControlMessageCompositeKey
    {
        /// <inheritdoc/>
        public required DesignKeyDTO DesignKey { get; init; }

        /// <inheritdoc/>
        public required ControlKeyDTO ControlKey { get; init; }

        /// <inheritdoc/>
        public required MessageKeyDTO MessageKey { get; init; }

        public DisplayElementTypes DisplayElementType { get; init; }
        public FontEffectsDTO Effects { get; init; } = FontEffectsDTO.Default;
        public FontDTO Font { get; init; } = FontDTO.Default;
        public MediaDTOV2? Media { get; init; }
        public ValueList<string> Text { get; init; } = new();

        public override string ToString()
        {
            // Control and message keys on the first line, then the design key on a tab-indented
            // second line.
            return $"{ControlKey} {MessageKey}\n\tin Design:{DesignKey}";
        }

        public required string PreviewTextURL
        { get; init; }
    }
}
