/*
 * Runs tasks on a fixed set of background threads started in the constructor. Each thread pulls
 * from one shared blocking queue and waits while it is empty. The queue is never completed, so the
 * threads live until the process exits.
 */
namespace ZenroRo.Core.Tools.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class CustomTaskScheduler : TaskScheduler
{
    private readonly BlockingCollection<Task> _tasks = new();
    private readonly List<Thread> _threads;

    public CustomTaskScheduler(int concurrencyLevel)
    {
        _threads = new List<Thread>(concurrencyLevel);
        // With a level of 0 no thread starts, so nothing drains the queue.
        for (var i = 0; i < concurrencyLevel; i++)
        {
            var thread = new Thread(ExecuteTasks) { IsBackground = true };
            _threads.Add(thread);
            thread.Start();
        }
    }

    protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

    protected override void QueueTask(Task task) => _tasks.Add(task);

    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);

    private void ExecuteTasks()
    {
        foreach (var task in _tasks.GetConsumingEnumerable())
        {
            TryExecuteTask(task);
        }
    }
}
