using System;

namespace ZenroRo.Elite.Jobs.Abstractions;

/// <summary>
/// Defines the contract for background job monitoring services responsible for starting and stopping job monitoring.
/// </summary>
public interface IBackgroundJobMonitoringService : IDisposable
{
    /// <summary>
    /// Starts monitoring background jobs.
    /// </summary>
    void StartMonitoring();

    /// <summary>
    /// Stops monitoring background jobs.
    /// </summary>
    void StopMonitoring();
}
