using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging.Abstractions;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Throttling;

namespace Program.Core.Tests;

/// <summary>
/// The rules the list screens and background work rest on: value-equal lists, throttled
/// refreshes and per-key locks.
/// </summary>
public class CoreToolsTests
{
    private record Row(string Name, ValueList<string> Tags);

    [Fact]
    public void Value_lists_compare_and_hash_by_their_items_in_order()
    {
        ValueList<string> fromArray = new[] { "a", "b" };
        ValueList<string> fromList = new List<string> { "a", "b" };
        ValueList<string> fromReadOnly = new ReadOnlyCollection<string>(["a", "b"]);

        Assert.Equal(fromArray, fromList);
        Assert.Equal(fromArray, fromReadOnly);
        Assert.Equal(fromArray.GetHashCode(), fromList.GetHashCode());
        Assert.NotEqual(fromArray, (ValueList<string>)["b", "a"]);

        // Records holding a list keep value equality, as the data fetchers compare snapshots.
        Assert.Equal(new Row("x", ["a"]), new Row("x", ["a"]));
        Assert.NotEqual(new Row("x", ["a"]), new Row("x", ["a", "b"]));

        fromList[1] = "c";
        Assert.Equal(["a", "c"], fromList);
        Assert.Equal(fromList, new[] { "a", "c" }.ToValueList());
    }

    [Fact]
    public async Task Throttle_delivers_each_queued_message_once_in_order()
    {
        var batches = new List<string[]>();
        using var throttle = new ThrottleV2<string>(TimeSpan.FromMilliseconds(200), items =>
        {
            lock (batches) batches.Add(items);
            return Task.CompletedTask;
        });

        await throttle.RaiseAsync("first");
        await throttle.RaiseAsync("second");
        await throttle.RaiseAsync("second");
        await throttle.RaiseAsync("third");
        await throttle.FlushAsync();

        lock (batches)
        {
            // Raises inside the window are batched, and a message already waiting is not queued twice.
            Assert.InRange(batches.Count, 1, 2);
            Assert.Equal(["first", "second", "third"], batches.SelectMany(x => x));
        }
    }

    [Fact]
    public async Task Keyed_semaphore_serialises_one_key_and_times_out()
    {
        using var semaphore = new KeyedSemaphore(NullLogger<KeyedSemaphore>.Instance);

        using (semaphore.Lock("device-1", TimeSpan.FromSeconds(1)))
        {
            // Another key is free while the first is held.
            using (semaphore.Lock("device-2", TimeSpan.FromSeconds(1))) { }

            var second = Task.Run(() => semaphore.Lock("device-1", TimeSpan.FromMilliseconds(100)));
            await Assert.ThrowsAsync<TimeoutException>(() => second);
        }

        // Released on dispose, so the key can be taken again.
        using (semaphore.Lock("device-1", TimeSpan.FromMilliseconds(100))) { }
    }
}
