/*
 * Fetches an asset as text with a single HTTP GET on the injected client, using the navigation
 * base URI when the client has no base address. The useCache argument is not read, so every call
 * goes to the network. A non-success status or any thrown exception is logged and turned into
 * null, so callers must handle null rather than catch errors.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using ZALNOTOR.UI.Components.Information;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace ZALNOTOR.UI.Pages.Information;

internal class ServerStaticAssetService : IStaticAssetService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ServerStaticAssetService> logger;

    public ServerStaticAssetService(
        HttpClient httpClient,
        NavigationManager navigationManager,
        ILogger<ServerStaticAssetService> logger)
    {
        _httpClient = httpClient;
        this.logger = logger;
        _httpClient.BaseAddress ??= new Uri(navigationManager.BaseUri);
    }

    public async Task<string?> GetAsync(string assetUrl, bool useCache = true)
    {
        try
        {
            var httpRequest = new HttpRequestMessage(HttpMethod.Get, assetUrl);

            var httpResponseMessage = await _httpClient.SendAsync(httpRequest);

            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                // The base address is logged because a relative assetUrl resolves against it,
                // which helps explain a failure.
                logger.LogError(message: "ServerStaticAssetService.GetAsync failed for {assetUrl} with status code {statusCode} BaseAddress {BaseAddress}", assetUrl, httpResponseMessage.StatusCode, _httpClient.BaseAddress);

                return null;
            }

            return await httpResponseMessage.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            // This covers failures from sending the request as well as from reading the content,
            // including a URL that cannot be resolved.
            logger.LogError(exception: ex, message: "ServerStaticAssetService.GetAsync failed for {assetUrl}", assetUrl);

            return null;
        }
    }


}
