/*
 * Declares the editing calls on one design collection's content, addressed by three nested
 * composite keys: design, design plus control, and design plus control plus message. Reads,
 * uploads, renames and message edits take these keys, and the write calls return a design key or a
 * message key. Each key level can be turned into a string and back through an Encode and Decode
 * pair. Message creation and updates take an Action over an update interface, through which the
 * caller sets the message fields.
 */
using ZenroRo.Drawing.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;

/// <summary>
/// Also carries every member of ISimpleRefreshEvent.
/// </summary>
public interface IDesignCollectionEditorServiceV2 : ISimpleRefreshEvent
{
    /// <summary>
    /// The result has the same type T that the caller passed in, so a key DTO derived from
    /// DesignCompositeKeyDTOV2 keeps its own type.
    /// </summary>
    Task<T> FastForwardDesignKeyContentAsync<T>(T keys, CancellationToken cancellationToken = default) where T : DesignCompositeKeyDTOV2;

    /// <summary>
    /// Non-generic form for any IDesignKey, which holds only an optional hash and UUID, and its
    /// result is a plain DesignCompositeKeyDTOV2.
    /// </summary>
    Task<DesignCompositeKeyDTOV2> FastForwardDesignKeyContentAsync(IDesignKey keys, CancellationToken cancellationToken = default);

    /// <summary>
    /// Each Encode has a Decode for the same key level, and the Decode returns that level's DTO
    /// rather than the interface.
    /// </summary>
    string EncodeDesignControlMessageKey(IDesignControlMessageCompositeKey key);
    DesignControlMessageCompositeKeyDTOV2 DecodeDesignControlMessageKey(string data);

    string EncodeDesignControlKey(IDesignControlCompositeKey key);
    DesignControlCompositeKeyDTOV2 DecodeDesignControlKey(string data);

    string EncodeDesignKey(IDesignCompositeKey key);
    DesignCompositeKeyDTOV2 DecodeDesignKey(string data);

    Task<DesignDTOV2> GetDesignAsync(string DesignCollectionUUID, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both media reads have the same parameters and result type and differ only in name.
    /// </summary>
    Task<GetMediaResponseWithStream> GetMediaAsync(string MediaUUID, CancellationToken cancellationToken = default);
    Task<GetMediaResponseWithStream> GetMediaNoCacheAsync(string MediaUUID, CancellationToken cancellationToken = default);
    /// <summary>
    /// Message lists are read with a control key, while reads of a single message need the full
    /// message key.
    /// </summary>
    Task<ScheduledMessageDTOV2[]> GetScheduledMessagesAsync(IDesignControlCompositeKey key, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the message keys as an array and answers with an array of scheduled messages.
    /// </summary>
    Task<ScheduledMessageDTOV2[]> ReorderMessagesAsync(IDesignControlMessageCompositeKey[] messageKeyWithVersionDTOV2s, CancellationToken cancellationToken = default);
    Task<ScheduledMessageDTOV2> GetScheduledMessageAsync(IDesignControlMessageCompositeKey key, CancellationToken cancellationToken = default);
    Task<FloorMessageDTOV2> GetFloorMessageAsync(IDesignControlMessageCompositeKey key, CancellationToken cancellationToken = default);
    Task<FloorMessageDTOV2[]> GetFloorMessagesAsync(IDesignControlCompositeKey key, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the messages named by the keys and returns a design key; this call takes no
    /// cancellation token.
    /// </summary>
    Task<DesignCompositeKeyDTOV2 > RemoveMessagesAsync(IDesignControlMessageCompositeKey[] messageKeyWithVersionDTOV2s );

    /// <summary>
    /// Uploads several stream and content-type pairs for one elite path, and
    /// GetListContentAlternativesAsync and GetContentAlternativeAsync read them back by that path
    /// and a content type.
    /// </summary>
    Task<DesignCompositeKeyDTOV2> UploadContentAlternativesAsync(IDesignCompositeKey keys, string elitepath, (Stream stream, string contenttype)[] values, CancellationToken cancellationToken = default);
    /// <summary>
    /// Single-stream upload: its token is required and comes before the optional RectDTO size.
    /// </summary>
    Task<DesignCompositeKeyDTOV2> UploadContentAsync(IDesignCompositeKey keys, string elitepath, Stream stream, CancellationToken ct, RectDTO? size = null);
    /// <summary>
    /// Adds a scheduled message under a control and returns the key of that message; the fields are
    /// set inside updateaction.
    /// </summary>
    Task<IDesignControlMessageCompositeKey> AppendScheduledMessageAsync(IDesignControlCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken none = default);

    Task<string[]> GetListContentAlternativesAsync(IDesignCompositeKey keys, string elitepath, CancellationToken cancellationToken = default);
    Task<Stream> GetContentAlternativeAsync(IDesignCompositeKey keys, string elitepath, string contentype, CancellationToken cancellationToken = default);
    Task<IFontManager> LoadFontManagerFromDesignAsync(string designCollectionUUID, IFontManager fontManager, CancellationToken cancellationToken = default);

    Task<string[]> GetReferencedFontFamiliesFromDesignAsync(string designCollectionUUID, CancellationToken cancellationToken = default);

    /// <summary>
    /// The floor message calls follow the same pattern: append under a control key, or update by
    /// the full message key, and each returns a message key.
    /// </summary>
    Task<IDesignControlMessageCompositeKey> AppendFloorMessageAsync(IDesignControlCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken none = default);
    Task<IDesignControlMessageCompositeKey> UpdateFloorMessageAsync(IDesignControlMessageCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken none = default);
    Task<IDesignControlMessageCompositeKey> UpdateDisplayElementMessageAsync(IDesignControlMessageCompositeKey key, Action<IDisplayElementUpdate> updateaction, CancellationToken none = default);

    Task<IDesignControlMessageCompositeKey> UpdateScheduledMessageAsync(IDesignControlMessageCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken none = default);


    /// <summary>
    /// Returns a tuple of a design key and an int count, and takes both targetpath_orginalext and
    /// targetpath.
    /// </summary>
    Task<(DesignCompositeKeyDTOV2 DesignCompositeKeyDTOV2,int count)> RenameContentAsync(IDesignCompositeKey DesignCompositeKeyDTOV2, string targetpath_orginalext, string targetpath, CancellationToken lifetimeCancellationToken = default);

    /// <summary>
    /// Both take a design key and return font family names as string arrays.
    /// </summary>
    Task<string[]> GetMissingFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken = default);
    Task<string[]> GetFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken = default);

    Task<string> GetRecommendedNextVersionCodeAsync(string designCollectionUUID, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a collection UUID and an elite path and returns one string.
    /// </summary>
    Task<string> GetUniqueFileNameAsync(string designCollectionUUID, string elitepath,  CancellationToken cancellationToken = default);
}
