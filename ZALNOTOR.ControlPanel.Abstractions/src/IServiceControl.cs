/*
 * Declares cancellable asynchronous start, stop and status queries for a service, plus the enums
 * for reported features and service states.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.ControlPanel.Abstractions {

  public interface IServiceControl {
    Task StopServiceAsync(CancellationToken cancellationToken);
    Task StartServiceAsync(CancellationToken cancellationToken);

    Task<ServiceStatus> GetStatusAsync(CancellationToken cancellationToken);

    Task<ServiceFeature> GetFeaturesAsync(CancellationToken cancellationToken);
  }

  /// <summary>
  /// Members are bit values, so a combined result such as Start | Stop equals 3.
  /// </summary>
  [Flags]
  public enum ServiceFeature {
    Start = 1,
    Stop = 2,
  }

  public enum ServiceStatus {
    Stopped = 0,
    StartPending = 1,
    StopPending = 2,
    Running = 3,
    ContinuePending = 4,
    PausePending = 5,
    Paused = 6,
    Unknown = 7,
  }
}
