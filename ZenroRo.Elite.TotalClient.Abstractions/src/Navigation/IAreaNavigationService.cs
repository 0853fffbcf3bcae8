/*
 * Builds in-app address strings. URIAreas holds short area path segments. IAreaNavigationService
 * turns an area plus identifiers or filter values into a string for overview, list, details, edit
 * and history pages, and for named pages such as the Hangfire dashboard, manual scan, hardware
 * update, quick setup, help, design publishing and design-control message screens. Every method is
 * synchronous and returns a plain string, so building a link needs no awaiting or cancellation
 * token.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using static ZenroRo.Elite.TotalClient.Abstractions.Navigation.URIAreas;

namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

/// <summary>
/// These are const fields, so their values are copied into every assembly that reads them; a
/// changed value only takes effect in those assemblies after they are rebuilt.
/// </summary>
public static class URIAreas
{
    public const string Base = "ECM";
    public const string DisplayDevice = "Displays";
    public const string DeviceLogs = "DeviceLogs";
    public const string Groups = "Groups";
    public const string ENETDevices = "ENETs";
    public const string Networks = "Networks";
    public const string ScanReports = "ScanReports";
    public const string Discovery = "Discovery";
    public const string Logs = "Logs";
    public const string Notifications = "Notifications";
    public const string ElitePlusSubscriptions = "EPlusSubs";
    public const string Jobs = "Jobs";
    public const string DesignLibraries = "DesignLibraries";
    public const string Users = "Users";
    public const string Slides = "Slides";
    public const string FloorSlides = "FloorSlides";
    public const string Advanced = "Advanced";
    public const string Help = "Help";
    public const string QuickSetup = "QuickSetup";
}


public interface IAreaNavigationService
{
    string GetUriHome();
    string GetAreaOverview(string area);
    string GetAreaList(string area);
    string GetAreaDetails(string area, string uuid);
    string GetDeviceLogDetails(string deviceUUID, string logUUID);
    string GetAreaEdit(string area, string uuid);
    string GetHangfireDashboard(bool forreadonly);
    string GetHangfireDetails(bool forreadonly, JobStatuses? jobStat);
    string GetAreaHistoryList(string area);
    /// <summary>
    /// Both arguments default to null, so the scan page address can be built with no preset address
    /// or ports; ports is one string, so the caller formats any port list.
    /// </summary>
    string GetUriManualScan(string? ip = null, string? ports = null);
    /// <summary>
    /// Because of params, callers may pass zero, one or several statuses; passing none gives an
    /// empty array, not null.
    /// </summary>
    string GetDeviceList(params DeviceStatusV2[] deviceStatuses);
    /// <summary>
    /// Generic with params, so any number of filter values of a single type can be supplied for the
    /// one parameter named by paramName.
    /// </summary>
    string GetAreaListFilter<T>(string area, string paramName, params T[] filter);
    string GetQuickSetupWizard();
    string GetUpdateHardwarePage();
    string GetHelpDocument(string documentName);
    string GetUriUpdateHW();
    string GetControlFloorLandingMessageList(string designControlEncodedKey);
    string GetControlScheduleMessagesList(string designControlEncodedKey);
    string GetControlScheduleMessageDetail(string designControlMessageEncodedKey);
    string GetControlScheduleMessageEditCEPaint(string designControlMessageEncodedKey);
    string GetControlEditURL(string designControlEncodedKey);
    string GetControlFloorMessageEditCEPaint(string designControlMessageEncodedKey);
    string GetPublishedCollectionList(CollectionStatusV2 collectionStatus);
    string GetDesignPublishJobList(string designCollectionUUID, string[] deviceUUIDs);
    /// <summary>
    /// Here deviceUUIDs is optional and defaults to null, while GetDesignPublishJobList requires
    /// the array.
    /// </summary>
    string GetDesignPublish(string designCollectionUUID, string[]? deviceUUIDs = null);
    string GetDesignImportJobList(string[] deviceUUIDs);
    string GetUpdateHardwareJobPage(string[] deviceUUIDs);

}
