/*
 * Backs up, restores and resets the data behind the persistence service and the identity
 * information service, stopping the host through IServiceControl around every operation that
 * rewrites data. A backup copies the two databases into a temp folder and zips them together with
 * the collection and screenshot staging folders. It returns a stream that deletes the zip and its
 * folder when the stream is disposed. A restore unpacks an uploaded zip into a temp folder,
 * rejects entries that escape that folder, copies the files over the base path and deletes the
 * databases' -wal and -shm side files. The restart after a stop happens only if the backend
 * reports the Start feature.
 */
using ZALNOTOR.ControlPanel.Abstractions;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using Microsoft.Extensions.Logging;
using System.IO.Compression;
using ZALNOTOR.ControlPanel.Concrete.Tools;

namespace ZALNOTOR.ControlPanel.Concrete
{
    public class IdentityControl : IIdentityControl
    {
        private readonly IIdentityInformationControlPanelServiceV2 _identityInformationControlPanelServiceV2;
        private readonly IPersistenceService _persistenceService;
        private readonly ILogger<IdentityControl> _logger;
        /// <summary>
        /// This is the platform singleton registered by AddControlPanelServices; the feature set it
        /// reports decides whether StartServiceAsync restarts anything.
        /// </summary>
        private readonly IServiceControl _serviceControl;
        private const string ECMHOSTPROCESS = "ZALNOTOR.UI.Host";

        public IdentityControl(
            IIdentityInformationControlPanelServiceV2 identityInformationControlPanelServiceV2,
            IPersistenceService persistenceService,
            ILogger<IdentityControl> logger,
            IServiceControl serviceControl)
        {
            _identityInformationControlPanelServiceV2 = identityInformationControlPanelServiceV2;
            _persistenceService = persistenceService;
            _logger = logger;
            _serviceControl = serviceControl;
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it. Disposing it deletes backup.zip
        /// and then its enclosing temp folder.
        /// </summary>
        public async Task<Stream> BackupSystemAsync(CancellationToken cancellationToken)
        {
            // These two staging folders are added to the archive after the database copies; a
            // folder that does not exist is logged and skipped rather than failing the backup.
            IEnumerable<string> directoryPaths = new List<string>
            {
                _persistenceService.GetCollectionStagingPath(),
                _persistenceService.GetScreenShotStagingPath()
            };

            // A GUID-named folder keeps concurrent backups apart. It holds only the two database
            // copies, so everything in it ends up at the archive root.
            var tempDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            string securityBackupPath = Path.Combine(tempDirectory.FullName, "Security.db");
            string deviceModelBackupPath = Path.Combine(tempDirectory.FullName, "DeviceModel.db");

            await _identityInformationControlPanelServiceV2.BackupSecurityDBAsync(securityBackupPath);
            await _identityInformationControlPanelServiceV2.BackupDeviceModelDBAsync(deviceModelBackupPath);

            // Success of the backup calls is judged only by whether both files now exist; if
            // either is missing, InvalidOperationException is thrown before any zip is created.
            if (!File.Exists(securityBackupPath) || !File.Exists(deviceModelBackupPath))
            {
                _logger.LogWarning("One or more database backups failed.");
                throw new InvalidOperationException("Database backup failed.");
            }

            _logger.LogInformation("Database backup completed successfully.");

            // The zip goes into a second folder, apart from tempDirectory, so that deleting the
            // database copies later does not remove the archive.
            var destinationDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            string zipPath = Path.Combine(destinationDirectory.FullName, "backup.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // Entries are named by file name alone, so the archive root holds "Security.db"
                // and "DeviceModel.db".
                foreach (var file in Directory.GetFiles(tempDirectory.FullName, "*", SearchOption.TopDirectoryOnly))
                {
                    string relativePath = Path.GetRelativePath(tempDirectory.FullName, file);
                    archive.CreateEntryFromFile(file, relativePath, CompressionLevel.Optimal);
                }

                foreach (var dirPath in directoryPaths)
                {
                    if (Directory.Exists(dirPath))
                    {
                        // The parent folder is the base, so entry names keep the staging folder's
                        // own name. For example, /data/CollectionStaging/a.jpg with base /data
                        // becomes the entry "CollectionStaging/a.jpg".
                        AddDirectoryToZip(archive, dirPath, Path.GetDirectoryName(dirPath) ?? string.Empty);
                    }
                    else
                    {
                        _logger.LogWarning($"Directory not found: {dirPath}");
                    }
                }
            }

            // This runs after the using block has disposed the archive, so the zip is complete and
            // no longer needs the database copies.
            Directory.Delete(tempDirectory.FullName, true);

            // The stream opens with DeleteOnClose, which removes the zip file itself; this
            // callback then removes the folder. A failure is logged and rethrown, and the stream
            // class catches it and prints only the message.
            return new FileStreamDeleteAndEventOnClose(zipPath, () =>
            {
                try
                {
                    if (Directory.Exists(destinationDirectory.FullName))
                    {
                        Directory.Delete(destinationDirectory.FullName, true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to delete the temporary directory containing the backup zip.");
                    throw;
                }
            });
        }

        /// <summary>
        /// Adds every file under sourceDirectory, at any depth, with its path relative to
        /// baseDirectory. Empty subfolders produce no entries.
        /// </summary>
        private void AddDirectoryToZip(ZipArchive archive, string sourceDirectory, string baseDirectory)
        {
            foreach (var file in Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories))
            {
                var relativePath = Path.GetRelativePath(baseDirectory, file);
                archive.CreateEntryFromFile(file, relativePath, CompressionLevel.Optimal);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: check the stream, make sure the base path exists, stop
        /// the host, extract, copy, delete the side files, then restart. Any failure after the stop
        /// is wrapped in InvalidOperationException, and the restart is skipped.
        /// </summary>
        public async Task RestoreFromBackupAsync(Stream stream, CancellationToken cancellationToken)
        {
            // A null or unreadable stream is rejected before the host is stopped or any file is
            // touched.
            if (stream == null || !stream.CanRead)
                throw new ArgumentException("The provided stream is invalid.");

            var restoreDirectory = _persistenceService.GetBasePath();
            if (!Directory.Exists(restoreDirectory))
                Directory.CreateDirectory(restoreDirectory);

            await StopServiceAsync(cancellationToken);

            try
            {
                var tempExtractPath = Path.Combine(Path.GetTempPath(), "BackupExtract_" + Guid.NewGuid());
                Directory.CreateDirectory(tempExtractPath);
                // The root ends in exactly one separator, so the prefix check rejects a sibling
                // folder that shares the name, for example "BackupExtract_x" against
                // "BackupExtract_xEvil".
                var extractRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(tempExtractPath)) + Path.DirectorySeparatorChar;

                using (var memoryStream = new MemoryStream())
                {
                    // The whole upload is buffered in memory so that the archive reads from a
                    // seekable copy; memory use therefore grows with the size of the backup.
                    await stream.CopyToAsync(memoryStream, cancellationToken);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    using (var archive = new ZipArchive(memoryStream))
                    {
                        foreach (var entry in archive.Entries)
                        {
                            // GetFullPath resolves ".." segments, so an entry such as "../x"
                            // resolves outside extractRoot and throws InvalidDataException, which
                            // the outer catch wraps.
                            var destinationPath = Path.GetFullPath(Path.Combine(tempExtractPath, entry.FullName));
                            if (!destinationPath.StartsWith(extractRoot, StringComparison.Ordinal))
                                throw new InvalidDataException($"The backup entry '{entry.FullName}' points outside the extraction folder.");
                            var directoryPath = Path.GetDirectoryName(destinationPath);
                            if (!string.IsNullOrEmpty(directoryPath))
                                Directory.CreateDirectory(directoryPath);

                            // An entry with an empty Name is a folder entry, ending in a
                            // separator; only its folder is created.
                            if (!string.IsNullOrEmpty(entry.Name))
                            {
                                using var entryStream = entry.Open();
                                // FileMode.Create overwrites the file, so if two entries have the
                                // same name, the later one wins.
                                using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write);
                                await entryStream.CopyToAsync(fileStream, cancellationToken);
                            }
                        }
                    }
                }

                // Files are copied with overwrite and then deleted, keeping their relative layout
                // under the base path. Files already in the base path that are not in the backup
                // are left in place.
                foreach (var file in Directory.GetFiles(tempExtractPath, "*", SearchOption.AllDirectories))
                {
                    var relativePath = Path.GetRelativePath(tempExtractPath, file);
                    var destinationPath = Path.Combine(restoreDirectory, relativePath);

                    var directoryName = Path.GetDirectoryName(destinationPath);
                    if (!Directory.Exists(directoryName) && !string.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    try
                    {
                        File.Copy(file, destinationPath, true);
                        File.Delete(file);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _logger.LogError(ex, "Access denied while moving file: {FilePath}", file);
                        throw;
                    }

                }

                // The -wal and -shm files next to each database path are deleted after the copy.
                // File.Delete raises no error when such a file is absent.
                string securityDBFilePath = _persistenceService.GetSecurityDBPath();
                string deviceModelDBFilePath = _persistenceService.GetDeviceModelDBPath();

                File.Delete(securityDBFilePath + "-wal");
                File.Delete(deviceModelDBFilePath + "-wal");
                File.Delete(securityDBFilePath + "-shm");
                File.Delete(deviceModelDBFilePath + "-shm");
                Directory.Delete(tempExtractPath, true);
            }
            catch (Exception ex)
            {
                // Any failure, including a rejected zip entry or an access error, surfaces as this
                // one exception type, with the original error as its inner exception.
                throw new InvalidOperationException("Failed to restore the system from the backup.", ex);
            }

            await StartServiceAsync(cancellationToken);
        }

        /// <summary>
        /// The host is stopped and the identity service resets its database. Then the top-level
        /// files, but not subfolders, of three staging folders are deleted. The first file that
        /// cannot be deleted is logged with its path, logged again by the outer catch and rethrown,
        /// which ends the reset and skips the restart. A staging folder that does not exist is
        /// skipped.
        /// </summary>
        public async Task ResetContentManagerAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Stop the process using the paths before deleting/moving files
                await StopServiceAsync(cancellationToken);

                await _identityInformationControlPanelServiceV2.ResetECMDBAsync(cancellationToken);

                var collectionStagingPath = _persistenceService.GetCollectionStagingPath();
                var screenShotStagingPath = _persistenceService.GetScreenShotStagingPath();
                var transcodedItemsStagingPath = _persistenceService.GetTranscodedItemsStagingPath();

                if (Directory.Exists(collectionStagingPath))
                {
                    foreach (var file in Directory.EnumerateFiles(collectionStagingPath))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException ex)
                        {
                            _logger.LogError(ex, "Failed to delete file in CollectionStaging: {FilePath}", file);
                            throw;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            _logger.LogError(ex, "Access denied while deleting file in CollectionStaging: {FilePath}", file);
                            throw;
                        }
                        
                    }
                }

                if (Directory.Exists(screenShotStagingPath))
                {
                    foreach (var file in Directory.EnumerateFiles(screenShotStagingPath))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException ex)
                        {
                            _logger.LogError(ex, "Failed to delete file in ScreenShotStaging: {FilePath}", file);
                            throw;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            _logger.LogError(ex, "Access denied while deleting file in ScreenShotStaging: {FilePath}", file);
                            throw;
                        }

                    }
                }

                if (Directory.Exists(transcodedItemsStagingPath))
                {
                    foreach (var file in Directory.EnumerateFiles(transcodedItemsStagingPath))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (IOException ex)
                        {
                            _logger.LogError(ex, "Failed to delete file in TranscodedStaging: {FilePath}", file);
                            throw;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            _logger.LogError(ex, "Access denied while deleting file in TranscodedStaging: {FilePath}", file);
                            throw;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error resetting content database");
                throw;
            }

            await StartServiceAsync(cancellationToken);
        }

        /// <summary>
        /// This is passed straight to the identity service without stopping the host, and the token
        /// is not forwarded.
        /// </summary>
        public Task ResetCreateAdminAsync(CancellationToken cancellationToken)
        {
            var task =_identityInformationControlPanelServiceV2.ResetCreateAdminAsync();
            return task;
        }

        /// <summary>
        /// The host is stopped for the reset and started again afterwards; if the reset throws, the
        /// restart does not happen.
        /// </summary>
        public async Task ResetAndCreateSecurityDBAsync(CancellationToken cancellationToken)
        {
            await StopServiceAsync(cancellationToken);

            Task task = _identityInformationControlPanelServiceV2.ResetSecurityDBAsync(cancellationToken);
            await task;
            await StartServiceAsync(cancellationToken);
        }

        /// <summary>
        /// The identity service's admin tuple is returned unchanged; the user name and password may
        /// be null.
        /// </summary>
        public (string?, string?, string[] roles) GetAdminInformation()
        {
            var (Username, Password, AllRoles) = _identityInformationControlPanelServiceV2.GetAdminUser();
            return (Username, Password, AllRoles);
        }

        private async Task StopServiceAsync(CancellationToken cancellationToken)
        {
            await _serviceControl.StopServiceAsync(cancellationToken);
        }

        /// <summary>
        /// The start is called only when the backend reports the Start feature; with
        /// ServiceControlNull, which reports only Stop, the host stays stopped after any stop.
        /// </summary>
        private async Task StartServiceAsync(CancellationToken cancellationToken)
        {
            var features = await _serviceControl.GetFeaturesAsync(cancellationToken);
            if (features.HasFlag(ServiceFeature.Start))
            {
                await _serviceControl.StartServiceAsync(cancellationToken);
            }
        }
    }
}
