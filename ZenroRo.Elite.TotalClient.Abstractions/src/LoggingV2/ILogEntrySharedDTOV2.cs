/*
 * Describes one log entry as a set of init-only members, so values are fixed once the object is
 * constructed. It carries the UTC time, identifier, severity, category, message and stack trace,
 * and keeps exception messages and exception names as two string lists.
 */
using ZenroRo.Core.Tools.Collections;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;

namespace ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;

public interface ILogEntrySharedDTOV2
{
    public DateTime WhenUTC { get; init; }
    public string LogEntryUUID { get; init; }
    public LogLevel LogLevel { get; init; }
    public string Category { get; init; }
    public string LogMessage { get; init; }
    public ValueList<string> ExceptionMessages { get; init; }
    public ValueList<string> ExceptionNames { get; init; }
    public string StackTrace { get; init; }
}
