/*
 * Describes which log entry changed, when in UTC, and its severity.
 */
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;

public interface ILogEntryChanged
{
    string LogEntryUUID { get; }
    DateTime WhenUTC { get; }
    LogLevel LogLevel { get; }
}
