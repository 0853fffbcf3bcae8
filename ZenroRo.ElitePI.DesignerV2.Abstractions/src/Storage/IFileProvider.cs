namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

/// <summary>
/// Shared base for read and write storage providers; every path passes through GetNormalizedPath
/// first.
/// </summary>
public interface IFileProvider
{
    /// <summary>
    /// Returns a normalized storage path for the specified Elite path
    /// </summary>
    /// <param name="ElitePath">Path as it would appear in the Elite runtime filesystem</param>
    /// <returns>A Storage Path, the common server location by definition, and the appropriate Client path for the type of provider implementing the interface</returns>
    WritePathTuple GetNormalizedPath(string ElitePath);
}
