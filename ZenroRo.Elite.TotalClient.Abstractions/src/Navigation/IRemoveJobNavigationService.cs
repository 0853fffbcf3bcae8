/*
 * Builds address strings for remote device jobs. Each method takes a design collection identifier
 * and an array of device identifiers, so one link can target several devices. Only rotation and
 * time zone take one extra string argument, so the caller must format the rotation value and time
 * zone id as text.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

public interface IRemoveJobNavigationService
{
    string GetDeviceHardwareRestart(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceSoftwareRestart(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceChangeRotation(string designCollectionUUID, string[] deviceUUIDs, string RotationFutureEnum);
    string GetDeviceSendSubscriptionData(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceSyncTime(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceChangeTimeZone(string designCollectionUUID, string[] deviceUUIDs, string TimeZoneId);
    string GetDeviceRefreshDetails(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceUpdateSoftwareToLatest(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceUpdateWithEEP(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceCheckOnline(string designCollectionUUID, string[] deviceUUIDs);
    string GetDeviceImportDesignsIfNeeded(string designCollectionUUID, string[] deviceUUIDs);
}
