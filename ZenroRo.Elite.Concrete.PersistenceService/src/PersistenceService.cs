/*
 * Resolves one base directory from options at construction and derives every storage location from
 * it: two database file paths and three staging directories, each a fixed name joined onto that
 * base. The path getters only build strings and create nothing. The staging directories therefore
 * exist only after InitializeDirectories has created them and checked that each is writable. The
 * database file paths are never created here. GetSafeFileName turns arbitrary text into a usable
 * file name, and GetMediaUploadMax passes the configured limit through unchanged.
 */
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ZenroRo.Elite.Concrete.PersistenceServicesV2;

public class PersistenceService : IPersistenceService
{
    private readonly IOptions<PersistenceServiceOptions> options;
    private readonly ILogger<PersistenceService> logger;

    /// <summary>
    /// Fixed as a fully qualified path at construction, so later changes to the working directory
    /// don't move it.
    /// </summary>
    private readonly string absoluteBasePath;
    private readonly int mediaUploadMax;
    public string GetSafeFileName(string name, char replace = '_')
    {
        // Counts UTF-16 chars, not bytes: a 300-char name keeps its first 255 chars.
        const int maxLength = 255;
        var invalids = Path.GetInvalidFileNameChars();

        // Null and empty input are returned as given, not replaced by a placeholder.
        if (String.IsNullOrEmpty(name))
            return name;

        // Truncation comes before replacement, and each invalid char maps to exactly one
        // replacement char, so the length never grows. For example, "a/b" becomes "a_b" because
        // '/' is in the invalid set on both Windows and Unix.
        return new string(name.Take(maxLength)
            .Select(c => invalids.Contains(c) ? replace : c)
            .ToArray());
    }

    /// <summary>
    /// Get the base directory for Elites local database. All persistent data should be saved under this location.
    /// </summary>
    /// <returns>A valid and readable/writable directory on the current system</returns>
    public string GetBasePath()
    {
        return absoluteBasePath;
    }

    public int GetMediaUploadMax()
    {
        return mediaUploadMax;
    }

    public PersistenceService(IOptions<PersistenceServiceOptions> options, ILogger<PersistenceService> logger)
    {
        // Both the options value and its BasePath must be non-null; either missing throws
        // ArgumentNullException before any field is set.
        ArgumentNullException.ThrowIfNull(options.Value);
        ArgumentNullException.ThrowIfNull(options.Value.BasePath);

        this.options = options ?? throw new System.ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));

        // A relative path resolves against the process working directory at this moment, so the
        // default "." becomes that directory.
        absoluteBasePath = Path.GetFullPath(options.Value.BasePath);
        mediaUploadMax = options.Value.MaxMediaUpdateSize;

        logger.LogDebug("Base path: " + absoluteBasePath);
    }

    /// <summary>
    /// Gets the Collection Staging path.
    /// </summary>
    /// <returns>The Collection Staging path.</returns>
    public string GetCollectionStagingPath()
    {
        return Path.Combine(GetBasePath(), "CollectionStaging");
    }

    /// <summary>
    /// Gets the DeviceModel.db filepath.
    /// </summary>
    /// <returns>The DeviceModel filepath.</returns>
    public string GetDeviceModelDBPath()
    {
        return Path.Combine(GetBasePath(), "DeviceModel.db"); ;
    }
    /// <summary>
    /// Gets the ScreenShotStaging dir path.
    /// </summary>
    /// <returns>The ScreenShotStaging directory.</returns>
    public string GetScreenShotStagingPath()
    {
        return Path.Combine(GetBasePath(), "ScreenShotStaging");
    }

    /// <summary>
    /// Gets the Security.db path.
    /// </summary>
    /// <returns>The Security.db path.</returns>
    public string GetSecurityDBPath()
    {
        return Path.Combine(GetBasePath(), "Security.db"); ;
    }

    /// <summary>
    /// Initializes the directories in <see cref="GetBasePath"/>.
    /// </summary>
    public void InitializeDirectories()
    {
        // Failures are collected rather than thrown, so one unusable directory doesn't stop the
        // others from being attempted.
        var exceptions = new List<Exception>();
        var dir = GetBasePath();

        try
        {
            // CreateDirectory also creates missing parents and does nothing if the directory
            // already exists.
            Directory.CreateDirectory(dir);

            try
            {
                // Creating and deleting a probe file proves the directory is writable, which
                // CreateDirectory alone doesn't; an existing file named "test" here would be
                // overwritten and then removed.
                var testFile = Path.Combine(dir, "test");
                // The using closes the handle at once, because on Windows File.Delete throws while
                // the file is still open.
                using (File.Create(testFile)) { }
                File.Delete(testFile);
            }
            catch (Exception e)
            {
                // The inner catch keeps a write failure separate from a creation failure; only the
                // outer catch reports "Failed to initialize directory".
                exceptions.Add(new PersistantServiceException("Failed to write " + dir, e));
            }
        }
        catch (Exception e)
        {
            exceptions.Add(new PersistantServiceException("Failed to initialize directory " + dir, e));
        }

        // The next three blocks repeat the same create-then-probe steps for each staging
        // directory.
        dir = GetCollectionStagingPath();

        try
        {
            Directory.CreateDirectory(dir);

            try
            {
                var testFile = Path.Combine(dir, "test");
                using (File.Create(testFile)) { }
                File.Delete(testFile);

            }
            catch (Exception e)
            {
                exceptions.Add(new PersistantServiceException($"Failed to write {dir}", e));
            }
        }
        catch (Exception e)
        {
            exceptions.Add(new PersistantServiceException("Failed to initialize directory " + dir, e));
        }

        dir = GetTranscodedItemsStagingPath();
        try
        {
            Directory.CreateDirectory(dir);

            try
            {
                var testFile = Path.Combine(dir, "test");
                using (File.Create(testFile)) { }
                File.Delete(testFile);
            }
            catch (Exception e)
            {
                exceptions.Add(new PersistantServiceException($"Failed to write {dir}", e));
            }
        }
        catch (Exception e)
        {
            exceptions.Add(new PersistantServiceException($"Failed to initialize directory {dir}", e));
        }

        dir = GetScreenShotStagingPath();
        try
        {
            Directory.CreateDirectory(dir);
            try
            {
                var testFile = Path.Combine(dir, "test");
                using (File.Create(testFile)) { }
                File.Delete(testFile);
            }
            catch (Exception e)
            {
                exceptions.Add(new PersistantServiceException("Failed to write " + dir, e));
            }
        }
        catch (Exception e)
        {
            exceptions.Add(new PersistantServiceException($"Failed to initialize directory " + dir, e));
        }

        // Throws only after all four directories were tried, with at most one
        // PersistantServiceException per directory inside the AggregateException.
        if (exceptions.Count > 0)
            throw new AggregateException(exceptions);
    }

    /// <summary>
    /// Like the other getters it only builds the path; the directory itself comes from
    /// InitializeDirectories.
    /// </summary>
    public string GetTranscodedItemsStagingPath()
    {
        return Path.Combine(GetBasePath(), "TranscodedStaging");
    }
}
