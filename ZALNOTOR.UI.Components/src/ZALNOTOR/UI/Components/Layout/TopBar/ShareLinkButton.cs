/*
 * Renders a Share button that opens a popover listing addresses at which this app can be reached
 * from other machines. Each time the button is clicked or the Home/Current Page switch changes,
 * UpdateLinksAsync rebuilds Uris from the navigation URI: the URI itself, a copy with the
 * machine's host name, and a copy for each local IPv4 address. Entries are then de-duplicated and
 * any containing "localhost" are removed. After the first render, the component checks clipboard
 * support and permission and stores the result in _hasClipboardWritePermission. If that flag is
 * set, each address gets a copy button; otherwise it appears in a read-only text box.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Clipboard;
using ZenroRo.Elite.TotalClient.Abstractions.Networks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Layout.TopBar;

/// <summary>
/// Share button for links to the application.
/// </summary>
public class ShareLinkButton : ComponentBase
{
    #region fields

    /// <summary>
    /// Bound two-way to the popover's Open state. The Share button toggles it, and the popover
    /// writes it back when it closes itself.
    /// </summary>
    private bool _visibleL = false;
    /// <summary>
    /// Addresses shown in the popover. The whole array is replaced by UpdateLinksAsync and starts
    /// empty until the first click.
    /// </summary>
    private string[] Uris { get; set; } = [];
    /// <summary>
    /// True when the switch is on ("Current Page"): links use the full current URI instead of the
    /// app's base URI.
    /// </summary>
    private bool _showBaseUri = false;

    // used to determine whether the copy button is shown
    private bool _hasClipboardWritePermission = false;

    #endregion

    #region services

    [Inject]
    private INetworkAddressServiceV2 NetworkAddressService { get; set; } = default!;

    [Inject]
    private IToastService ToastService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Supplied by an ancestor's cascading value, not by dependency injection. OnAfterRenderAsync
    /// throws if no ancestor provides it.
    /// </summary>
    [CascadingParameter]
    private IClipboardService ClipboardService { get; set; } = default!;

    [Inject]
    private ILogger<ShareLinkButton> Logger { get; set; } = default!;

    #endregion

    #region parameters

    [Parameter]
    public bool Disabled { get; set; } = false;
    #endregion

    #region methods

    /// <summary>
    /// Copy the clicked URL.
    /// </summary>
    public async Task CopyURLAsync(string text)
    {
        // Permission is checked, and requested if needed, on every click, not only through the
        // flag cached after the first render.
        if (await ClipboardService.CheckAndRequestClipboardWritePermissionAsync())
        {
            try
            {
                await ClipboardService.WriteTextAsync(text);
                ToastService.ShowSuccess("Link copied!");
            }
            catch (Exception ex)
            {
                // A failed write is only logged. The user sees no toast in that case.
                Logger.LogError(exception: ex, message: "Failed to copy link");
            }
        }
        else
        {
            Logger.LogDebug(message: "Clipboard Write Permissions are not granted or allow in this security context. Copy feature is unavailable.");
        }
    }

    /// <summary>
    /// On after render
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Fails on every render when no cascading clipboard service exists, so a missing provider
        // is reported immediately.
        ArgumentNullException.ThrowIfNull(ClipboardService);

        if (firstRender)
        {
            // Runs once, after the first render. If permission is not granted then, the component
            // stays in text-box mode until it is created again.
            if (await IsWritePermitted())
            {
                _hasClipboardWritePermission = true;

                // The flag is only read while rendering, so a new render is queued to swap the
                // text boxes for copy buttons. The task is not awaited.
                _ = InvokeAsync(StateHasChanged);
            }
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Checks whether clipboard writing is supported and permitted.
    /// </summary>
    /// <returns>A Boolean representing the result.</returns>
    public async Task<bool> IsWritePermitted()
    {
        // Support is checked first, so the permission query only runs when the clipboard exists.
        bool result = await ClipboardService.IsClipboardSupportedAsync();

        if (result)
        {
            // Only the exact string "granted" counts. Any other answer, such as a prompt or denied
            // state, yields false.
            result = await ClipboardService.CheckClipboardWritePermissionAsync() == "granted";
        }

        return result;
    }

    /// <summary>
    /// Changes the link displayed in the panel.
    /// </summary>
    /// <param name="value"></param>
    public void OnLinkStyleChangedAsync(bool value)
    {
        // Called by the switch's ValueChanged. The links are rebuilt at once so the open popover
        // shows the new form.
        _showBaseUri = value;

        UpdateLinksAsync();
    }

    /// <summary>
    /// Handles the button click.
    /// </summary>
    public void ShareButtonClickedAsync()
    {
        // The list is refreshed before the popover is toggled, so opening it always shows current
        // addresses. The refresh also runs when the click closes the popover.
        UpdateLinksAsync();

        _visibleL = !_visibleL;
    }

    public void UpdateLinksAsync()
    {
        string baseUri;

        if (_showBaseUri)
        {
            // Full URI of the current page, including path and query.
            baseUri = NavigationManager.Uri;
        }
        else
        {
            // Application root URI, used when the switch is off ("Home").
            baseUri = NavigationManager.BaseUri;
        }

        // The unchanged URI goes first, so it is the entry Distinct keeps when a later entry
        // differs only in case.
        List<string> listUris = [baseUri];

        // Host name based addressing
        UriBuilder uriBuilder = new UriBuilder(baseUri)
        {
            Host = Dns.GetHostName().ToString()
        };

        listUris.Add(uriBuilder.ToString());

        // IP address based addressing
        foreach (var item in NetworkAddressService.GetIPv4AddressesLocalMachine())
        {

            uriBuilder = new UriBuilder(baseUri)
            {
                Host = item.IPV4Address
            };


            listUris.Add(uriBuilder.ToString());
        }

        // Distinct keeps the first occurrence in list order. The filter then drops any entry with
        // "localhost" anywhere in its text, case ignored, including the unchanged base URI when it
        // points at localhost.
        Uris = [.. listUris
            .Distinct(new CaseInsensitiveComparer())
            .Where(u => !u.Contains("localhost", StringComparison.OrdinalIgnoreCase))];
    }
    #endregion

    /// <summary>
    /// Builds the Share button, then a 300px popover anchored to it by the id "shareLinkButton".
    /// The popover holds the link-style switch and one horizontal row per entry in Uris.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentButton>(0);
        __builder.AddComponentParameter(1, "Id", "shareLinkButton");
        __builder.AddComponentParameter(2, "Title", "Share");
        __builder.AddComponentParameter(3, "IconStart", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Icon>(new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Share()));
        __builder.AddComponentParameter(4, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ShareButtonClickedAsync)));
        __builder.AddComponentParameter(5, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Disabled));
        __builder.CloseComponent();
        __builder.AddMarkupContent(6, "\r\n\r\n");
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentPopover>(7);
        __builder.AddComponentParameter(8, "Style", "width: 300px;");
        __builder.AddComponentParameter(9, "VerticalThreshold", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(170));
        __builder.AddComponentParameter(10, "AnchorId", "shareLinkButton");
        __builder.AddComponentParameter(11, "Open", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_visibleL));
        // Two-way binding: when the popover reports a new Open value, _visibleL is set to it
        // directly.
        __builder.AddComponentParameter(12, "OpenChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<bool>(this, __value => _visibleL = __value, _visibleL))));
        __builder.AddAttribute(13, "Body", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSwitch>(14);
            __builder2.AddComponentParameter(15, "Style", "padding-bottom: 7px");
            __builder2.AddComponentParameter(16, "CheckedMessage", "Current Page");
            __builder2.AddComponentParameter(17, "UncheckedMessage", "Home");
            __builder2.AddComponentParameter(18, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_showBaseUri));
            // The switch does not assign _showBaseUri itself; OnLinkStyleChangedAsync sets it and
            // rebuilds the list.
            __builder2.AddComponentParameter(19, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, OnLinkStyleChangedAsync)));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(20, "\r\n        ");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(21);
            __builder2.AddComponentParameter(22, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Orientation>(global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical));
            __builder2.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // Reads Uris as it is at render time, so it shows nothing until UpdateLinksAsync
                // has run.
                foreach (var address in Uris)
                {
                    __builder3.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(24);
                    __builder3.AddComponentParameter(25, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Orientation>(global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal));
                    __builder3.AddAttribute(26, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // Read on every render, so the mode switches after the post-first-render
                        // permission check sets the flag.
                        if (_hasClipboardWritePermission)
                        {
                            __builder4.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentButton>(27);
                            // Each row's lambda captures that row's own address, because the
                            // foreach variable is new on each pass.
                            __builder4.AddComponentParameter(28, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => CopyURLAsync(address))));
                            __builder4.AddComponentParameter(29, "IconEnd", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Icon>(new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Copy()));
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(30, "\r\n                        ");
                            __builder4.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(31);
                            // The label truncates with an ellipsis, so the full address is also
                            // given as a tooltip.
                            __builder4.AddComponentParameter(32, "title", address);
                            __builder4.AddComponentParameter(33, "Style", "overflow:hidden; text-overflow:ellipsis; white-space:nowrap;");
                            __builder4.AddComponentParameter(34, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.FluentUI.AspNetCore.Components.Typography>(global::Microsoft.FluentUI.AspNetCore.Components.Typography.Body));
                            __builder4.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.AddContent(36, address);
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            // Without clipboard access, the read-only text box still lets the user
                            // select and copy the address by hand.
                            __builder4.OpenElement(37, "input");
                            __builder4.AddAttribute(38, "type", "text");
                            __builder4.AddAttribute(39, "value", address);
                            __builder4.AddAttribute(40, "readonly");
                            __builder4.AddAttribute(41, "style", "width:100%; border-radius: 4px;");
                            __builder4.CloseElement();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                }
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Case in-sensitive string comparer.
    /// </summary>
    public class CaseInsensitiveComparer : IEqualityComparer<string>
    {
        public bool Equals(string? x, string? y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode([System.Diagnostics.CodeAnalysis.DisallowNull] string obj)
        {
            // Upper-casing with the invariant culture gives strings that differ only in letter
            // case the same hash, keeping the hash consistent with Equals for Distinct.
            return obj == null ? 0 : obj.ToUpperInvariant().GetHashCode();
        }
    }
}
