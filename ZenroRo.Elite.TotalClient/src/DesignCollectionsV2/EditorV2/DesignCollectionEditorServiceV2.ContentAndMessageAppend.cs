/*
 * Edits designs inside a design collection: it uploads content into a design's files or stages
 * content alternatives beside them, appends scheduled and floor messages to message controls,
 * removes messages, and encodes and decodes composite keys. Each editing method first loads the
 * collection and refuses read-only ones. It then does its change in a callback handed to
 * ReadWriteDesignAsync, whose returned key becomes the result, and afterwards raises an Update on
 * designcollectionpublisher. The append methods record the new message's index in a local from
 * inside the callback and build the returned message key from it once the call completes.
 */
#define TRACE
using ZenroRo.Core.Tools.IO;
using ZenroRo.Elite.Concrete;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using ZenroRo.ElitePI.DesignerV2.StorageProviders;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2;

partial class DesignCollectionEditorServiceV2 : ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2.IDesignCollectionEditorServiceV2
{
    /// <summary>
    /// Stages alternative renderings for an existing TOC entry instead of writing into the design.
    /// Each stream is copied to a file under the collection's staging Attachments folder, beside a
    /// hash.txt that holds the entry's hash at upload time. The elitepath must match exactly one
    /// TOC entry.
    /// </summary>
    public async Task<DesignCompositeKeyDTOV2> UploadContentAlternativesAsync(IDesignCompositeKey keys, string elitepath, (Stream stream, string contenttype)[] values, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(keys);

        // The read-only check runs before ReadWriteDesignAsync is called, so a read-only
        // collection never reaches the write callback.
        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(keys.DesignKey.DesignCollectionUUID, cancellationToken);
        if (collection.DesignCollectionReadonly)
            throw new ApplicationExceptionAttemptToEditReadOnlyDesign(@$"Attempt to edit read-only collection: {collection.DesignCollectionName}");

        DesignCompositeKeyDTOV2 result = await this.ReadWriteDesignAsync(keys.DesignKey, async (design, provider) =>
        {
            IReadOnlyList<ZenroRo.ElitePI.DesignerV2.Abstractions.Storage.TOCTupleJson> org_toc = await ZenroRo.ElitePI.DesignerV2.DesignHelpers.ReadTOCAsync(provider, cancellationToken);
            WritePathTuple testpath = provider.GetNormalizedPath(elitepath);
            // SingleOrDefault throws if two TOC entries share the normalized path. No match yields
            // null, which the next line rejects.
            TOCTupleJson? tocentry = org_toc.Where(x => x.ElitePath == testpath.ElitePath).SingleOrDefault();
            ArgumentNullException.ThrowIfNull(tocentry, $"{testpath.ElitePath} not found in TOC");
            // Hash bytes become uppercase hex without separators. For example, {0x0A, 0xFF}
            // formats as "0A-FF" and then becomes "0AFF". A null hash is treated as an empty
            // array.
            string mediahash = BitConverter.ToString(tocentry.Hash ?? []).Replace("-", "");

            // There is one folder per provider path. Deleting it first discards files from any
            // earlier upload for the same entry, so only this call's alternatives remain.
            string directorypath = Path.Combine(persistenceService.GetCollectionStagingPath(), keys.DesignKey.DesignCollectionUUID, "Attachments", testpath.ProviderPath);
            if (Directory.Exists(directorypath))
                Directory.Delete(directorypath, true);
            Directory.CreateDirectory(directorypath);

            string hashfilepath = Path.Combine(directorypath, "hash.txt");
            File.WriteAllText(hashfilepath, mediahash);

            foreach ((Stream, string) d in values)
            {
                Stream stream = d.Item1;
                string contenttype = d.Item2;
                // The file name comes from the encoded content type with a .bin suffix, so a
                // reader has to decode the name to recover the type.
                string safefilename = FilenameEncoder.EncodeFilename(contenttype);
                string extension = contenttype.Split("/").LastOrDefault("bin");
                string filepath = Path.Combine(directorypath, $"{safefilename}.bin");
                // CopyTo reads from each source stream's current position to its end.
                using (FileStream fs = File.OpenWrite(filepath))
                    stream.CopyTo(fs);
            }
        }, CancellationToken.None);

        designcollectionpublisher.OnDesignCollectionChanged(keys.DesignKey.DesignCollectionUUID, CrudOperations.Update);
        return result;
    }

    /// <summary>
    /// Writes the stream's bytes into the design file at elitepath through the provider's writable
    /// stream.
    /// </summary>
    public async Task<DesignCompositeKeyDTOV2> UploadContentAsync(IDesignCompositeKey keys, string elitepath, Stream stream, CancellationToken ct, RectDTO? size = null)
    {
        ArgumentNullException.ThrowIfNull(keys);

        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(keys.DesignKey.DesignCollectionUUID, ct);
        if (collection.DesignCollectionReadonly)
            throw new ApplicationExceptionAttemptToEditReadOnlyDesign(@$"Attempt to edit read-only collection: {collection.DesignCollectionName}");

        DesignCompositeKeyDTOV2 result = await this.ReadWriteDesignAsync(keys.DesignKey, async (ZenroRo.ElitePI.DesignerV2.Design design, IFileReadWriteProvider provider) =>
        {
            // The provider maps elitepath to the write path tuple that is used to open the target
            // stream.
            WritePathTuple testpath = provider.GetNormalizedPath(elitepath);
            using (Stream filestream = await provider.GetWritableStreamAsync(testpath, CancellationToken.None))
                stream.CopyTo(filestream);

        }, CancellationToken.None);

        designcollectionpublisher.OnDesignCollectionChanged(keys.DesignKey.DesignCollectionUUID, CrudOperations.Update);
        return result;
    }

    /// <summary>
    /// Appends a message built from ScheduledMessage.Default and shaped by updateaction. The
    /// returned key's message ordinal is the new item's index in ScheduledMessages.
    /// </summary>
    public async Task<IDesignControlMessageCompositeKey> AppendScheduledMessageAsync(IDesignControlCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken none)
    {
        ArgumentNullException.ThrowIfNull(key);

        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(key.DesignKey.DesignCollectionUUID, none);
        if (collection.DesignCollectionReadonly)
            throw new ApplicationExceptionAttemptToEditReadOnlyDesign(@$"Attempt to edit read-only collection: {collection.DesignCollectionName}");

        // The callback assigns this captured local, and the code reads it only after
        // ReadWriteDesignAsync returns.
        int? messageordinal = null;
        DesignCompositeKeyDTOV2 result = await this.ReadWriteDesignAsync(key.DesignKey, (design, provider) =>
        {
            // The control ordinal indexes design.Controls directly, so an out-of-range ordinal
            // fails in the indexer rather than raising the not-found exception below.
            Control control = design.Controls[key.ControlKey.Ordinal];
            if (control is MessageControl messagecontrol)
            {
                var sm = ScheduledMessage.Default;
                // The updater wraps the default message so updateaction can change it through
                // IScheduledMessageUpdate. Reading updater.sm afterwards takes the updated message
                // back.
                var updater = new _IScheduledMessageUpdater(sm);
                updateaction(updater);
                sm = updater.sm;
                messagecontrol.ScheduledMessages.Add(sm);
                // The index is Count - 1 after Add. For example, on a control that already has 2
                // scheduled messages, the new one gets ordinal 2.
                messageordinal = messagecontrol.ScheduledMessages.Count - 1;
            }
            else
                throw new ZenroRo.Elite.TotalClient.Abstractions.CommonV2.EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {key.ControlKey} is not a MessageControl");
            return Task.CompletedTask;
        }, CancellationToken.None);

        designcollectionpublisher.OnDesignCollectionChanged(key.DesignKey.DesignCollectionUUID, CrudOperations.Update);

        // This is reached only when the callback finished without setting the ordinal. The
        // publisher has already been notified by this point.
        if (messageordinal == null)
            throw new InvalidOperationException("Failed to add message");

        DesignControlMessageCompositeKeyDTOV2 ans = new DesignControlMessageCompositeKeyDTOV2()
        {
            DesignKey = result.DesignKey,
            ControlKey = key.ControlKey,
            MessageKey = new MessageKeyDTO(messageordinal.Value, MessageTypes.Scheduled),
        };

        return ans;
    }

    /// <summary>
    /// Follows the same flow as AppendScheduledMessageAsync, using FloorMessages, plus checks on
    /// the floor ordinal that updateaction sets.
    /// </summary>
    public async Task<IDesignControlMessageCompositeKey> AppendFloorMessageAsync(IDesignControlCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken none)
    {
        ArgumentNullException.ThrowIfNull(key);

        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(key.DesignKey.DesignCollectionUUID, none);
        if (collection.DesignCollectionReadonly)
            throw new ApplicationExceptionAttemptToEditReadOnlyDesign(@$"Attempt to edit read-only collection: {collection.DesignCollectionName}");

        int? messageordinal = null;
        DesignCompositeKeyDTOV2 result = await this.ReadWriteDesignAsync(key.DesignKey, (design, provider) =>
        {
            Control control = design.Controls[key.ControlKey.Ordinal];
            if (control is MessageControl messagecontrol)
            {
                var fm = FloorMessage.Default;
                var updater = new _IFloorMessageUpdater(fm);
                updateaction(updater);
                fm = updater.fm;

                // A floor ordinal must be non-negative and unique within the control's
                // FloorMessages. For example, with existing floors 0 and 3, a new floor 3 is
                // rejected and a new floor 1 is accepted.
                if (fm.FloorOrdinal < 0)
                    throw new ArgumentOutOfRangeException(nameof(FloorMessage.FloorOrdinal), fm.FloorOrdinal, @$"Floor ordinal is out of range");

                if (messagecontrol.FloorMessages.Any(x => x.FloorOrdinal == fm.FloorOrdinal))
                    throw new InvalidOperationException($"Floor ordinal {fm.FloorOrdinal} already exists");

                // The returned ordinal is the list position, not the floor ordinal. Appending
                // floor 1 after floors 0 and 3 returns message ordinal 2.
                messagecontrol.FloorMessages.Add(fm);
                // Like the content and removal paths, both append methods notify the publisher.
                messageordinal = messagecontrol.FloorMessages.Count - 1;
            }
            else
                throw new ZenroRo.Elite.TotalClient.Abstractions.CommonV2.EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {key.ControlKey} is not a MessageControl");
            return Task.CompletedTask;
        }, CancellationToken.None);

        designcollectionpublisher.OnDesignCollectionChanged(key.DesignKey.DesignCollectionUUID, CrudOperations.Update);

        if (messageordinal == null)
            throw new InvalidOperationException("Failed to add message");

        DesignControlMessageCompositeKeyDTOV2 ans = new DesignControlMessageCompositeKeyDTOV2()
        {
            DesignKey = result.DesignKey,
            ControlKey = key.ControlKey,
            MessageKey = new MessageKeyDTO(messageordinal.Value, MessageTypes.Floor),
        };

        return ans;
    }

    /// <summary>
    /// Removes several messages from one design in a single ReadWriteDesignAsync call. An empty
    /// array is rejected, and all keys must share one DesignKey.
    /// </summary>
    public async Task<DesignCompositeKeyDTOV2> RemoveMessagesAsync(IDesignControlMessageCompositeKey[] keys)
    {
        ArgumentNullException.ThrowIfNull(keys);

        if (keys.Length == 0)
            throw new ArgumentException("No keys provided");

        // GroupBy compares DesignKey values with their default equality. Keys count as coming from
        // the same design only when that equality holds.
        if (keys.GroupBy(x => x.DesignKey).Count() > 1)
            throw new ArgumentException("All keys must be from the same design");

        // Because every key has the same design key at this point, the first key stands for all of
        // them.
        DesignKeyDTO designkey = keys.Select(x => x.DesignKey).First();

        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(designkey.DesignCollectionUUID, CancellationToken.None);
        if (collection.DesignCollectionReadonly)
            throw new ApplicationExceptionAttemptToEditReadOnlyDesign(@$"Attempt to edit read-only collection: {collection.DesignCollectionName}");

        DesignCompositeKeyDTOV2 result = await this.ReadWriteDesignAsync(designkey, (design, provider) =>
        {
            // The second OrderByDescending re-sorts the whole sequence. Message ordinal therefore
            // becomes the primary order, and because LINQ ordering is stable, control ordinal only
            // breaks ties. Removing higher indices first keeps lower indices valid. For example,
            // when removing scheduled ordinals 1 and 3 from five messages, 3 goes first, so 1
            // still points at the intended item.
            foreach (IDesignControlMessageCompositeKey key in keys.OrderByDescending(x => x.ControlKey.Ordinal).OrderByDescending(x => x.MessageKey.Ordinal))
            {
                Control control = design.Controls[key.ControlKey.Ordinal];
                // A key whose control is not a MessageControl is skipped without error, unlike in
                // the append methods.
                if (control is MessageControl messagecontrol)
                {
                    // Scheduled and floor messages live in separate lists, so each key's ordinal
                    // indexes only the list its type names.
                    if (key.MessageKey.MessageType == MessageTypes.Scheduled)
                        messagecontrol.ScheduledMessages.RemoveAt(key.MessageKey.Ordinal);
                    else if (key.MessageKey.MessageType == MessageTypes.Floor)
                        messagecontrol.FloorMessages.RemoveAt(key.MessageKey.Ordinal);
                    else
                        throw new ArgumentOutOfRangeException(nameof(MessageKeyDTO.MessageType), key.MessageKey.MessageType, $"Message type must be Scheduled or Floor, was {key.MessageKey.MessageType}");
                }
            }
            return Task.CompletedTask;
        }, CancellationToken.None);

        designcollectionpublisher.OnDesignCollectionChanged(designkey.DesignCollectionUUID, CrudOperations.Update);
        return result;
    }

    /// <summary>
    /// The encode and decode pairs below delegate to Encoders. Decoded results are wrapped in DTOs
    /// through CreateFrom.
    /// </summary>
    public string EncodeDesignControlMessageKey(IDesignControlMessageCompositeKey key)
    {
        return Encoders.EncodeDesignControlMessageKey(key);
    }

    public DesignControlMessageCompositeKeyDTOV2 DecodeDesignControlMessageKey(string data)
    {
        return DesignControlMessageCompositeKeyDTOV2.CreateFrom(Encoders.DecodeDesignControlMessageKey(data));
    }

    public string EncodeDesignControlKey(IDesignControlCompositeKey key)
    {
        return Encoders.EncodeDesignControlKey(key);
    }

    public DesignControlCompositeKeyDTOV2 DecodeDesignControlKey(string data)
    {
        return DesignControlCompositeKeyDTOV2.CreateFrom(Encoders.DecodeDesignControlKey(data));
    }

    public string EncodeDesignKey(IDesignCompositeKey key)
    {
        return Encoders.EncodeDesignKey(key);
    }

    public DesignCompositeKeyDTOV2 DecodeDesignKey(string data)
    {
        return DesignCompositeKeyDTOV2.CreateFrom(Encoders.DecodeDesignKey(data));
    }

    /// <summary>
    /// Builds a design key that carries the collection's current hash without opening the design,
    /// so there is no read-only check and no publisher call. A null collection hash is replaced by
    /// string.Empty.
    /// </summary>
    public async Task<DesignCompositeKeyDTOV2> FastForwardDesignKeyContentAsync(IDesignKey keys, CancellationToken cancellationToken)
    {
        DesignCollectionDTOV2 collection = await designCollectionServiceV2.GetDesignCollectionAsync(keys.DesignCollectionUUID, cancellationToken);

        return new DesignCompositeKeyDTOV2()
        {
            DesignKey = new DesignKeyDTO(keys.DesignCollectionUUID, collection.DesignCollectionHash ?? string.Empty),
        };
    }
}
