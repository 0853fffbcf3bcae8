/*
 * After the first render, if the browser time provider has no local zone yet, the component
 * imports a JavaScript module shipped with this assembly. It asks that module for the browser's
 * time zone and stores the result in the provider. A lost JavaScript connection is logged instead
 * of thrown.
 */
using ZenroRo.Core.Tools.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using System.Reflection;

namespace ZALNOTOR.UI.Components.Components.Misc
{
    public partial class InitializeTimeZone : ComponentBase
    {
        [Inject]
        public IBrowserTimeProvider BrowserTimeProvider { get; set; } = default!;

        [Inject]
        public IJSRuntime JSRuntime { get; set; } = default!;

        [Inject]
        public ILogger<InitializeTimeZone> Logger { get; set; } = default!;

        private IJSObjectReference _jsModule = default!;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // JS interop can only run after rendering, and firstRender limits the lookup to one
            // attempt per component instance.
            if (firstRender && !BrowserTimeProvider.IsLocalTimeZoneSet)
            {
                try
                {
                    // Static web assets are served under _content/ followed by the assembly name,
                    // so for an assembly named X the path is
                    // ./_content/X/Components/Misc/InitializeTimeZone.razor.js.
                    var currentAssembly = Assembly.GetExecutingAssembly().GetName().Name;
                    // Load JavaScript module
                    _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", 
                        "./_content/" + currentAssembly + "/Components/Misc/InitializeTimeZone.razor.js");

                    // Call JavaScript function to get time zone
                    var browserTimeZone = await _jsModule.InvokeAsync<string>("getBrowserTimeZone");

                    // Set browser time zone in the service
                    BrowserTimeProvider.SetBrowserTimeZone(browserTimeZone);
                }
                catch (JSDisconnectedException ex)
                {
                    // The provider stays unset here, so a later instance can try again; other
                    // exception types propagate.
                    Logger.LogError(ex, "Failed to get browser time zone");
                }
            }
        }
    }
}
