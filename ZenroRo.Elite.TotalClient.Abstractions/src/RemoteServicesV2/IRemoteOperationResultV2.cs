/*
 * Result of a remote call: success flag, elapsed time and error details.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

public interface IRemoteOperationResultV2
{
        bool Success { get; }
    TimeSpan Duration { get; }

    ErrorDTO Exception { get; }

}
