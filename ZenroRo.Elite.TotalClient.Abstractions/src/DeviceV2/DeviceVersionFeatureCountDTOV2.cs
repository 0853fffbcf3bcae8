/*
 * Pairs two device counts: unsupported versions and available updates.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;

public record DeviceVersionFeatureCountDTOV2(int UnsupportedVersionCount, int UpdateAvailableCount)
{
}
