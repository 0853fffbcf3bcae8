/*
 * Returns a linked source that cancels when the parent does or after the timeout; the caller must
 * dispose it.
 */
using System;
using System.Threading;

namespace  ZenroRo.Core.Tools.Timeouts
{
    public static class CancellationTokenExtensions
    {
        public static CancellationTokenSource WithTimeout(this CancellationToken parent, TimeSpan timeout)
        {
            var cts = CancellationTokenSource.CreateLinkedTokenSource(parent);
            cts.CancelAfter(timeout);
            return cts;
        }
    }
}
