/*
 * A concurrent queue that drops its oldest items once more than Size are held; for example, a
 * queue of size 3 that already holds 3 items discards its first item when a fourth is enqueued.
 */
using System.Collections.Concurrent;

namespace ZenroRo.Elite.TotalClient.Services;

public class FixedSizedQueue<T> : ConcurrentQueue<T>
{
    #region Properties

    public int Size { get; private set; }

    #endregion Properties

    #region Fields

    private readonly object syncObject = new object();

    #endregion Fields

    #region Constructors

    public FixedSizedQueue(int size)
    {
        Size = size;
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Hides rather than overrides the base method, so the limit applies only when called through a
    /// FixedSizedQueue reference.
    /// </summary>
    public new void Enqueue(T obj)
    {
        base.Enqueue(obj);
        lock (syncObject)
        {
            while (Count > Size)
            {
                T? outObj;
                _ = base.TryDequeue(out outObj);
            }
        }
    }
    #endregion Methods

}
