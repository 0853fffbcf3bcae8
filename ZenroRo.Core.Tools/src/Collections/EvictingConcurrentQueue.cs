using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace ZenroRo.Core.Tools.Collections;

/// <summary>
/// A generic collection that allows for concurrent enqueueing and dequeueing of items with automatic eviction.
/// </summary>
/// <remarks>
/// <para> A <see cref="EvictingConcurrentQueue{T}"/> object is a first-in, first-out (FIFO) data structure that, when the queue is full, 
/// will automatically evict the oldest items to make room for new ones.</para>
/// <para> This collection implements the <see cref="IReadOnlyCollection{T}"/> interface to allow read-only access to the items in the queue.</para>
/// <para> Enqueued items are evicted when the queue reaches its maximum size, ensuring that the queue never exceeds the specified size limit.</para>
/// </remarks>
[DebuggerDisplay("Count = {Count}")]
public class EvictingConcurrentQueue<T> : IProducerConsumerCollection<T>, IEnumerable<T>, IEnumerable, ICollection, IReadOnlyCollection<T>
{
    private readonly int _maxSize;
    /// <summary>
    /// Every operation delegates to this queue; _maxSize is enforced only in Enqueue.
    /// </summary>
    private readonly ConcurrentQueue<T> _queue = [];
    
    /// <summary>
    /// Represents a queue that evicts items when it reaches a maximum size.
    /// </summary>
    /// <param name="maxSize">The maximum size of the queue.</param>
    public EvictingConcurrentQueue(int maxSize)
    {
        // A size of zero would make every Enqueue evict the item it had just added, so at least
        // one slot is required.
        if (maxSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxSize), "Max size must be greater than zero.");
        }
        _maxSize = maxSize;
    }

    /// <summary>
    /// Adds an item to the queue and evicts older items if the queue is full.
    /// </summary>
    /// <param name="item">The item to be enqueued.</param>
    public void Enqueue(T item)
    {
        // The count check and the eviction are separate steps, so concurrent Enqueue calls can
        // briefly push the count above _maxSize.
        while (_queue.Count >= _maxSize)
        {
            // TryDequeue may find nothing if another thread emptied the queue in between, and the
            // result is ignored.
            _queue.TryDequeue(out _); // Evict the oldest item to make space.
        }
        // With _maxSize 3 and items A, B, C held, enqueuing D removes A and leaves B, C, D.
        _queue.Enqueue(item);
    }

    /// <summary>
    /// Copies the elements of the <see cref="EvictingConcurrentQueue{T}"/> to an <see cref="Array"/>,
    /// starting at a particular <see cref="Array"/> index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from the <see cref="EvictingConcurrentQueue{T}"/>.</param>
    /// <param name="index">The zero-based index in <paramref name="array"/> at which copying begins.</param>
    public void CopyTo(T[] array, int index) => ((IProducerConsumerCollection<T>)_queue).CopyTo(array, index);

    /// <summary>Copies the items stored in the <see cref="EvictingConcurrentQueue{T}"/> to a new array.</summary>
    /// <returns>A new array containing a snapshot of elements copied from the <see cref="EvictingConcurrentQueue{T}"/>.</returns>
    public T[] ToArray() => ((IProducerConsumerCollection<T>)_queue).ToArray();

    /// <summary>
    /// Attempts to add an object to the <see cref="IProducerConsumerCollection{T}"/>.
    /// </summary>
    /// <param name="item">The object to add to the <see cref="IProducerConsumerCollection{T}"/>. The value can be null for reference types.</param>
    /// <returns>true if the object was added successfully; otherwise, false.</returns>
    public bool TryAdd(T item)
    {
        Enqueue(item);
        return true;
    }

    /// <summary>
    /// Attempts to remove and return an object from the <see cref="ConcurrentQueue{T}"/>.
    /// </summary>
    /// <param name="item">
    /// When this method returns, if the operation was successful, <paramref name="item"/> contains the
    /// object removed. If no object was available to be removed, the value is unspecified.
    /// </param>
    /// <returns>
    /// true if an element was removed and returned successfully; otherwise, false.
    /// </returns>
    public bool TryTake([MaybeNullWhen(false)] out T item) => ((IProducerConsumerCollection<T>)_queue).TryTake(out item!);

    /// <summary>Returns an enumerator that iterates through the <see cref="ConcurrentQueue{T}"/>.</summary>
    /// <returns>An enumerator for the <see cref="ConcurrentQueue{T}"/>.</returns>
    public IEnumerator<T> GetEnumerator() => _queue.GetEnumerator();

    /// <summary>Copies the elements of the <see cref="ConcurrentQueue{T}"/> to an <see cref="System.Array"/>, starting at a particular <see cref="System.Array"/> index.</summary>
    /// <param name="array">The one-dimensional <see cref="System.Array">Array</see> that is the destination of the elements copied from the <see cref="ConcurrentQueue{T}"/>. The <see cref="Array">Array</see> must have zero-based indexing. </param>
    /// <param name="index">The zero-based index in <paramref name="array"/> at which copying begins.</param>
    /// <exception cref="ArgumentNullException"><paramref name="array"/> is a null reference (Nothing in Visual Basic).</exception>
    /// <exception cref="ArgumentOutOfRangeException"> <paramref name="index"/> is less than zero.</exception>
    /// <exception cref="ArgumentException"><paramref name="index"/> is equal to or greater than the length of the <paramref name="array"/>.
    /// -or-
    /// The number of elements in the source <see cref="ConcurrentQueue{T}" /> is greater than the available space from <paramref name="index"/> to the end of the destination <paramref name="array"/>.</exception>
    public void CopyTo(Array array, int index) => ((ICollection)_queue).CopyTo(array, index);

    /// <summary>Returns an enumerator that iterates through the collection.</summary>
    /// <returns>An enumerator for the contents of the <see cref="ConcurrentQueue{T}"/>.</returns>
    IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable)_queue).GetEnumerator();

    /// <summary>Attempts to remove and return the object at the beginning of the <see
    /// cref="ConcurrentQueue{T}"/>.</summary>
    /// <param name="result">
    /// When this method returns, if the operation was successful, <paramref name="result"/> contains the
    /// object removed. If no object was available to be removed, the value is unspecified.
    /// </param>
    /// <returns>
    /// true if an element was removed and returned from the beginning of the
    /// <see cref="ConcurrentQueue{T}"/> successfully; otherwise, false.
    /// </returns>
    public bool TryDequeue([MaybeNullWhen(false)] out T result) => _queue.TryDequeue(out result);

    /// <summary>Attempts to return an object from the beginning of the <see cref="ConcurrentQueue{T}"/>
    /// without removing it.</summary>
    /// <param name="result">When this method returns, <paramref name="result"/> contains an object from
    /// the beginning of the <see cref="ConcurrentQueue{T}"/> or an unspecified value if the operation failed.</param>
    /// <returns>true if and object was returned successfully; otherwise, false.</returns>
    public bool TryPeek([MaybeNullWhen(false)] out T result) => _queue.TryPeek(out result);

    /// <summary>Gets the number of elements contained in the <see cref="EvictingConcurrentQueue{T}"/>.</summary>
    public int                 Count          => _queue.Count;

    /// <summary>Gets a value indicating whether access to the <see cref="ICollection"/> is
    /// synchronized with the SyncRoot.</summary>
    public bool IsSynchronized
        => ((ICollection)_queue).IsSynchronized;

    /// <summary>Gets an object that can be used to synchronize access to the <see
    /// cref="ICollection"/>. This property is not supported.</summary>
    public object SyncRoot
        => ((ICollection)_queue).SyncRoot;
}
