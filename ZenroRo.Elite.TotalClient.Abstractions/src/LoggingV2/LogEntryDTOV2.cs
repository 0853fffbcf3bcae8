using ZenroRo.Core.Tools.Collections;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;

/// <summary>
/// Represents an audit log entry.
/// </summary>
/// <param name="LogEntryUUID">The log entry UUID. This cannot change for the lifetime of the log entry.</param>
/// <param name="WhenUTC">When the log entry was created.</param>
/// <param name="LogLevel">The log entry log level.</param>
/// <param name="ExceptionNames">The exception name(s) of the log entry.</param>
/// <param name="LogMessage">The log message string. This is the message passed to the Category function if that was used.</param>
/// <param name="ExceptionMessages">Any exception messages.</param>
/// <param name="StackTrace">Any Stack Trace. May be null or empty."</param>
/// <param name="Category">The category of the log message. Equivalent to the provider name and event name on the CommunityToolkit.Maui.Logging.DatabaseLoggerProvider</param>
public record LogEntryDTOV2(
    string LogEntryUUID,
    DateTime WhenUTC,
    LogLevel LogLevel,
    ValueList<string> ExceptionNames,
    string LogMessage,
    ValueList<string> ExceptionMessages,
    string StackTrace,
    string Category) : ILogEntryChanged, ILogEntrySharedDTOV2 
{

};
