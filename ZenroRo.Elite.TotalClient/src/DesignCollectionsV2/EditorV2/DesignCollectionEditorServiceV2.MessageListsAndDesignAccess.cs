/*
 * Serves the scheduled and floor message lists of one control in a stored design, and the content
 * alternatives kept for a media entry, on top of shared helpers that open a design collection.
 * Each public method hands a callback to one of these helpers, which fetches the collection
 * record, rejects a request whose non-blank hash differs from the stored hash, opens a file
 * provider, loads the Design and runs the callback. The read helper only loads. The read-write
 * helper also saves updates in place. The rewrite helper edits through a scoped temporary provider
 * and saves a copy through a write provider. Both writing helpers then refresh the collection
 * properties and return a key with the new hash. Content alternatives are `.bin` files in a
 * staging directory for each collection and attachment path, and they count only while that
 * directory's hash.txt matches the TOC hash of the entry.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Core.Tools.IO;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using Microsoft.Extensions.Logging;
namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2;

    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable {

/// <summary>
/// Builds one DTO per scheduled message of the control picked by its ordinal. The index from Select
/// becomes the message key, so the third message maps to MessageKeyDTO(2, Scheduled).
/// </summary>
public async Task<ScheduledMessageDTOV2[]> GetScheduledMessagesAsync (IDesignControlCompositeKey keys, CancellationToken cancellationToken) {
            return await ReadDesignAsync (
                keys.DesignKey,
                async (design, provider) => {
                    Control control = design.Controls [keys.ControlKey.Ordinal];
                    MessageControl? mc = control as MessageControl;
                    // Only a MessageControl carries scheduled messages; any other control type is
                    // reported as not found.
                    if (mc == null) {
                        throw new EntityNotFoundException<IDesignControlCompositeKey> ($"Control {keys.ControlKey} is not a MessageControl");
                    }
                    // The bounds are converted once and shared by every mapped message.
                    RectDTO rect = control.Bounds.AsDTO ();
                    ScheduledMessage [] sm = mc.ScheduledMessages.ToArray ();
                    // Each message becomes its own task, so media hash lookups run concurrently;
                    // ToArray enumerates the Select and starts them all before anything is
                    // awaited.
                    Task<ScheduledMessageDTOV2> [] mytasks = sm.Select (
                                                                   async (x, i) => {
                                                                       // The hash stays empty when the message has no media
                                                                       // or when the lookup throws, so one failing media
                                                                       // entry is logged and does not fail the whole list.
                                                                       string hash = string.Empty;
                                                                       if (x.Media != null) {
                                                                           try {
                                                                               hash = await GetMediaHashCachedAsync (provider, x.Media.Placeholder, keys.DesignKey, cancellationToken);
                                                                           }
                                                                           catch (Exception ex) {
                                                                               logger.LogError (ex, $"Error looking up media");
                                                                           }
                                                                       }
                                                                       return MapExtensions.MapScheduledMessage (keys, new MessageKeyDTO (i, MessageTypes.Scheduled), rect, hash, x, mediaNavigationService, eliteDesignToDrawingConverter);
                                                                   }
                                                               )
                                                               .ToArray ();
                    // Awaiting WhenAll first means reading Result cannot block, and reading
                    // results from the task array keeps the original message order rather than
                    // completion order.
                    _ = await Task.WhenAll (mytasks);
                    return mytasks.Select (x => x.Result).ToArray ();
                },
                cancellationToken
            );
        }

        /// <summary>
        /// Accepts a MessageControl or a FloorControl. Unlike the scheduled list, a failed media
        /// lookup is not caught here and fails the whole call. A message without media maps with a
        /// null hash rather than an empty one.
        /// </summary>
        public async Task<FloorMessageDTOV2[]> GetFloorMessagesAsync (IDesignControlCompositeKey keys, CancellationToken cancellationToken) {
            return await ReadDesignAsync (
                keys.DesignKey,
                async (design, provider) => {
                    Control control = design.Controls [keys.ControlKey.Ordinal];
                    MessageControl? mc = control as MessageControl;
                    FloorMessage [] fm;
                    // A MessageControl takes precedence; the FloorControl check runs only when the
                    // MessageControl cast gave null.
                    if(mc == null && control is FloorControl fc) {
                        fm = fc.FloorMessages.ToArray ();
                    } else if(mc == null) {
                        throw new EntityNotFoundException<IDesignControlCompositeKey> ($"Control {keys.ControlKey} is not a MessageControl or FloorControl, was {control.Type}");
                    } else {
                        fm = mc.FloorMessages.ToArray ();
                    }
                    RectDTO rect = control.Bounds.AsDTO ();
                    Task<FloorMessageDTOV2> [] mytasks = fm.Select (
                                                                async (x, i) => {
                                                                    string? hash = null;
                                                                    if (x.Media != null) {
                                                                        hash = await GetMediaHashCachedAsync (provider, x.Media.Placeholder, keys.DesignKey, cancellationToken);
                                                                    }
                                                                    // The runtime control type is passed along so the
                                                                    // mapping knows which kind of control the floor
                                                                    // messages came from.
                                                                    return MapExtensions.MapFloorMessage (keys, new MessageKeyDTO (i, MessageTypes.Floor), rect, hash, x, mediaNavigationService, eliteDesignToDrawingConverter, control.GetType ());
                                                                }
                                                            )
                                                           .ToArray ();
                    _ = await Task.WhenAll (mytasks);
                    return mytasks.Select (x => x.Result).ToArray ();
                },
                cancellationToken
            );
        }

        /// <summary>
        /// Loads the entire design just to return one control, with the same hash check as
        /// ReadDesignAsync. The provider is disposed when the method returns, after the design has
        /// been loaded.
        /// </summary>
        private async Task<Control> GetByRawControlByKeysAsync (IDesignControlCompositeKey keys, CancellationToken cancellationToken) {
            DesignCollectionDTOV2 dto = await designCollectionServiceV2.GetDesignCollectionAsync (keys.DesignKey.DesignCollectionUUID, cancellationToken);
            if (!string.IsNullOrWhiteSpace (keys.DesignKey.DesignCollectionHash) && dto.DesignCollectionHash != keys.DesignKey.DesignCollectionHash) {
                logger.LogDebug ($"Hash Mismatch {keys.DesignKey.DesignCollectionHash} != {dto.DesignCollectionHash}");
                throw new EntityNotFoundException<IDesignControlCompositeKey> ($"{dto.DesignCollectionUUID} has has of {dto.DesignCollectionHash} , but request was for {keys.DesignKey.DesignCollectionHash}");
            }
            using IFileReadProvider filereadprovider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync (keys.DesignKey.DesignCollectionUUID, cancellationToken);
            Design design = await DesignHelpers.LoadAsync (loggerFactory, filereadprovider, cancellationToken);
            Control control = design.Controls [keys.ControlKey.Ordinal];
            return control;
        }

        /// <summary>
        /// Central read path. A null or blank hash in the key skips the version check, so such a
        /// key reads whatever is current. A key hash "A1" against a stored "B2" throws
        /// EntityNotFoundException before any file is opened.
        /// </summary>
        private async Task<T> ReadDesignAsync<T> (IDesignKey designKeyWithVersionDTOV2, Func<Design, IFileReadProvider, Task<T>> DoWork, CancellationToken cancellationToken) {
            DesignCollectionDTOV2 dto = await designCollectionServiceV2.GetDesignCollectionAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            if (!string.IsNullOrWhiteSpace (designKeyWithVersionDTOV2.DesignCollectionHash) && dto.DesignCollectionHash != designKeyWithVersionDTOV2.DesignCollectionHash) {
                logger.LogWarning ($"{nameof (RewriteDesignAsync)} Hash Mismatch {designKeyWithVersionDTOV2.DesignCollectionHash} != {dto.DesignCollectionHash}");
                throw new EntityNotFoundException<IDesignKey> ($"{dto.DesignCollectionUUID} has has of {dto.DesignCollectionHash} , but request was for {designKeyWithVersionDTOV2.DesignCollectionHash}");
            }
            using IFileReadProvider provider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            Design design = await DesignHelpers.LoadAsync (loggerFactory, provider, cancellationToken);
            // DoWork is awaited inside the using scope, so the callback can still read files
            // through the provider before it is disposed.
            return await DoWork (design, provider);
        }

        /// <summary>
        /// Loads the design, lets the callback change it, then saves the updates back through the
        /// same read-write provider. The returned key carries the hash reported after the write,
        /// with a null hash turned into an empty string.
        /// </summary>
        private async Task<DesignCompositeKeyDTOV2> ReadWriteDesignAsync (IDesignKey designKeyWithVersionDTOV2, Func<Design, IFileReadWriteProvider, Task> DoWork, CancellationToken cancellationToken) {
            DesignCollectionDTOV2 dto = await designCollectionServiceV2.GetDesignCollectionAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            if (!string.IsNullOrWhiteSpace (designKeyWithVersionDTOV2.DesignCollectionHash) && dto.DesignCollectionHash != designKeyWithVersionDTOV2.DesignCollectionHash) {
                logger.LogWarning ($"{nameof (RewriteDesignAsync)} Hash Mismatch {designKeyWithVersionDTOV2.DesignCollectionHash} != {dto.DesignCollectionHash}");
                throw new EntityNotFoundException<IDesignKey> ($"{dto.DesignCollectionUUID} has has of {dto.DesignCollectionHash} , but request was for {designKeyWithVersionDTOV2.DesignCollectionHash}");
            }
            // Loading, the callback and saving all happen while this provider is open. The
            // property refresh below runs only after the provider has been disposed.
            using (IFileReadWriteProvider provider = await designCollectionAdvancedServiceV2.GetFileReadWriteProviderAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken)) {
                Design design = await DesignHelpers.LoadAsync (loggerFactory, provider, cancellationToken);
                await DoWork (design, provider);
                await DesignHelpers.SaveCollectionUpdatesAsync (design, provider, cancellationToken, false);
            }
            DesignCollectionDTOV2 updated = await designCollectionAdvancedServiceV2.UpdatePropertiesAfterWritingAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            return new DesignCompositeKeyDTOV2 { DesignKey = new DesignKeyDTO (updated.DesignCollectionUUID, updated.DesignCollectionHash ?? "") };
        }

        /// <summary>
        /// The design is loaded from, and edited through, a scoped temporary provider for the
        /// collection. The whole design is then saved as a copy through a separate write provider,
        /// rather than as in-place updates like ReadWriteDesignAsync.
        /// </summary>
        private async Task<DesignCompositeKeyDTOV2> RewriteDesignAsync (IDesignKey designKeyWithVersionDTOV2, Func<Design, IFileReadWriteProvider, Task> DoWork, CancellationToken cancellationToken) {
            DesignCollectionDTOV2 dto = await designCollectionServiceV2.GetDesignCollectionAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            if (!string.IsNullOrWhiteSpace (designKeyWithVersionDTOV2.DesignCollectionHash) && dto.DesignCollectionHash != designKeyWithVersionDTOV2.DesignCollectionHash) {
                logger.LogWarning ($"{nameof (RewriteDesignAsync)} Hash Mismatch {designKeyWithVersionDTOV2.DesignCollectionHash} != {dto.DesignCollectionHash}");
                throw new EntityNotFoundException<IDesignKey> ($"{dto.DesignCollectionUUID} has has of {dto.DesignCollectionHash} , but request was for {designKeyWithVersionDTOV2.DesignCollectionHash}");
            }
            using (IScopedTempFileReadWriteProvider scopedtempfileprovider = await designCollectionAdvancedServiceV2.GetScopedTempFileReadWriteProviderAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken)) {
                Design design = await DesignHelpers.LoadAsync (loggerFactory, scopedtempfileprovider.ReadWriteProvider, cancellationToken);
                await DoWork (design, scopedtempfileprovider.ReadWriteProvider);
                using IFileWriteProvider replacethisfileprovider = await designCollectionAdvancedServiceV2.GetWriteProviderAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
                await DesignHelpers.SaveCopyAsync (design, replacethisfileprovider, cancellationToken, false);
            }
            DesignCollectionDTOV2 updated = await designCollectionAdvancedServiceV2.UpdatePropertiesAfterWritingAsync (designKeyWithVersionDTOV2.DesignCollectionUUID, cancellationToken);
            return new DesignCompositeKeyDTOV2 { DesignKey = new DesignKeyDTO (updated.DesignCollectionUUID, updated.DesignCollectionHash ?? "") };
        }

        /// <summary>
        /// Returns an open read-only stream on the stored alternative of a media entry for one
        /// content type, and the caller owns that stream. The caller's token reaches only the TOC
        /// read inside the callback.
        /// </summary>
        public async Task<Stream> GetContentAlternativeAsync (IDesignCompositeKey keys, string elitepath, string contentype, CancellationToken cancellationToken) {
            ArgumentNullException.ThrowIfNull (keys);
            // Captured by the callback, it stays null on every early return, and null becomes
            // EntityNotFoundException below.
            string? finalresult = null;

            DesignCompositeKeyDTOV2 result = await ReadWriteDesignAsync (
                keys.DesignKey, async (design, provider) => {
                    IReadOnlyList<TOCTupleJson> org_toc = await DesignHelpers.ReadTOCAsync (provider, cancellationToken);
                    WritePathTuple testpath = provider.GetNormalizedPath (elitepath);
                    // SingleOrDefault throws if two TOC entries share the normalized path, and
                    // gives null if none does.
                    TOCTupleJson? tocentry = org_toc.Where (x => x.ElitePath == testpath.ElitePath).SingleOrDefault ();
                    // A path missing from the TOC raises ArgumentNullException, not
                    // EntityNotFoundException.
                    ArgumentNullException.ThrowIfNull (tocentry, $"{testpath.ElitePath} not found in TOC");
                    // The TOC hash becomes uppercase hex without separators. For example, bytes
                    // 0x0A, 0xFF give "0AFF", and a null hash gives an empty string.
                    string mediahash = BitConverter.ToString (tocentry.Hash ?? []).Replace ("-", "");
                    // Staging layout is staging root, then collection UUID, then "Attachments",
                    // then the provider path of the entry.
                    string directorypath = Path.Combine (persistenceService.GetCollectionStagingPath (), keys.DesignKey.DesignCollectionUUID, "Attachments", testpath.ProviderPath);
                    if (!Directory.Exists (directorypath)) {
                        return;
                    }
                    string hashfilepath = Path.Combine (directorypath, "hash.txt");
                    // hash.txt must exist once the directory does, or ReadAllLines throws. An
                    // empty file yields "", which matches a TOC entry whose hash is null.
                    string filehash = File.ReadAllLines (hashfilepath).FirstOrDefault () ?? string.Empty;
                    // hash.txt records which media content the stored alternatives were produced
                    // from. A different value means they belong to other content, so none is
                    // returned.
                    if(filehash != mediahash) {
                        logger.LogWarning ($"{nameof (GetListContentAlternativesAsync)} Hash Mismatch ",$"{filehash} != {mediahash}");
                        return;
                    }
                    // The content type is encoded into the file name before ".bin", and
                    // GetListContentAlternativesAsync decodes these same names back into content
                    // types.
                    string contentpath = Path.Combine (directorypath, $"{FilenameEncoder.EncodeFilename (contentype)}.bin");
                    if(File.Exists (contentpath)) {
                        finalresult = contentpath;
                    }
                },
                CancellationToken.None
            );
            // File.Open still throws if the file disappears between the existence check and this
            // call.
            return finalresult == null
                ? throw new EntityNotFoundException<IDesignCompositeKey> ($"Content '{elitepath}' with content type of '{contentype}' not found")
                : File.Open (finalresult, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Lists the content types stored for a media entry. It returns an empty array when the
        /// staging directory is missing or its hash does not match. The key returned by the
        /// callback only fills ReadDesignAsync's result type, and the list itself travels through
        /// finalresult.
        /// </summary>
        public async Task<string[]> GetListContentAlternativesAsync (IDesignCompositeKey keys, string elitepath, CancellationToken cancellationToken) {
            ArgumentNullException.ThrowIfNull (keys);
            string [] finalresult = [];

            DesignCompositeKeyDTOV2 result = await ReadDesignAsync (
                keys.DesignKey, async (design, provider) => {
                    IReadOnlyList<TOCTupleJson> org_toc = await DesignHelpers.ReadTOCAsync (provider, cancellationToken);
                    WritePathTuple testpath = provider.GetNormalizedPath (elitepath);
                    TOCTupleJson? tocentry = org_toc.Where (x => x.ElitePath == testpath.ElitePath).SingleOrDefault ();
                    ArgumentNullException.ThrowIfNull (tocentry, $"{testpath.ElitePath} not found in TOC");
                    string mediahash = BitConverter.ToString (tocentry.Hash ?? []).Replace ("-", "");
                    string directorypath = Path.Combine (persistenceService.GetCollectionStagingPath (), keys.DesignKey.DesignCollectionUUID, "Attachments", testpath.ProviderPath);
                    if (!Directory.Exists (directorypath)) {
                        return new DesignCompositeKeyDTOV2 { DesignKey = keys.DesignKey };
                    }
                    string hashfilepath = Path.Combine (directorypath, "hash.txt");
                    // Here an empty hash.txt yields null, so it never equals the hex string and
                    // counts as a mismatch.
                    string? filehash = File.ReadAllLines (hashfilepath).FirstOrDefault ();
                    if(filehash != mediahash) {
                        logger.LogWarning ($"{nameof (GetListContentAlternativesAsync)} Hash Mismatch {filehash} != {mediahash}");
                        return new DesignCompositeKeyDTOV2 { DesignKey = keys.DesignKey };
                    }
                    // Every .bin file name, minus its extension, is decoded back into a content
                    // type, in the order GetFiles returns them.
                    finalresult = Directory
                       .GetFiles (directorypath, "*.bin")
                       .Select (x => FilenameEncoder.DecodeFilename (Path.GetFileNameWithoutExtension (x)))
                       .ToArray ();
                    return new DesignCompositeKeyDTOV2 { DesignKey = keys.DesignKey };
                },
        CancellationToken.None);
            return finalresult;
        }

        /// <summary>
        /// Creates the directory if it is missing. Otherwise it sets its last write time to the
        /// current UTC time, so an existing directory's timestamp reflects this call.
        /// </summary>
        private void TouchDirectory(string directoryPath) {
            if(!Directory.Exists (directoryPath)) {
                _ = Directory.CreateDirectory (directoryPath);
            } else {
                Directory.SetLastWriteTimeUtc (directoryPath, DateTime.UtcNow);
            }
        }
    }
