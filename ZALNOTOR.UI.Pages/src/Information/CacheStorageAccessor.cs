using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace ZALNOTOR.UI.Pages.Information;

/// <summary>
/// The browser's Cache Storage for static assets, keyed by request URL and method, through
/// wwwroot/js/CacheStorageAccessor.js.
/// </summary>
public class CacheStorageAccessor(IJSRuntime jsRuntime) : IAsyncDisposable
{
    private IJSObjectReference? module;

    private async Task<IJSObjectReference> GetModuleAsync() =>
        module ??= await jsRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/ZALNOTOR.UI.Pages/js/CacheStorageAccessor.js");

    /// <summary>The cached body for the request, or an empty string.</summary>
    public async Task<string> GetAsync(HttpRequestMessage request) =>
        await (await GetModuleAsync()).InvokeAsync<string>("get", request.RequestUri!.ToString(), request.Method.Method);

    /// <summary>Stores the response body for the request and returns it.</summary>
    public async Task<string> PutAndGetAsync(HttpRequestMessage request, HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        await (await GetModuleAsync()).InvokeVoidAsync("put", request.RequestUri!.ToString(), request.Method.Method, body);
        return body;
    }

    public async ValueTask DisposeAsync()
    {
        if (module is not null)
            await module.DisposeAsync();
    }
}
