using System;

namespace ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

/// <param name="TimeDrift">ずれた時間</param>
public record RemoteOperationResultUpdateTimeIfNeededDTOV2(TimeSpan Duration,TimeSpan TimeDrift, bool NeededUpdate)
    : IRemoteOperationResultThrowsV2_1
{ }
