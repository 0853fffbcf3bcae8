/*
 * A component that renders nothing but its child content and passes clipboard work to the browser
 * through JS interop. Every method first imports the module at JAVASCRIPT_FILE. The permission and
 * support checks call functions exported by that module. Reading and writing discard the module
 * and call navigator.clipboard on the global JS runtime instead. No module reference is kept
 * between calls.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ZALNOTOR.UI.Components.Components.Misc;
public class ClipboardService : ComponentBase, ZenroRo.Elite.TotalClient.Abstractions.Clipboard.IClipboardService
{
    /// <summary>
    /// The path is built from the running assembly's name under the _content static-asset root, so
    /// it follows the assembly if it is renamed.
    /// </summary>
    private static readonly string JAVASCRIPT_FILE = "./_content/" + Assembly.GetExecutingAssembly().GetName().Name + "/Components/Misc/ClipboardService.razor.js";

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    public async Task<string> CheckClipboardReadPermissionAsync() => await (await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE)).InvokeAsync<string>("checkClipboardReadPermission");

    public async Task<string> CheckClipboardWritePermissionAsync() => await (await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE)).InvokeAsync<string>("checkClipboardWritePermission");

    public async Task<bool> IsClipboardSupportedAsync() => await (await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE)).InvokeAsync<bool>("isClipboardSupported");

    public async Task<string> ReadTextAsync()
    {
        _ = await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE);
        // The imported module is not used here; readText is resolved from the page's global
        // navigator object.
        return await this.JSRuntime.InvokeAsync<string>("navigator.clipboard.readText");
    }

    public async Task WriteTextAsync(string text)
    {
        _ = await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE);
        await this.JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", text);
    }

    public async Task<bool> CheckAndRequestClipboardWritePermissionAsync() => await (await this.JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE)).InvokeAsync<bool>("checkAndRequestClipboardWritePermission");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence number 0 is the only frame, so the child content is passed through unchanged.
        builder.AddContent(0, this.ChildContent);
    }
}
