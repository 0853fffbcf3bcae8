namespace ZenroRo.Core.Tools.Abstractions.Versions;

/// <summary>
/// Provides functionality to get version information of the application.
/// </summary>
public interface IAppVersionService
{
    /// <summary>
    /// Gets the version of the application.
    /// </summary>
    /// <returns>The version of the application.</returns>
    Version GetVersion();

    /// <summary>
    /// Gets the version of the application with Git hash.
    /// </summary>
    /// <returns>The version of the application with Git hash</returns>
    string GetVersionWithGitHash();
}
