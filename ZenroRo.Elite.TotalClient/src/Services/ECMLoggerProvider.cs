/*
 * Creates the ECMLogger instances for the logging system and keeps one per category name in a
 * thread-safe cache; all of them share the same service provider, and Dispose empties the cache.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace ZenroRo.Elite.TotalClient.Services;

public class ECMLoggerProvider : ILoggerProvider
{
    #region Fields

    private readonly IServiceProvider serviceProvider;
    private readonly ConcurrentDictionary<string, ECMLogger> _loggers = new ConcurrentDictionary<string, ECMLogger>();

    #endregion Fields

    #region Constructors

    public ECMLoggerProvider(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    #endregion Constructors

    #region Methods

    public ILogger CreateLogger(string categoryName)
    {
        // GetOrAdd returns the logger already stored for a name, so repeated requests for one
        // category get the same instance.
        return _loggers.GetOrAdd(categoryName, new ECMLogger(categoryName, this.serviceProvider));
    }
    public void Dispose() => _loggers.Clear();

    #endregion Methods
}
