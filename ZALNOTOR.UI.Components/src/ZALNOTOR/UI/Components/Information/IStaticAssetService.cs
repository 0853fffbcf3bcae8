/*
 * Fetches a static asset by URL as a string, using the cache by default.
 */
namespace ZALNOTOR.UI.Components.Information
{
    public interface IStaticAssetService
    {
        Task<string> GetAsync(string assetUrl, bool useCache = true);
    }
}
