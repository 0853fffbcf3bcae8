/*
 * Reads and trims the log store. It fetches one entry by identifier, pages entries newest-first
 * with skip and take, and clears entries before a given time. An async event reports changed
 * entries. The filter is a compiled delegate, not an expression tree, so it runs against DTO
 * instances.
 */
using ZenroRo.Core.Tools.AsyncEvent;

namespace ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;

public interface ILogViewerServiceV2 : ISimpleRefreshEvent
{
    event AsyncEventHandler<ILogEntryChanged[]> LogEntriesChanged;

    Task<LogEntryDTOV2> GetLogEntryAsync(string LogEntryUUID, CancellationToken cancellationToken = default);

    Task ClearBeforeAsync(DateTime when, CancellationToken cancellationToken = default);

    Task<List<LogEntryDTOV2>> GetLogsOrderedByWhenDescendingAsync(int skip, int take, Func<LogEntryDTOV2, bool> predicate, CancellationToken cancellationToken = default);
}
