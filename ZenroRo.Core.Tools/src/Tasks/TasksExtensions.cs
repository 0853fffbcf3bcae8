/*
 * Wraps Task.ContinueWith so that a faulted antecedent faults the continuation instead of reaching
 * the callback. The callback runs only when the antecedent finished without a fault, including
 * when it was canceled. Every public overload funnels into one of the two private helpers,
 * supplying TaskContinuationOptions.None and TaskScheduler.Current when those are omitted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Core.Tools.Tasks
{
    public static class TasksExtensions
    {
        static Task<TResult> _InternalContinueWithButThrowFaults<T, TResult>(this Task<T> parenttask, Func<Task<T>, TResult> continuationFunction, TaskContinuationOptions continuationOptions, TaskScheduler scheduler, CancellationToken cancellationToken)
        {
            // The token only stops the continuation from starting; it does not cancel the
            // antecedent.
            return parenttask.ContinueWith<TResult>(t =>
            {
                if (t.IsFaulted)
                {
                    var ae = t.Exception;
                    // A single inner exception is rethrown unwrapped, so awaiting the returned
                    // task throws it directly, for example the IOException itself. With several,
                    // as from a Task.WhenAll with two faults, the whole AggregateException is
                    // rethrown and await surfaces that.
                    if (ae != null && ae.InnerExceptions.Count == 1)
                        throw ae.InnerExceptions[0];
                    throw t.Exception;
                }
                // The callback receives the antecedent itself, so for a canceled antecedent
                // reading Result throws.
                return continuationFunction(parenttask);
            }
            , cancellationToken
            , continuationOptions
            , scheduler);
        }
        /// <summary>
        /// Same logic as the generic helper, for a non-generic antecedent.
        /// </summary>
        static Task<TResult> _InternalContinueWithButThrowFaults2<TResult>(Task parenttask, Func<Task, TResult> continuationFunction, TaskContinuationOptions continuationOptions, TaskScheduler scheduler, CancellationToken cancellationToken)
        {
            return parenttask.ContinueWith<TResult>(t =>
            {
                if (t.IsFaulted)
                {
                    var ae = t.Exception;
                    if (ae != null && ae.InnerExceptions.Count == 1)
                        throw ae.InnerExceptions[0];
                    throw t.Exception;
                }
                return continuationFunction(parenttask);
            }
            , cancellationToken
            , continuationOptions
            , scheduler);
        }
        public static Task<TResult> ContinueWithButThrowFaults<T, TResult>(this Task<T> parenttask, Func<Task<T>, TResult> continuationFunction, TaskContinuationOptions continuationOptions, TaskScheduler scheduler, CancellationToken cancellationToken)
        {
            return _InternalContinueWithButThrowFaults(parenttask, continuationFunction, continuationOptions, scheduler, cancellationToken);
        }
        public static Task<TResult> ContinueWithButThrowFaults<T, TResult>(this Task<T> parenttask, Func<Task<T>, TResult> continuationFunction, CancellationToken cancellationToken = default)
        {
            // TaskScheduler.Current is the scheduler of the task making this call. Called from a
            // CustomTaskScheduler task, the continuation is queued there too; outside any task it
            // is the default scheduler.
            return _InternalContinueWithButThrowFaults(parenttask, continuationFunction, default, TaskScheduler.Current, cancellationToken);
        }
        public static Task<TResult> ContinueWithButThrowFaults<TResult>(this Task parenttask, Func<Task, TResult> continuationFunction, TaskContinuationOptions continuationOptions, TaskScheduler scheduler, CancellationToken cancellationToken)
        {
            return _InternalContinueWithButThrowFaults2(parenttask, continuationFunction, continuationOptions, scheduler, cancellationToken);
        }
        public static Task<TResult> ContinueWithButThrowFaults<TResult>(this Task parenttask, Func<Task, TResult> continuationFunction, CancellationToken cancellationToken = default)
        {
            return _InternalContinueWithButThrowFaults2(parenttask, continuationFunction, default, TaskScheduler.Current, cancellationToken);
        }
        public static Task ContinueWithButThrowFaults(this Task parenttask, Action<Task> continuationAction, TaskContinuationOptions continuationOptions, TaskScheduler scheduler, CancellationToken cancellationToken)
        {
            // The action is wrapped as a function that returns the delegate itself, so the
            // Task<TResult> helper can be reused; callers see a plain Task.
            return _InternalContinueWithButThrowFaults2(parenttask, x => { continuationAction?.Invoke(x); return continuationAction; }, continuationOptions, scheduler, cancellationToken);
        }
        /// <summary>
        /// Unlike the other overloads, this one gives the token no default, so it must be passed.
        /// </summary>
        public static Task ContinueWithButThrowFaults(this Task parenttask, Action<Task> continuationAction, CancellationToken cancellationToken)
        {
            return _InternalContinueWithButThrowFaults2(parenttask, x => { continuationAction?.Invoke(x); return continuationAction; }, default, TaskScheduler.Current, cancellationToken);
        }

    }
}
