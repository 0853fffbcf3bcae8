/*
 * Applies edits to a design's floor messages, renames media references, reports referenced and
 * missing font families, suggests version codes for derived design collections and picks unique
 * file names. Edits go through ReadWriteDesignAsync with a callback that changes the loaded
 * design, after which the collection publisher is told of an update. The nested updater classes
 * let a caller's action set fields on a message: each setter replaces the held record with an
 * edited copy, and the service then reads the final record back and stores it at the same
 * position. Version codes come from walking each collection's based-on chain to its root.
 */
using ZenroRo.Drawing;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using ZenroRo.Video.Common;
using MoreLinq;
using static ZenroRo.ElitePI.DesignerV2.Controls.Control;
using static ZenroRo.ElitePI.DesignerV2.Controls.MessageControl;
using static ZenroRo.ElitePI.DesignerV2.FloorMessage;
using static ZenroRo.ElitePI.DesignerV2.Media;
using static ZenroRo.ElitePI.DesignerV2.ScheduledMessage;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable
    {



        /// <summary>
        /// Returns a key naming the same control and message, with the design key taken from what
        /// ReadWriteDesignAsync returns. The key must also implement IDesignCompositeKey and
        /// IDesignControlCompositeKey, since it is cast to both.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateFloorMessageAsync(IDesignControlMessageCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken none)
        {

            if (key is null)
                throw new ArgumentNullException(nameof(key));

            var designkey = ((IDesignCompositeKey)key).DesignKey;

            var result = await ReadWriteDesignAsync(designkey, (design, provider) =>
            {
                // The control and message ordinals are used directly as indexes; no range check is
                // made here.
                var c = design.Controls[((IDesignControlCompositeKey)key).ControlKey.Ordinal];
                if (c is MessageControl mc)
                {
                    // Only a message type whose numeric value is 0 is accepted; any other throws
                    // ArgumentOutOfRangeException before the message list is read.
                    ArgumentOutOfRangeException.ThrowIfNotEqual((int)key.MessageKey.MessageType, 0, $"{key.MessageKey.MessageType} is not a FloorMessage");

                    var o = mc.FloorMessages[key.MessageKey.Ordinal];
                    // The updater starts from the stored record, and its setters only ever swap in
                    // edited copies, so o itself is left as it was; if the action sets nothing,
                    // the same record is written back.
                    var upi = new _IFloorMessageUpdater(o);
                    updateaction(upi);

                    var n = upi.fm;

                    // Writing back is what makes the edit stick, because the updater's record is
                    // detached from the design until this point.
                    mc.FloorMessages[key.MessageKey.Ordinal] = n;
                }
                else if (c is FloorControl fc)
                {
                    // Same type check, update and write-back as the MessageControl branch, applied
                    // to the FloorControl's own list.
                    ArgumentOutOfRangeException.ThrowIfNotEqual((int)key.MessageKey.MessageType, 0, $"{key.MessageKey.MessageType} is not a FloorMessage");

                    var o = fc.FloorMessages[key.MessageKey.Ordinal];
                    var upi = new _IFloorMessageUpdater(o);
                    updateaction(upi);

                    var n = upi.fm;

                    fc.FloorMessages[key.MessageKey.Ordinal] = n;
                }
                else
                {
                    // Any other control type throws, with the control key in the message.
                    throw new EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {((IDesignControlCompositeKey)key).ControlKey} is not a MessageControl");
                }

                // The callback does all its work synchronously, so it hands back an already
                // completed task.
                return Task.CompletedTask;

            }, CancellationToken.None);


            var ans = new DesignControlMessageCompositeKeyDTOV2
            {
                DesignKey = result.DesignKey,
                ControlKey = ((IDesignControlCompositeKey)key).ControlKey,
                MessageKey = key.MessageKey
            };

            // Listeners are told only after the write returns; if the callback threw, this line is
            // not reached.
            designcollectionpublisher.OnDesignCollectionChanged(((IDesignCompositeKey)key).DesignKey.DesignCollectionUUID, CrudOperations.Update);

            return ans;
        }

        /// <summary>
        /// Replaces the placeholder when it exactly equals the old name and reports 1; otherwise
        /// the media comes back unchanged with 0, and a null media gives (null, 0). Example:
        /// placeholder "a.png", old name "a.png", target "b.png" gives placeholder "b.png" and
        /// count 1.
        /// </summary>
        private (Media, int changecount) RenameMedia(Media media, string orinalname, string targetpath)
        {
            if (media is null) return (media, 0);

            if (media.Placeholder == orinalname)
            {
                media = media with { Placeholder = targetpath };
                return (media, 1);
            }
            return (media, 0);
        }


        /// <summary>
        /// Returns the design key and the number of references renamed, as counted by
        /// RenameDesignMediaAsync.
        /// </summary>
        public async Task<(DesignCompositeKeyDTOV2 DesignCompositeKeyDTOV2, int count)> RenameContentAsync
            (IDesignCompositeKey key, string targetpath_orginalext, string targetpath, CancellationToken cancellationToken)
        {
            if (key is null)
                throw new ArgumentNullException(nameof(key));

            // Set inside the callback and read only once ReadWriteDesignAsync has returned.
            int tally = 0;
            var designkey = key.DesignKey;

            var result = await ReadWriteDesignAsync(designkey, async (design, provider) =>
            {
                // The file moves with its table of contents entry, and every reference of the
                // design (background, scheduled and floor messages) follows it.
                tally = await RenameDesignMediaAsync(design, provider, targetpath_orginalext, targetpath, cancellationToken);
            }, CancellationToken.None);
            // An update is published even when the tally is 0.
            designcollectionpublisher.OnDesignCollectionChanged(key.DesignKey.DesignCollectionUUID, CrudOperations.Update);
            return (result, tally);
        }


        /// <summary>
        /// Returns a new array holding the family names referenced in the design collection, as
        /// given by GetReferencedFontFamiliesFromDesignAsync. Only the collection UUID of the key
        /// is used.
        /// </summary>
        public async Task<string[]> GetFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken)
        {
            FontManager fontManager = new();


            await LoadFontManagerFromDesignAsync(designCompositeKey.DesignKey.DesignCollectionUUID, fontManager, cancellationToken);

            string[] rfonts = await GetReferencedFontFamiliesFromDesignAsync(designCompositeKey.DesignKey.DesignCollectionUUID, cancellationToken);

            return [.. rfonts];

        }


        public async Task<string[]> GetMissingFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken)
        {
            FontManager fontManager = new();


            // The manager has to be loaded before GetFontFamilies is read, or every referenced
            // family would count as missing.
            await LoadFontManagerFromDesignAsync(designCompositeKey.DesignKey.DesignCollectionUUID, fontManager, cancellationToken);

            string[] rfonts = await GetReferencedFontFamiliesFromDesignAsync(designCompositeKey.DesignKey.DesignCollectionUUID, cancellationToken);

            string[] fontfamlieswithfiles = [.. fontManager.GetFontFamilies().Select(a => a.Name)];

            // Except is a set difference with the default string comparer, so matching is
            // case-sensitive and duplicates collapse; e.g. referenced {"Arial", "Roboto",
            // "Roboto"} with files for {"Arial"} gives {"Roboto"}.
            var missingfontfamilies = rfonts.Except(fontfamlieswithfiles).ToArray();

            return missingfontfamilies;

        }


        /// <summary>
        /// Returns a suggested next version code for the given parent collection based on the current depth and number of relatives.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public async Task<string> GetRecommendedNextVersionCodeAsync(string parentDesignCollectionUUID, CancellationToken cancellationToken)
        {
            DesignCollectionDTOV2 fromParent;
            var allCollections = await designCollectionServiceV2.GetDesignCollectionsAsync(cancellationToken);
            // ToDictionary throws if two collections share a UUID; lookups by UUID are
            // case-sensitive.
            var designCollectionMap = allCollections.ToDictionary(c => c.DesignCollectionUUID);

            if (!designCollectionMap.TryGetValue(parentDesignCollectionUUID, out fromParent))
            {
                throw new ArgumentException("DesignCollectionUUID '" + parentDesignCollectionUUID + "' not found.");

            }
            // values of height and root are fetched once per unique DesignUUID and reused for each.
            var heightAndRootCache = allCollections.Select(item => (item.DesignCollectionUUID, GetCollectionHeightAndRoot(item, designCollectionMap))).ToArray();
            // Get collection height for parent
            (string DesignCollectionUUID, (int groupHeight, string groupRoot) Data) = heightAndRootCache.Single(x => x.Item1 == fromParent.DesignCollectionUUID);
            // The code to be returned will have a suffix that is depth+1
            int targetHeight = Data.groupHeight + 1;
            // Counts collections already at the target depth in the same tree as the parent,
            // whatever their direct parent is; this count becomes the minor part of the code.
            int numberOfRelativesAtSameHieght = heightAndRootCache
                .Where(x => x.Item2.depth == targetHeight)
                .Where(x => x.Item2.rootUUID == Data.groupRoot)
                .Count();
            // D2 pads the count to two digits. Example: the parent is a root (height 1) and its
            // tree already has three collections at depth 2, giving "v2.03".
            string versioncode = $"v{targetHeight:D}.{numberOfRelativesAtSameHieght:D2}";
            return versioncode;
        }



        /// <summary>
        /// Walks the based-on links up to the collection that has none, counting every node on the
        /// way including both ends. Example: C based on B, B based on A, A based on nothing gives
        /// (3, A's UUID); a root gives (1, its own UUID).
        /// </summary>
        private static (int depth, string rootUUID) GetCollectionHeightAndRoot(
       DesignCollectionDTOV2 fromNode,
       Dictionary<string, DesignCollectionDTOV2> collectionMap)
        {
            ArgumentNullException.ThrowIfNull(fromNode, nameof(fromNode));
            ArgumentNullException.ThrowIfNull(collectionMap, nameof(collectionMap));

            DesignCollectionDTOV2 current = fromNode;
            int depth = 1;

            while (!string.IsNullOrEmpty(current.DesignCollectionBasedOnCollectionUUID))
            {
                DesignCollectionDTOV2 previous = current; // For error messages.

                // TryGetValue moves current to the parent; on failure current holds no usable
                // collection, so the error text is built from previous.
                if (!collectionMap.TryGetValue(current.DesignCollectionBasedOnCollectionUUID, out current!))
                {
                    string error = $"Invalid tree structure: {previous.DesignCollectionUUID} with Parent '{previous.DesignCollectionBasedOnCollectionUUID}'. Parent was not found.";
                    // A dangling parent reference throws InvalidDataException rather than treating
                    // that node as a root.
                    throw new InvalidDataException(error);
                }
                depth++;
            }

            return (depth, current.DesignCollectionUUID);
        }


        /// <summary>
        /// Returns a file name not present in the collection's directory listing, built by
        /// FileNameHelper from the normalized form of elitepath.
        /// </summary>
        public async Task<string> GetUniqueFileNameAsync(string designCollectionUUID, string elitepath, CancellationToken cancellationToken)
        {
            // The read provider is disposed when the method returns.
            using var ro_provider = await designCollectionAdvancedServiceV2.GetFileReadProviderAsync(designCollectionUUID, cancellationToken);

            IReadOnlyList<string> files = await ro_provider.GetDirectoryListingAsync(cancellationToken);

            WritePathTuple testpath = ro_provider.GetNormalizedPath(elitepath);

            string newName = FileNameHelper.GetUniqueFileName(testpath.NormalizedPath, [.. files]);

            // A leading '~' on the input is put back in front of the generated name.
            return elitepath.StartsWith('~') ? "~" + newName : newName;

        }


        /// <summary>
        /// Pairs media data with its content type.
        /// </summary>
        public record GetMediaResponseDTO
        {
            public MediaDTOV2 Media { get; init; }
            public string ContentType { get; init; }
        }


        /// <summary>
        /// Collects edits to one floor message for an update action. The setters are write-only and
        /// each replaces fm with a modified copy, so the record passed in keeps its values and fm
        /// holds the latest version once the action is done.
        /// </summary>
        public class _IFloorMessageUpdater : IFloorMessageUpdate, IDisplayElementUpdate
        {
            public FloorMessage fm { get; set; }

            public _IFloorMessageUpdater(FloorMessage sm)
            {
                fm = sm;
            }

            public DisplayElementTypes DisplayElementType
            {
                set
                {
                    // The empty with-expression clones the record, so the property is set on the
                    // copy alone.
                    var copy = fm with { };
                    copy.DisplayElementType = value;
                    fm = copy;
                }
            }

            public FontEffectsDTO Effects
            {
                set
                {
                    var copy = fm with { };
                    // Effects, Font and Media DTOs are turned into domain values through each
                    // type's CreateFromDTO.
                    copy.Effects = FontEffects.CreateFromDTO(value);
                    fm = copy;
                }
            }

            public FontDTO Font
            {
                set
                {
                    var copy = fm with { };
                    copy.Font = ZenroRo.ElitePI.DesignerV2.Font.CreateFromDTO(value);
                    fm = copy;
                }
            }

            public MediaDTO Media
            {
                set
                {
                    var copy = fm with { };
                    copy.Media = ZenroRo.ElitePI.DesignerV2.Media.CreateFromDTO(value);
                    fm = copy;
                }
            }

            public string[] Text
            {
                set
                {
                    var copy = fm with { };
                    // The string array becomes a ValueListDV2 through that type's explicit
                    // conversion.
                    copy.Text = (ValueListDV2<string>)value;
                    fm = copy;
                }
            }

            public int FloorOrdinal
            {
                // This one is done in a single with-expression instead of cloning and then
                // assigning.
                set => fm = fm with { FloorOrdinal = value };
            }
        }


        /// <summary>
        /// Same copy-on-set pattern for a scheduled message; sm holds the latest record after each
        /// setter.
        /// </summary>
        public class _IScheduledMessageUpdater : IScheduledMessageUpdate, IDisplayElementUpdate
        {
            public ScheduledMessage sm { get; set; }

            public _IScheduledMessageUpdater(ScheduledMessage sm)
            {
                this.sm = sm;
            }

            public SchedulePeriodDTO[] Periods
            {
                set
                {
                    var copy = sm with { };
                    // Each period DTO is converted in order, and the resulting array is cast to a
                    // ValueListDV2.
                    copy.Periods = (ValueListDV2<SchedulePeriod>)value.Select(SchedulePeriod.CreateFromDTO).ToArray();
                    sm = copy;
                }
            }

            public DisplayElementTypes DisplayElementType
            {
                set
                {
                    var copy = sm with { };
                    copy.DisplayElementType = value;
                    sm = copy;
                }
            }

            public FontEffectsDTO Effects
            {
                set
                {
                    var copy = sm with { };
                    copy.Effects = FontEffects.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public FontDTO Font
            {
                set
                {
                    var copy = sm with { };
                    copy.Font = ZenroRo.ElitePI.DesignerV2.Font.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public MediaDTO Media
            {
                set
                {
                    var copy = sm with { };
                    copy.Media = ZenroRo.ElitePI.DesignerV2.Media.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public string[] Text
            {
                set
                {
                    var copy = sm with { };
                    copy.Text = (ValueListDV2<string>)value;
                    sm = copy;
                }
            }
        }


        /// <summary>
        /// Same copy-on-set pattern for any DisplayElement subtype, limited to the fields every
        /// display element has.
        /// </summary>
        public class _IDisplayElementUpdater<T> : IDisplayElementUpdate where T : DisplayElement
        {
            public T sm { get; set; }

            public _IDisplayElementUpdater(T sm)
            {
                this.sm = sm;
            }

            public DisplayElementTypes DisplayElementType
            {
                set
                {
                    // A with-expression cannot be applied to a type parameter, so the value is
                    // cast to DisplayElement first; the clone keeps the runtime type, which is why
                    // the cast back to T succeeds.
                    T copy = (T)((DisplayElement)sm with { });
                    copy.DisplayElementType = value;
                    sm = copy;
                }
            }

            public FontEffectsDTO Effects
            {
                set
                {
                    T copy = (T)((DisplayElement)sm with { });
                    copy.Effects = FontEffects.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public FontDTO Font
            {
                set
                {
                    T copy = (T)((DisplayElement)sm with { });
                    copy.Font = ZenroRo.ElitePI.DesignerV2.Font.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public MediaDTO Media
            {
                set
                {
                    T copy = (T)((DisplayElement)sm with { });
                    copy.Media = ZenroRo.ElitePI.DesignerV2.Media.CreateFromDTO(value);
                    sm = copy;
                }
            }

            public string[] Text
            {
                set
                {
                    T copy = (T)((DisplayElement)sm with { });
                    copy.Text = (ValueListDV2<string>)value;
                    sm = copy;
                }
            }
        }

    }
}
