/*
 * Fetches a text asset by HTTP GET, resolving relative URLs against the app's base URI, and checks
 * a cache accessor first unless the caller turns caching off. A null or empty cache result counts
 * as a miss and falls through to the network. After a successful fetch with caching on, the HTTP
 * response goes to the cache accessor, and the string it returns becomes the result. A non-success
 * status gives an empty string.
 */
using ZALNOTOR.UI.Components.Information;
using Microsoft.AspNetCore.Components;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Pages.Information;

public class HttpBasedStaticAssetService : IStaticAssetService
{
    private readonly HttpClient _httpClient;
    private readonly CacheStorageAccessor _cacheStorageAccessor;
    public HttpBasedStaticAssetService(
        HttpClient httpClient,
        NavigationManager navigationManager,
        CacheStorageAccessor cacheStorageAccessor)
    {
        _httpClient = httpClient;
        // `??=` keeps any base address already set on the injected client and only falls back to
        // the navigation base URI when none is set.
        _httpClient.BaseAddress ??= new Uri(navigationManager.BaseUri);
        _cacheStorageAccessor = cacheStorageAccessor;
    }

    public async Task<string> GetAsync(string assetUrl, bool useCache = true)
    {
        string response = null;

        // One request message serves both the cache lookup and, on a miss, the network send.
        var message = CreateMessage(assetUrl);

        if (useCache)
        {
            response = await _cacheStorageAccessor.GetAsync(message);
        }

        if (string.IsNullOrEmpty(response))
        {
            var httpResponseMessage = await _httpClient.SendAsync(message);

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                if (useCache)
                {
                    response = await _cacheStorageAccessor.PutAndGetAsync(message, httpResponseMessage);
                }
                else
                {
                    response = await httpResponseMessage.Content.ReadAsStringAsync();
                }
            }
            else
            {
                // Failure returns empty rather than null, so callers cannot tell a failed fetch
                // from an empty asset.
                response = string.Empty;
            }
        }
        return response;
    }

    private static HttpRequestMessage CreateMessage(string url)
    {
        HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, url);

        return message;
    }
}
