/*
 * Feeds user-id arrays from OnUsersChanged into a throttled async event created with a one-second
 * interval, which hands them on to UsersChanged subscribers. Each such delivery is also relayed as
 * a parameterless SomethingChanged signal.
 */
using ZenroRo.Core.Tools;
using AsyncEvent = ZenroRo.Core.Tools.AsyncEvent;
using AsyncEventWithThrottle = ZenroRo.Core.Tools.AsyncEventWithThrottle;

using ZenroRo.Elite.TotalClient.Abstractions.Identity;

using System.Collections.Concurrent;
using System.Web;

namespace ZALNOTOR.UI.Host.Data;

internal class IdentityEventsService : IIdentityEventsService, ISimpleRefreshEvent, IDisposable
{
    internal void OnUsersChanged(string[] obj) { asyncEventHandlerUsersChanged.Raise(obj); }

    private bool disposedValue;

    private readonly AsyncEventWithThrottle.AsyncEventHandlerWithThrottle<string[], string[]> asyncEventHandlerUsersChanged;

    // Define the event
    public event AsyncEvent.AsyncEventHandler<string[]> UsersChanged
    {
        add
        {
            asyncEventHandlerUsersChanged.Event += value;
        }

        remove
        {
            asyncEventHandlerUsersChanged.Event -= value;
        }
    }

    public event AsyncEvent.AsyncEventHandler? SomethingChanged;

    public IdentityEventsService()
    {
        // The combining function concatenates the pending arrays in order, so raises of ["a"] and
        // ["b","c"] yield ["a","b","c"]; duplicates are kept.
        asyncEventHandlerUsersChanged = new(x => x.SelectMany(y => y.Select(x => x)).ToArray(), TimeSpan.FromSeconds(1));

        // This internal subscription drops the user ids and passes only the sender with empty args
        // to SomethingChanged listeners.
        UsersChanged += (sender, _) => AsyncEvent.Extensions.InvokeAsync(SomethingChanged, sender, EventArgs.Empty);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The disposedValue guard makes repeated Dispose calls dispose the throttled handler only
        // once.
        if (!disposedValue)
        {
            if (disposing)
            {
                asyncEventHandlerUsersChanged.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);

        GC.SuppressFinalize(this);
    }
}
