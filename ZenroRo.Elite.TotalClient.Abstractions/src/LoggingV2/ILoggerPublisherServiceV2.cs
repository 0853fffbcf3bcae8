/*
 * Accepts one log entry for publishing, awaitable and cancellable.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;

public interface ILoggerPublisherServiceV2
{
    Task PushLog(LogEntryDTOV2 log, CancellationToken cancellationToken = default);
}
