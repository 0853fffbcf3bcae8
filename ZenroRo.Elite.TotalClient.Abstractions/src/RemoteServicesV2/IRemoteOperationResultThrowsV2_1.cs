namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

/// <summary>
/// Remote operation returns if successful.
/// Will throw a typed exception if fails
/// </summary>
public interface IRemoteOperationResultThrowsV2_1
{

    /// <summary>
    /// Unlike IRemoteOperationResultV2 there is no Success flag, because a failure surfaces as an
    /// exception.
    /// </summary>
    TimeSpan Duration { get; }
}
