/*
 * Supplies base, staging and database paths and creates the directories. It makes file names
 * usable by replacing characters with a given char, and reports a media upload maximum as an int.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;

public interface IPersistenceService
{
    string GetBasePath();
    string GetCollectionStagingPath();
    string GetTranscodedItemsStagingPath();
    string GetScreenShotStagingPath();
    string GetDeviceModelDBPath();

    string GetSecurityDBPath();
    string GetSafeFileName(string name, char replace = '_');

    void InitializeDirectories();

    int GetMediaUploadMax();
}
