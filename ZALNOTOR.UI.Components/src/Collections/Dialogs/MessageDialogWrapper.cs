/*
 * Holds the content objects passed into the message dialogs and the editable state of a rename
 * form.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System.IO;
using System.ComponentModel.DataAnnotations;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    /// <summary>
    /// Init-only properties, so a wrapper's values are fixed once the factory creates it.
    /// </summary>
    public record MessageDialogWrapper
    {
        public Stream? MediaStream { get; init; }
        public MediaDTOV2? Media { get; init; }
        public IDesignControlMessageCompositeKey? Key { get; init; }
        public ResizeType Mode { get; init; }
        public RectDTO? ControlRect { get; init; }
        public DesignControlCompositeKeyDTOV2? DesignControlCompositeKey { get; init; }
    }

    public class MessageRenameMutable
    {
        /// <summary>
        /// DataAnnotations validation rejects a null, empty or whitespace-only name with this
        /// message.
        /// </summary>
        [Required(ErrorMessage = "A Name is Required")]
        public string? NewFileName { get; set; }
    }
}
