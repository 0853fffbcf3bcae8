/*
 * Settings for PersistenceService: BasePath defaults to ".", which the service resolves to the
 * working directory, and MaxMediaUpdateSize becomes the value GetMediaUploadMax returns.
 */
namespace ZenroRo.Elite.Concrete.PersistenceServicesV2;


public sealed class PersistenceServiceOptions
{
    public string BasePath { get; set; } = ".";
    public int ScreenShotsToKeep { get; set; } = 1;
    public int TranscodedItemsToKeep { get; set; } = 100;
    public int DeviceLogsToKeep { get; set; } = 1;
    public int SystemLogsToKeep { get; set; } = 1;
    public int DeviceUptimeLogsToKeep { get; set; } = 1;
    public int MaxMediaUpdateSize { get; set; } = 250_000_000;
}
