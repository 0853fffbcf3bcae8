using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2
{
    /// <summary>
    /// Represents a log entry for a device. 
    /// </summary>
    public record DeviceLogEntryDTOV2 : ILogEntryChanged, ILogEntrySharedDTOV2
    {
        /// <summary>
        /// Gets the unique identifier (UUID) associated with the log entry.
        /// </summary>
        public string LogEntryUUID { get; init; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets the timestamp of when the log entry was created.
        /// </summary>
        public DateTime WhenUTC { get; init; } = DateTime.UtcNow;

        /// <summary>
        /// Gets the log level of the log entry.
        /// </summary>
        public LogLevel LogLevel { get; init; } = LogLevel.None;

        /// <summary>
        /// Gets the list of exception names associated with the log entry.
        /// </summary>
        public ValueList<string> ExceptionNames { get; init; } = [];

        /// <summary>
        /// Gets the log message of the log entry.
        /// </summary>
        public string LogMessage { get; init; } = string.Empty;

        /// <summary>
        /// Gets the list of exception messages associated with the log entry.
        /// </summary>
        public ValueList<string> ExceptionMessages { get; init; } = [];

        /// <summary>
        /// Gets the stack trace of the log entry.
        /// </summary>
        public string StackTrace { get; init; } = string.Empty;

        /// <summary>
        /// Gets the category of the log entry.
        /// </summary>
        public string Category { get; init; } = string.Empty;

        /// <summary>
        /// Gets the notes of the log entry.
        /// </summary>
        public string Notes { get; init; } = string.Empty;

        /// <summary>
        /// Gets the device UUID associated with the log entry.
        /// </summary>
        public string DeviceUUID { get; init; } = string.Empty;

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceLogEntryDTOV2"/> class based on the provided exception and log message.
        /// </summary>
        /// <param name="exception">The exception associated with the log entry.</param>
        /// <param name="LogMessage">The log message associated with the log entry.</param>
        /// <param name="logLevel">The log level of the log entry.</param>
        /// <param name="DeviceUUID">The device UUID associated with the log entry.</param>
        /// <param name="notes">The notes associated with the log entry.</param>
        /// <returns>A new instance of the <see cref="DeviceLogEntryDTOV2"/> class.</returns>
        public static DeviceLogEntryDTOV2 CreateFrom(Exception exception, string LogMessage, LogLevel logLevel, string DeviceUUID, string notes)
        {
           

            // A fresh UUID and the current UTC time are always assigned here; none of the log
            // entry identity comes from the exception. Category is not set by this overload and
            // keeps its empty default.
            var item = new DeviceLogEntryDTOV2
            {
                LogEntryUUID = Guid.NewGuid().ToString(),
                WhenUTC = DateTime.UtcNow,
                LogLevel = logLevel,
                ExceptionNames = GetAllExceptionNames(exception),
                LogMessage = LogMessage,
                ExceptionMessages = GetAllExceptionMessages(exception),
                StackTrace = exception?.StackTrace ?? string.Empty,
                Notes = notes,
                DeviceUUID = DeviceUUID,
            }; 
            
            return item;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DeviceLogEntryDTOV2"/> class based on the provided <see cref="LogEntrySharedDTOV2"/> object.
        /// </summary>
        /// <param name="logEntrySharedDTOV2">The <see cref="LogEntrySharedDTOV2"/> object containing the log entry information.</param>
        /// <param name="DeviceUUID">The device UUID associated with the log entry.</param>
        /// <param name="notes">The notes associated with the log entry.</param>
        /// <returns>A new instance of the <see cref="DeviceLogEntryDTOV2"/> class.</returns>
        public static DeviceLogEntryDTOV2 CreateFrom(ILogEntrySharedDTOV2 logEntrySharedDTOV2, string DeviceUUID, string notes) // From LogEntrySharedDTOV2 to DeviceLogEntryDTOV2
        {
            // Identity, time and level are copied from the source, so converting the same shared
            // record twice yields entries with equal LogEntryUUID and WhenUTC. Only Notes and
            // DeviceUUID come from the caller.
            var item = new DeviceLogEntryDTOV2
            {
                LogEntryUUID = logEntrySharedDTOV2.LogEntryUUID,
                WhenUTC = logEntrySharedDTOV2.WhenUTC,
                LogLevel = logEntrySharedDTOV2.LogLevel,
                ExceptionNames = logEntrySharedDTOV2.ExceptionNames,
                LogMessage = logEntrySharedDTOV2.LogMessage,
                ExceptionMessages = logEntrySharedDTOV2.ExceptionMessages,
                StackTrace = logEntrySharedDTOV2.StackTrace,
                Notes = notes,
                DeviceUUID = DeviceUUID,
                Category = logEntrySharedDTOV2.Category
            };

            return item;
        }

        /// <summary>
        /// Gets all exception names associated with the specified exception and its inner exceptions.
        /// </summary>
        /// <param name="exception">The exception to retrieve the exception names from.</param>
        /// <returns>An array of exception names.</returns>
        private static string[] GetAllExceptionNames(Exception? exception)
        {
            // A null exception yields an empty array, which lets the exception-based CreateFrom
            // run with no exception at all.
            if (exception == null)
                return [];

            List<string> names = new();

            if (exception is not null)
            {
                // The outermost type is listed first, then each inner one by recursion. For an
                // InvalidOperationException wrapping an IOException the result is the two full
                // names in that order.
                names.Add(exception.GetType().FullName ?? string.Empty);

                // Only the InnerException chain is followed; the members of an AggregateException
                // beyond its first inner exception are not included.
                if (exception.InnerException is not null)
                    names.AddRange(GetAllExceptionNames(exception.InnerException));
            }

            // The array has one element per exception in the chain, in the same order as
            // GetAllExceptionMessages, so names and messages can be paired by index.
            return [.. names];
        }

        /// <summary>
        /// Gets all exception messages associated with the specified exception and its inner exceptions.
        /// </summary>
        /// <param name="exception">The exception to retrieve the exception messages from.</param>
        /// <returns>An array of exception messages.</returns>
        private static string[] GetAllExceptionMessages(Exception? exception)
        {
            if (exception == null)
                return [];

            List<string> messages = new();

            if (exception is not null)
            {
                // Message comes from the same exception whose name takes this index in
                // GetAllExceptionNames.
                messages.Add(exception.Message);

                if (exception.InnerException is not null)
                    messages.AddRange(GetAllExceptionMessages(exception.InnerException));
            }

            return [.. messages];
        }
    }
}
