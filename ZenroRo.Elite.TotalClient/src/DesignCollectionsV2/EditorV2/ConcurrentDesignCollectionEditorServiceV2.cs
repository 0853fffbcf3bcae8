/*
 * Wraps another design collection editor service so that each operation that reads or changes a
 * design collection holds a lock from a keyed semaphore, keyed by that collection's UUID. Each
 * locked method finds the UUID, awaits the lock with a fixed timeout, awaits the same method on
 * the wrapped service, and releases the lock when its using block ends, also when the inner call
 * throws. Key encoding and decoding pass straight through without a lock. Change notifications
 * from the wrapped service are re-raised to this object's subscribers until it is disposed.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    /// <summary>
    /// Implements the same interface as the service it wraps, so callers can use it in place of the
    /// inner service. Any member added to that interface must be forwarded here by hand; if it
    /// touches a collection, it should get the same UUID lookup and lock as its neighbours, or it
    /// will run alongside locked calls on that collection.
    /// </summary>
    internal class ConcurrentDesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2
    {
        /// <summary>
        /// Set on the first Dispose call so that later calls skip the unsubscribe; it is never
        /// reset.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Stored as the interface although the constructor requires the concrete class. Every
        /// public call on this wrapper ends up here.
        /// </summary>
        private readonly IDesignCollectionEditorServiceV2 service;
        /// <summary>
        /// Exclusion only holds among callers that lock the same UUID through this semaphore
        /// instance. Code that calls the wrapped service directly takes none of these locks.
        /// </summary>
        private readonly IKeyedSemaphore keyedSemaphore;
        /// <summary>
        /// Passed to every LockAsync call as the limit for acquiring the lock, not for the wrapped
        /// operation. The methods' cancellation tokens are never given to the lock wait, so
        /// cancelling does not shorten that wait.
        /// </summary>
        private readonly TimeSpan timeout=TimeSpan.FromSeconds(10);
        /// <summary>
        /// Raised from Service_SomethingChanged whenever the wrapped service raises its own event,
        /// so subscribers do not need a reference to the inner service.
        /// </summary>
        public event AsyncEventHandler? SomethingChanged;


        /// <summary>
        /// Subscribes to the inner event right away. The handler stays attached, and keeps this
        /// wrapper reachable from the inner service, until Dispose removes it.
        /// </summary>
        public ConcurrentDesignCollectionEditorServiceV2(DesignCollectionEditorServiceV2 service, IKeyedSemaphore keyedSemaphore)
        {
            this.service = service;
            this.keyedSemaphore = keyedSemaphore;
            service.SomethingChanged+=Service_SomethingChanged;
        }

        /// <summary>
        /// Passes the original sender and event args on unchanged, so subscribers see the wrapped
        /// service as the sender, not this wrapper. The handler awaits InvokeAsync, so the inner
        /// raise completes only after this wrapper's subscribers have been invoked.
        /// </summary>
        private async Task Service_SomethingChanged(object sender, EventArgs eventArgs)
        {
            await SomethingChanged.InvokeAsync(sender,eventArgs);
        }

        /// <summary>
        /// The three null checks run in order from the outer object inward. The
        /// ArgumentNullException names the first missing link, and an invalid key throws before any
        /// lock is requested.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> AppendFloorMessageAsync(IDesignControlCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            // The lock handle is disposed only after the awaited inner call completes, so the lock
            // covers the whole asynchronous operation. Example: two appends on collection A and
            // one on B start together; the B call proceeds at once, while the second A call waits
            // until the first A call's using block exits.
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.AppendFloorMessageAsync(key, updateaction, cancellationToken);
           }
        }

        public async Task<IDesignControlMessageCompositeKey> AppendScheduledMessageAsync(IDesignControlCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.AppendScheduledMessageAsync(key, updateaction, cancellationToken);
            }
        }

        /// <summary>
        /// The three decode methods and the three encode methods below forward directly and take no
        /// lock, so they never wait on a busy collection.
        /// </summary>
        public DesignControlCompositeKeyDTOV2? DecodeDesignControlKey(string data)
        {
            return service.DecodeDesignControlKey(data);
        }

        public DesignControlMessageCompositeKeyDTOV2? DecodeDesignControlMessageKey(string data)
        {
            return service.DecodeDesignControlMessageKey(data);
        }

        public DesignCompositeKeyDTOV2? DecodeDesignKey(string data)
        {
            return service.DecodeDesignKey(data);
        }

        public string EncodeDesignControlKey(IDesignControlCompositeKey key)
        {
            return service.EncodeDesignControlKey(key);
        }

        public string EncodeDesignControlMessageKey(IDesignControlMessageCompositeKey key)
        {
            return service.EncodeDesignControlMessageKey(key);
        }

        public string EncodeDesignKey(IDesignCompositeKey key)
        {
            return service.EncodeDesignKey(key);
        }

        /// <summary>
        /// The generic overload returns the same type T that was passed in, as produced by the
        /// wrapped service. The UUID is read through key.DesignKey, as in the composite-key
        /// methods.
        /// </summary>
        public async Task<T> FastForwardDesignKeyContentAsync<T>(T key, CancellationToken cancellationToken) where T : DesignCompositeKeyDTOV2
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.FastForwardDesignKeyContentAsync(key, cancellationToken);
            }
        }
        /// <summary>
        /// Here the key is itself the design key, so the collection UUID is read one level up, and
        /// only two null checks are needed.
        /// </summary>
        public async Task<DesignCompositeKeyDTOV2?> FastForwardDesignKeyContentAsync(IDesignKey key, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignCollectionUUID, nameof(key.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignCollectionUUID, timeout))
            {
                return await service.FastForwardDesignKeyContentAsync(key, cancellationToken);
            }
        }

        /// <summary>
        /// The returned stream is handed back after the using block has released the lock, so the
        /// caller reads it without holding the collection lock.
        /// </summary>
        public async Task<System.IO.Stream> GetContentAlternativeAsync(IDesignCompositeKey key, string elitepath, string contentype, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetContentAlternativeAsync(key, elitepath, contentype, cancellationToken);
            }
        }

        /// <summary>
        /// The result is assigned inside the lock and returned after release. The outcome is the
        /// same as returning from inside the block, as the other methods do.
        /// </summary>
        public async Task<DesignDTOV2> GetDesignAsync(string DesignCollectionUUID, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(DesignCollectionUUID, nameof(DesignCollectionUUID));
            DesignDTOV2 result;
            using (await this.keyedSemaphore.LockAsync(DesignCollectionUUID, timeout))
            {
                result= await service.GetDesignAsync(DesignCollectionUUID, cancellationToken);
            }
            return result;
        }

        public async Task<FloorMessageDTOV2?> GetFloorMessageAsync(IDesignControlMessageCompositeKey key, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetFloorMessageAsync(key,cancellationToken);
            }
        }

        public async Task<FloorMessageDTOV2[]> GetFloorMessagesAsync(IDesignControlCompositeKey key, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetFloorMessagesAsync(key, cancellationToken);
            }
        }

        public async Task<string[]> GetListContentAlternativesAsync(IDesignCompositeKey key, string elitepath, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetListContentAlternativesAsync(key, elitepath, cancellationToken);
            }
        }

        /// <summary>
        /// A media UUID is not itself a collection UUID. It is decoded with
        /// Encoders.DecodedMediaUUID only to find which collection to lock, while the undecoded
        /// string is what the wrapped service receives. If decoding yields null, the
        /// ArgumentNullException carries the name "decoded".
        /// </summary>
        public async Task<GetMediaResponseWithStream?> GetMediaAsync(string MediaUUID, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(MediaUUID, nameof(MediaUUID));
            var decoded = Encoders.DecodedMediaUUID(MediaUUID);
            ArgumentNullException.ThrowIfNull(decoded, nameof(decoded));
            ArgumentNullException.ThrowIfNull(decoded.DesignCollectionUUID, nameof(decoded.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(decoded.DesignCollectionUUID, timeout))
            {
                return await service.GetMediaAsync(MediaUUID, cancellationToken);
            }
        }

        /// <summary>
        /// Same decode-then-lock sequence as GetMediaAsync. Only the inner method called differs.
        /// </summary>
        public async Task<GetMediaResponseWithStream?> GetMediaNoCacheAsync(string MediaUUID, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(MediaUUID, nameof(MediaUUID));
            var decoded = Encoders.DecodedMediaUUID(MediaUUID);
            ArgumentNullException.ThrowIfNull(decoded, nameof(decoded));
            ArgumentNullException.ThrowIfNull(decoded.DesignCollectionUUID, nameof(decoded.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(decoded.DesignCollectionUUID, timeout))
            {
                return await service.GetMediaNoCacheAsync(MediaUUID, cancellationToken);
            }
        }

        /// <summary>
        /// Takes the collection UUID directly as a string, so one null check is enough before
        /// locking.
        /// </summary>
        public async Task<string[]> GetReferencedFontFamiliesFromDesignAsync(string designCollectionUUID, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(designCollectionUUID, nameof(designCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(designCollectionUUID, timeout))
            {
                return await service.GetReferencedFontFamiliesFromDesignAsync(designCollectionUUID, cancellationToken);
            }
        }

        public async Task<ScheduledMessageDTOV2?> GetScheduledMessageAsync(IDesignControlMessageCompositeKey key, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetScheduledMessageAsync(key, cancellationToken);
            }
        }

        public async Task<ScheduledMessageDTOV2[]> GetScheduledMessagesAsync(IDesignControlCompositeKey key, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetScheduledMessagesAsync(key, cancellationToken);
            }
        }

        /// <summary>
        /// Only the UUID is checked here; fontManager is forwarded as given, and the wrapped
        /// service's result is returned unchanged, including null.
        /// </summary>
        public async Task<IFontManager?> LoadFontManagerFromDesignAsync(string designCollectionUUID, IFontManager fontManager, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(designCollectionUUID, nameof(designCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(designCollectionUUID, timeout))
            {
                return await service.LoadFontManagerFromDesignAsync(designCollectionUUID, fontManager, cancellationToken);
            }
        }

        /// <summary>
        /// An empty array throws an ArgumentException before any lock, since there is no key to
        /// lock on. The lock is taken for the first key's collection only. The other keys in the
        /// array are not inspected here and are passed through under that single lock.
        /// </summary>
        public async Task<DesignCompositeKeyDTOV2?> RemoveMessagesAsync(IDesignControlMessageCompositeKey[] messageKeyWithVersionDTOV2s)
        {
            ArgumentNullException.ThrowIfNull(messageKeyWithVersionDTOV2s, nameof(messageKeyWithVersionDTOV2s));
            if (messageKeyWithVersionDTOV2s.Length==0)
            {
                throw new ArgumentException("No messages to remove");
            }
            var key = messageKeyWithVersionDTOV2s[0].DesignKey;
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignCollectionUUID, nameof(key.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignCollectionUUID, timeout))
            {
                return await service.RemoveMessagesAsync(messageKeyWithVersionDTOV2s);
            }
        }

        /// <summary>
        /// The tuple from the wrapped service, the updated key and a count, is returned as is.
        /// lifetimeCancellationToken goes only to the inner call.
        /// </summary>
        public async Task<(DesignCompositeKeyDTOV2 DesignCompositeKeyDTOV2, int count)> RenameContentAsync(IDesignCompositeKey designKeyDTO, string targetpath_orginalext, string targetpath, CancellationToken lifetimeCancellationToken)
        {
            ArgumentNullException.ThrowIfNull(designKeyDTO, nameof(designKeyDTO));
            ArgumentNullException.ThrowIfNull(designKeyDTO.DesignKey, nameof(designKeyDTO.DesignKey));
            ArgumentNullException.ThrowIfNull(designKeyDTO.DesignKey.DesignCollectionUUID, nameof(designKeyDTO.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(designKeyDTO.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.RenameContentAsync(designKeyDTO, targetpath_orginalext, targetpath, lifetimeCancellationToken);
            }
        }

        /// <summary>
        /// Follows the same rules as RemoveMessagesAsync: an empty array throws first, and the
        /// first key's collection determines the lock. The cancellation token is forwarded to the
        /// inner reorder.
        /// </summary>
        public async Task<ScheduledMessageDTOV2[]> ReorderMessagesAsync(IDesignControlMessageCompositeKey[] messageKeyWithVersionDTOV2s, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(messageKeyWithVersionDTOV2s, nameof(messageKeyWithVersionDTOV2s));
            if (messageKeyWithVersionDTOV2s.Length == 0)
            {
                throw new ArgumentException("No messages to reorder");
            }
            var key = messageKeyWithVersionDTOV2s[0].DesignKey;
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignCollectionUUID, nameof(key.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignCollectionUUID, timeout))
            {
                return await service.ReorderMessagesAsync(messageKeyWithVersionDTOV2s, cancellationToken);
            }
        }

        /// <summary>
        /// The token parameter named none is forwarded unchanged. updateaction is not null-checked
        /// here and reaches the wrapped service while the lock is held.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateFloorMessageAsync(IDesignControlMessageCompositeKey key, Action<IFloorMessageUpdate> updateaction, CancellationToken none)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.UpdateFloorMessageAsync(key, updateaction, none);
            }
        }

        /// <summary>
        /// Same checks and lock as the other update methods, for display element updates.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateDisplayElementMessageAsync(IDesignControlMessageCompositeKey key, Action<IDisplayElementUpdate> updateaction, CancellationToken none)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.UpdateDisplayElementMessageAsync(key, updateaction, none);
            }
        }

        /// <summary>
        /// Same checks and lock as UpdateFloorMessageAsync, for scheduled message updates.
        /// </summary>
        public async Task<IDesignControlMessageCompositeKey> UpdateScheduledMessageAsync(IDesignControlMessageCompositeKey key, Action<IScheduledMessageUpdate> updateaction, CancellationToken none)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.UpdateScheduledMessageAsync(key, updateaction, none);
            }
        }

        /// <summary>
        /// The supplied streams are passed to the wrapped service while the lock is held. The
        /// values array itself is not null-checked here.
        /// </summary>
        public async Task<DesignCompositeKeyDTOV2> UploadContentAlternativesAsync(IDesignCompositeKey key, string elitepath, (System.IO.Stream stream, string contenttype)[] values, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.UploadContentAlternativesAsync(key, elitepath, values, cancellationToken);
            }
        }

        /// <summary>
        /// The optional size defaults to null and is forwarded as given, alongside the stream and
        /// ct.
        /// </summary>
        public async Task<DesignCompositeKeyDTOV2> UploadContentAsync(IDesignCompositeKey key, string elitepath, System.IO.Stream stream, CancellationToken ct, RectDTO? size = null)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(key.DesignKey, nameof(key.DesignKey));
            ArgumentNullException.ThrowIfNull(key.DesignKey.DesignCollectionUUID, nameof(key.DesignKey.DesignCollectionUUID));
            using (await this.keyedSemaphore.LockAsync(key.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.UploadContentAsync(key, elitepath, stream, ct, size);
            }
        }

        /// <summary>
        /// Only the event subscription is undone. The wrapped service and the keyed semaphore are
        /// not disposed by this class. With disposing false, nothing is released, but the flag is
        /// still set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    service.SomethingChanged -= Service_SomethingChanged;
                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// Runs the managed cleanup once and tells the garbage collector to skip finalization for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike the methods above, this one and the next three do no argument checks of their
        /// own. The lock key is read directly from the argument before the inner call.
        /// </summary>
        public async Task<string[]> GetMissingFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken)
        {
            using (await this.keyedSemaphore.LockAsync(designCompositeKey.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetMissingFontFamiliesAsync(designCompositeKey, cancellationToken);
            }
        }

        /// <summary>
        /// Locks on designCompositeKey.DesignKey.DesignCollectionUUID, as
        /// GetMissingFontFamiliesAsync does, then forwards to the wrapped service.
        /// </summary>
        public async Task<string[]> GetFontFamiliesAsync(IDesignCompositeKey designCompositeKey, CancellationToken cancellationToken)
        {
            using (await this.keyedSemaphore.LockAsync(designCompositeKey.DesignKey.DesignCollectionUUID, timeout))
            {
                return await service.GetFontFamiliesAsync(designCompositeKey, cancellationToken);
            }
        }

        /// <summary>
        /// Runs under the collection lock, so no other call through this wrapper can change the
        /// same collection while the next version code is worked out.
        /// </summary>
        public async Task<string?> GetRecommendedNextVersionCodeAsync(string designCollectionUUID, CancellationToken cancellationToken)
        {
            using (await this.keyedSemaphore.LockAsync(designCollectionUUID, timeout))
            {
                return await service.GetRecommendedNextVersionCodeAsync(designCollectionUUID, cancellationToken);
            }
        }

        /// <summary>
        /// Runs under the collection lock, so two calls through this wrapper on the same collection
        /// cannot overlap while the wrapped service works out a file name.
        /// </summary>
        public async Task<string?> GetUniqueFileNameAsync(string designCollectionUUID, string elitepath, CancellationToken cancellationToken)
        {
            using (await this.keyedSemaphore.LockAsync(designCollectionUUID, timeout))
            {
                return await service.GetUniqueFileNameAsync(designCollectionUUID, elitepath, cancellationToken);
            }
        }
    }
}
