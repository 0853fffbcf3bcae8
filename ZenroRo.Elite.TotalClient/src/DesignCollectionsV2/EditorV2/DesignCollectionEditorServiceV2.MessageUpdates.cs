/*
 * Reorders and edits the scheduled and floor messages of one message control inside a design. Each
 * public method checks its key, then does its change in a callback passed to ReadWriteDesignAsync,
 * which finds the control by ordinal and changes its message lists. The design key in the result
 * of that call is used to build the key or read-back returned to the caller. Every method then
 * tells designcollectionpublisher that the design collection was updated. The two update methods
 * hand the caller's action an updater wrapper and copy its sm back into the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.Extensions.Logging;
using ZenroRo.ElitePI.DesignerV2.Controls;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable
    {


        /// <summary>
        /// Moves the scheduled messages named by keys to the front of one control's list, in the
        /// order keys lists them. The other messages follow in their old order. It returns the
        /// control's scheduled messages as read back after the write.
        /// </summary>
        public async Task<ScheduledMessageDTOV2[]> ReorderMessagesAsync(IDesignControlMessageCompositeKey[] keys, CancellationToken cancellationToken) {
        if (keys == null)
        {
            throw new ArgumentNullException(nameof(keys));
        }
        if (keys.Length == 0)
        {
            throw new ArgumentException("No keys provided");
        }
        // Only the first key's design and control are used below, so keys naming more than one
        // design or control are rejected here.
        if(keys.GroupBy(x => x.DesignKey).Count() > 1)
        {
            throw new ArgumentException("All keys must be from the same design");
        }
        var designkey = keys.Select(x => x.DesignKey).First();
        if(keys.GroupBy(x => x.ControlKey).Count() > 1)
        {
            throw new ArgumentException("All keys must be from the same control");
        }
        var controlkey = keys.Select(x => x.ControlKey).First();
        DesignControlMessageCompositeKeyDTOV2[] changes = [];
        // If the control at that ordinal is not a MessageControl, the callback makes no change and
        // does not throw.
        var result = await ReadWriteDesignAsync(designkey, (design, provider) =>
        {
            var cntrl = design.Controls.ElementAt(controlkey.Ordinal);
            if (cntrl is ElitePI.DesignerV2.Controls.MessageControl msgntrl)
            {
                var initalcount = msgntrl.ScheduledMessages.Count;
                var elements = msgntrl.ScheduledMessages.Select((x, ordinal) => new { x, ordinal });//so scheduled messages aren't modified in new list
                // list holds the messages whose ordinals are not named in keys, still in their old
                // order.
                var list = elements.ExceptBy(keys.Select(x => x.MessageKey.Ordinal), a => a.ordinal).Select(x => x.x).ToList();
                var reordered = elements.IntersectBy(keys.Select(x => x.MessageKey.Ordinal), a => a.ordinal);
                // IntersectBy yields each matching ordinal once. A duplicate key or an ordinal
                // past the end gives fewer matches than keys, so it throws here before the list is
                // replaced.
                ArgumentOutOfRangeException.ThrowIfNotEqual(reordered.Count(), keys.Length);
                // Maps each old ordinal to its position in keys. For example, with messages
                // A,B,C,D and key ordinals [2,0], remap is {2→0, 0→1}.
                var remap = keys.Select((x, i) => new { OrgIndex = x.MessageKey.Ordinal, NewIndex = i }).ToDictionary(x => x.OrgIndex, x => x.NewIndex);
                var br = reordered.Select(x => new { sortBy = remap[x.ordinal], v=x}).ToList();
                // In the example, reordered yields A then C, and sorting by remap gives newlist
                // C,A.
                var newlist = br.OrderBy(x => x.sortBy).Select(x => x.v.x).ToList();
                // list was B,D, so after the insert the control holds C,A,B,D.
                list.InsertRange(0, newlist);
                msgntrl.ScheduledMessages = list;
                // Checks that the new list has exactly as many messages as before the reorder.
                ArgumentOutOfRangeException.ThrowIfNotEqual(initalcount,msgntrl.ScheduledMessages.Count);
            }
            return Task.CompletedTask;
        }, CancellationToken.None);
        // Pairs the unchanged control key with the design key returned by the write, so the
        // read-back uses that design key and not the caller's.
        DesignControlCompositeKeyDTOV2 tempcontrolkeywithnewhash = new()
            {
                DesignKey = result.DesignKey,
                ControlKey = controlkey,//controlkey is immutable, so no need to update hash
            };
        var sm = await GetScheduledMessagesAsync(tempcontrolkeywithnewhash, cancellationToken);
        // Subscribers hear of the update only after the write and the read-back have both finished
        // without throwing.
        designcollectionpublisher.OnDesignCollectionChanged(designkey.DesignCollectionUUID, CrudOperations.Update);
        return sm.ToArray();
        }
        /// <summary>
        /// Runs updateaction on one scheduled or floor message and stores the edited message back
        /// at the same ordinal. Returns the design key from the write with the caller's control and
        /// message keys.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateDisplayElementMessageAsync(IDesignControlMessageCompositeKey key, Action<IDisplayElementUpdate> updateaction, CancellationToken none)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            var designkey = key.DesignKey;

            var result = await ReadWriteDesignAsync(designkey, (design, provider) =>
            {
                var cntrl = design.Controls.ElementAt(key.ControlKey.Ordinal);
                if (cntrl is ElitePI.DesignerV2.Controls.MessageControl msgntrl)
                {

                    // The message type picks which list the ordinal indexes. Any type other than
                    // scheduled or floor throws.
                    if (key.MessageKey.MessageType == MessageTypes.ScheduledMessage)
                    {
                        ArgumentOutOfRangeException.ThrowIfNotEqual((int)key.MessageKey.MessageType, (int)MessageTypes.ScheduledMessage, $"{key.MessageKey.MessageType} is not a ScheduledMessage");
                        var sm = msgntrl.ScheduledMessages[key.MessageKey.Ordinal];
                        // The action edits the wrapper, not the list. The assignment after it
                        // writes the wrapper's sm back into the list.
                        _IDisplayElementUpdater<ScheduledMessage> tempsm = new(sm);
                        updateaction(tempsm);
                        msgntrl.ScheduledMessages[key.MessageKey.Ordinal] = tempsm.sm;
                    }
                    else if (key.MessageKey.MessageType == MessageTypes.FloorMessage)
                    {
                        ArgumentOutOfRangeException.ThrowIfNotEqual((int)key.MessageKey.MessageType, (int)MessageTypes.FloorMessage, $"{key.MessageKey.MessageType} is not a FloorMessage");
                        var fm = msgntrl.FloorMessages[key.MessageKey.Ordinal];
                        _IDisplayElementUpdater<FloorMessage> tempfm = new(fm);
                        updateaction(tempfm);
                        msgntrl.FloorMessages[key.MessageKey.Ordinal] = tempfm.sm;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(nameof(key.MessageKey.MessageType), key.MessageKey.MessageType, $"Message type must be Scheduled or Floor, was {key.MessageKey.MessageType}");
                    }
                }
                else
                {
                    // A control at that ordinal that is not a MessageControl is reported as not
                    // found.
                    throw new EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {key.ControlKey} is not a MessageControl");
                }
                return Task.CompletedTask;
            }, CancellationToken.None);
            // The control and message keys are reused as given, because an update leaves the
            // message at the same ordinal and type.
            DesignControlMessageCompositeKeyDTOV2 ans = new()
            {
                DesignKey = result.DesignKey,
                ControlKey = key.ControlKey,
                MessageKey = key.MessageKey
            };
            designcollectionpublisher.OnDesignCollectionChanged(key.DesignKey.DesignCollectionUUID, CrudOperations.Update);
            return ans;
        }

        /// <summary>
        /// Works like UpdateDisplayElementMessageAsync but only for scheduled messages, with an
        /// updater wrapper that exposes scheduled-message updates.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateScheduledMessageAsync(IDesignControlMessageCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken none)
        {
            if(key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            var designkey = key.DesignKey;

            var result = await ReadWriteDesignAsync(designkey, (design, provider) =>
            {
                var cntrl = design.Controls.ElementAt(key.ControlKey.Ordinal);
                if (cntrl is MessageControl msgntrl)
                {
                    // Any message type other than ScheduledMessage throws before the list is read.
                    ArgumentOutOfRangeException.ThrowIfNotEqual((int)key.MessageKey.MessageType, (int)MessageTypes.ScheduledMessage, $"{key.MessageKey.MessageType} is not a ScheduledMessage");
                    var sm = msgntrl.ScheduledMessages[key.MessageKey.Ordinal];
                    _IScheduledMessageUpdater tempsm = new (sm);
                    updateaction(tempsm);
                    msgntrl.ScheduledMessages[key.MessageKey.Ordinal] = tempsm.sm;
                }
                else
                {
                    throw new EntityNotFoundException<IDesignControlMessageCompositeKey>($"Control {key.ControlKey} is not a MessageControl");
                }
                return Task.CompletedTask;
            }, CancellationToken.None);
            DesignControlMessageCompositeKeyDTOV2 ans = new()
            {
                DesignKey = result.DesignKey,
                ControlKey = key.ControlKey,
                MessageKey = key.MessageKey
            };
            // The notification uses the collection UUID from the caller's key, not from the design
            // key returned by the write.
            designcollectionpublisher.OnDesignCollectionChanged(key.DesignKey.DesignCollectionUUID, CrudOperations.Update);
            return ans;
        }
    }
}
