/*
 * Implements an ILogger that turns each log call into one or more LogEntryDTOV2 records and hands
 * them to an ILoggerPublisherServiceV2 taken from the service provider. Log formats the message
 * and splits exceptions into separate records. PushException builds each record and waits for the
 * publisher to finish before returning. The publisher is resolved on first use and then kept in a
 * field that later calls share. Any failure while logging is written to the console instead of
 * reaching the caller.
 */
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.Services;

public class ECMLogger : ILogger
{
    #region Fields

    private readonly string _categoryName;
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Stays null until Log finds a registered publisher; once set it is reused and not looked up
    /// again.
    /// </summary>
    private ILoggerPublisherServiceV2 loggingPublisher =  null;

    #endregion Fields

    #region Constructors

    public ECMLogger(string categoryName, IServiceProvider serviceProvider)
    {
        if (string.IsNullOrEmpty(categoryName))
        {
            throw new ArgumentException($"'{nameof(categoryName)}' cannot be null or empty.", nameof(categoryName));
        }

        _categoryName = categoryName;
        this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Scopes are not tracked: every call gets the same shared no-op scope, so scope state does not
    /// reach the published entries.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        return NullScope.Instance;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        return !(logLevel == LogLevel.None);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        try
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // If no publisher is registered, GetService yields null and the message is dropped;
            // the lookup is tried again on the next call.
            this.loggingPublisher ??= serviceProvider.GetService<ILoggerPublisherServiceV2>();
            if (this.loggingPublisher != null)
            {
                var idmessage = formatter(state, exception);

                Exception[] enumerableExceptions = [];
                if (exception != null)
                {
                    // An AggregateException is flattened so each inner exception becomes its own
                    // entry carrying the same formatted message; an aggregate with no inner
                    // exceptions therefore publishes nothing.
                    enumerableExceptions = (exception is AggregateException func) ? func!.Flatten().InnerExceptions.ToArray<Exception>()
                    : [exception];


                    foreach (var item in enumerableExceptions)
                    {

                        PushException(logLevel, state, item, idmessage, this._categoryName);


                    }
                }
                else
                {
                    PushException(logLevel, state, null, idmessage, this._categoryName);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error in logging: " + ex.Message);

        }


    }

    private void PushException<TState>(LogLevel logLevel, TState state, Exception? exception, string logmessage, string category)
    {
        // Messages and type names are both read from the exception and then down its
        // InnerException chain, outermost first. Only the outer exception's stack trace is kept,
        // or an empty string when there is no exception.
        var messages = GetAllExceptionMessages(exception);
        var typenames = GetAllExceptionNames(exception);

        ArgumentNullException.ThrowIfNull(this.loggingPublisher);

        var task = this.loggingPublisher.PushLog(
                    new LogEntryDTOV2(Guid.NewGuid().ToString(), DateTime.UtcNow, logLevel, typenames,
                    $"{logmessage}", messages, exception?.StackTrace ?? string.Empty, category),
                    CancellationToken.None);
        // Blocks on the publisher's task, so Log is synchronous and a publisher failure is caught
        // by Log's catch block.
        task.GetAwaiter().GetResult();
    }




    /// <summary>
    /// Example: an InvalidOperationException wrapping an IOException yields
    /// "System.InvalidOperationException" then "System.IO.IOException"; a type whose FullName is
    /// null ends the walk at that level.
    /// </summary>
    private static string[] GetAllExceptionNames(Exception? exception)
    {
        if (exception == null)
            return new string[0];

        List<string> allMessages = new List<string>();
        string? namevalue = exception.GetType().FullName;

        if (exception != null && namevalue != null)
        {
            allMessages.Add(namevalue);

            if (exception.InnerException != null)
            {
                allMessages.AddRange(GetAllExceptionNames(exception.InnerException));
            }
        }

        return allMessages.ToArray();
    }

    private static string[] GetAllExceptionMessages(Exception? exception)
    {
        if (exception == null)
            return new string[0];

        List<string> allMessages = new List<string>();

        if (exception != null)
        {
            allMessages.Add(exception.Message);

            if (exception.InnerException != null)
            {
                allMessages.AddRange(GetAllExceptionMessages(exception.InnerException));
            }
        }

        return allMessages.ToArray();
    }

    #endregion Methods
}
