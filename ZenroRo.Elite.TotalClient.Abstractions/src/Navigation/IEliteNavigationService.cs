namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

/// <summary>
/// Every link the ECM builds to its own pages, media and endpoints.
/// </summary>
public interface IEliteNavigationService : IAreaNavigationService, IUserGuideNavigationService, IMediaNavigationService, IBackendNavigationService
{
    /// <summary>
    /// The page that imports the design on a display into a design library.
    /// </summary>
    string GetDeviceImportCollectionFiles(string deviceUUID, string designCollectionUUID);
}
