using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using System;
using System.Linq;

namespace ZenroRo.Core.Tools.Throttling
{
    /// <summary>
    /// Payload-free form: each raise enqueues a new object, which never equals a queued one, so no
    /// raise is dropped as a duplicate.
    /// </summary>
    public class ThrottleV2 : ThrottleV2<object>
    {
        public ThrottleV2(TimeSpan throttlerate, Func<Task> OnRunAsync, bool FireOnFirst = true)
            : base(throttlerate, wrapper(OnRunAsync), FireOnFirst)
        {
        }

        /// <summary>
        /// Adapts the callback to the batch signature; the batch contents are ignored.
        /// </summary>
        static Func<object[], Task> wrapper(Func<Task> OnRunAsync)
        {
            async Task wrapper(object[] x)
            {
                await OnRunAsync();
            }

            return wrapper;
        }

        public async Task RaiseAsync(CancellationToken token = default)
        {
            await RaiseAsync(new object(), token);
        }
    }

    /// <summary>
    /// Collects messages and hands them to onRunAsync in batches, with at most one scheduled run at
    /// a time and runs spaced by throttlerate.
    /// </summary>
    public class ThrottleV2<T> : IThrottleV2<T>, IDisposable
        where T : class
    {
        private readonly TimeSpan throttlerate;
        private readonly Func<T[], Task> onRunAsync;

        /// <summary>
        /// Back-pressure limit: a raise waits while more than this many runs are still outstanding.
        /// </summary>
        public int QueueSize { get; set; } = 100000;

        /// <summary>
        /// The outer task is the scheduled continuation, and its result is the onRunAsync task. It
        /// starts completed so the first raise can schedule a run.
        /// </summary>
        private Task<Task> pending = Task.FromResult(Task.CompletedTask);
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1);
        readonly bool runonfirstmessage = true;
        /// <summary>
        /// MinValue makes the first raise see a huge gap, so it runs at once.
        /// </summary>
        DateTime lasttime = DateTime.MinValue;
        readonly List<Task<Task>> pendingTasksList = new List<Task<Task>>();
        readonly ConcurrentQueue<T> messages = new ConcurrentQueue<T>();

        public ThrottleV2(TimeSpan throttlerate, Func<T[], Task> OnRunAsync, bool FireOnFirst = true)
        {
            this.throttlerate = throttlerate;
            this.runonfirstmessage = FireOnFirst;

            this.onRunAsync = OnRunAsync ?? throw new ArgumentNullException(nameof(OnRunAsync));
        }

        /// <summary>
        /// Drains the queue at call time, so later messages wait for the next run. The run is
        /// returned unawaited, so the continuation completes as soon as onRunAsync hands back its
        /// task.
        /// </summary>
        Task ProcessMessagesAsync()
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(0, Semaphore.CurrentCount); //This method should only be called while holding the semaphore

            var pendingMessages = GetPendingMessages();
            if (!pendingMessages.Any())
            {
                return Task.CompletedTask;
            }
            
            return onRunAsync(pendingMessages); // Notice that we are no longer synchronously waiting this call!
        }

        /// <summary>
        /// Tracks the new run. While more than QueueSize are outstanding it waits for one to
        /// finish, still holding the semaphore, so other RaiseAsync callers block meanwhile.
        /// </summary>
        async Task PushPendingTaskList(Task<Task> task)
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(0, Semaphore.CurrentCount); //This method should only be called while holding the semaphore

            pendingTasksList.Add(task);
            await PrunePendingTaskList();
            while (pendingTasksList.Count > QueueSize)
            {
                Console.WriteLine($"Busy: {this.GetType().FullName} Task:{pendingTasksList.Count} Threshold: {QueueSize}");
                await Task.WhenAny(pendingTasksList.Where(x => x.IsCompleted).Select(x => x.Result).ToList());
                await PrunePendingTaskList();
            }
        }

        Task PrunePendingTaskList()
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(0, Semaphore.CurrentCount); //This method should only be called while holding the semaphore

            // An entry is kept until both the continuation and the run it returned are complete.
            pendingTasksList.RemoveAll(x => x.IsCompleted && x.Result.IsCompleted);
            pendingTasksList.RemoveAll(x => x.IsCanceled && x.Result.IsCompleted);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first wait must come before Result is read: only finished continuations expose their
        /// run task, which the second wait then covers.
        /// </summary>
        async Task WhenAllPendingTasksAndInnerTasks()
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(0, Semaphore.CurrentCount); //This method should only be called while holding the semaphore

            await Task.WhenAll(pendingTasksList.ToArray());
            //Now that we have a list of completed/running tasks we can read out the underlying result and wait for it as well in order to make sure we have finished waiting for all tasks and inner tasks

            await Task.WhenAll(pendingTasksList.Select(x => x.Result).ToArray());

            //Remove all entries
            pendingTasksList.Clear();
        }

        /// <summary>
        /// Duplicates are found with T's Equals by a scan of the whole queue. Example with
        /// throttlerate 1 s: raises at 0, 0.3 and 0.5 s give a run at 0 s and one at 1.3 s carrying
        /// both later messages; the 0.5 s raise finds that run pending and only queues.
        /// </summary>
        public async Task RaiseAsync(T message, CancellationToken token = default)
        {
            // get the semaphore to avoid properties being changed by other threads
            await Semaphore.WaitAsync(token);
            try
            {
                //But first lets see if the message is duplicate (which will be a very common occurance)
                if (!messages.Contains(message)) 
                {
                    //Its not a duplicate. Add it buddy
                    messages.Enqueue(message);
                }

                //If my task has run, we can trigger immidiately
                if (pending.IsCompleted)
                {
                    // lasttime marks when the last run started, so the gap is measured from that
                    // start, not from the last raise.
                    TimeSpan timesincelasttry = DateTime.UtcNow - lasttime;

                    _ = throttlerate;

                    if (runonfirstmessage && timesincelasttry > throttlerate)
                    {
                        lasttime = DateTime.UtcNow;

                        pending = Task.Delay(0).ContinueWith(Task =>
                        {
                            //dont wait here as we want it to be "new"..
                            lasttime = DateTime.UtcNow;
                            return ProcessMessagesAsync();
                        });
                        await PushPendingTaskList(pending);
                        return;
                    }

                    cancellationTokenSource.Cancel();
                    // A cancelled source stays cancelled, so each delay gets a new one.
                    cancellationTokenSource = new CancellationTokenSource();
                    // A cancelled delay does not skip the run: ContinueWith without options still
                    // fires, so cancelling just runs the batch early. FlushAsync relies on this.
                    pending = Task.Delay(throttlerate, cancellationTokenSource.Token).ContinueWith(Task =>
                        {
                            lasttime = DateTime.UtcNow;
                            return ProcessMessagesAsync(); //dont wait here
                        });
                    await PushPendingTaskList(pending);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Ensure to release semaphore when done
                Semaphore.Release();
            }
        }
        
        /// <summary>
        /// Returns an empty array when nothing is queued; otherwise messages come in arrival order.
        /// </summary>
        T[] GetPendingMessages()
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(0, Semaphore.CurrentCount); //This method should only be called while holding the semaphore

            var results = new List<T>();
            while (messages.TryDequeue(out var message))
            {
                results.Add(message);
            }
            return results.ToArray();
        }


        /// <summary>
        /// Cancels all pending messages, waits for all tasks to complete and then processes remaining messages immidiately.
        /// </summary>
        /// <param name="cancellationToken"></param>
        public async Task FlushAsync(CancellationToken cancellationToken)
        {
            await Semaphore.WaitAsync(cancellationToken);

            try
            {
                // Cancel remaining timer
                cancellationTokenSource.Cancel();

                // Wait for all existing tasks to have completed and any side-effects to happen
                await WhenAllPendingTasksAndInnerTasks();

                // Lastly Process any remaining messages
                if (messages.Any())
                {
                    // Awaited directly and not tracked, so FlushAsync returns only after this
                    // run's task completes.
                    await ProcessMessagesAsync();
                }
            }
            finally
            {
                Semaphore.Release();
            }
        }

        #region IDisposable Support

        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// async void: Dispose() returns at the first await, so the pending run may still be going
        /// when Dispose returns.
        /// </summary>
        protected virtual async void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // lets just add a cancellationtokensource to the delay, and wait for our task that will die from this

                    cancellationTokenSource.Cancel();//from within we will stop the task that we are waiting for
                    if (null != pending)
                    {
                        try
                        {
                            // Waits for the continuation only, not for the onRunAsync task it
                            // returned.
                            await pending;
                        }
                        catch (TaskCanceledException)
                        {

                        }
                        pending.Dispose();
                    }
                    cancellationTokenSource.Dispose();

                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task FlushAsync() => FlushAsync(CancellationToken.None);
        #endregion
    }
}
