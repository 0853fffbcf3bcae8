/*
 * Builds the application shell: the page title, a header with logo, titles and toolbar items, a
 * body with the navigation menu and page content, an aside for the debug log and help list, and a
 * footer with version and year. OnInitialized reads the version, records the current URI and
 * subscribes to navigation and global-state events, and DisposeAsync removes both subscriptions.
 * The first render imports a JavaScript module to decide whether the client is a device, and that
 * flag later lets a change of path collapse the menu. CEGlobalState flags drive both the aside's
 * inline style and which panels it renders. The render tree is split into helper fragments, and
 * each one numbers its own frames.
 */
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Components.Components;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Misc;
using ZALNOTOR.UI.Pages.Components;
using ZenroRo.Core.Tools.Abstractions.Versions;
using ZenroRo.Elite.TotalClient.Abstractions.Clipboard;
using MermaidJS.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Reflection;
using TopBar = ZALNOTOR.UI.Components.Layout.TopBar;

namespace ZALNOTOR.UI.Pages.Shared;

/// <summary>
/// Implements IAsyncDisposable so the handlers attached in OnInitialized are detached when the
/// layout is disposed.
/// </summary>
public class ECMMainLayout : ECMLayoutComponentBase, IAsyncDisposable
{
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    public IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    public required CEGlobalState CEGlobalState { get; set; }

    [Inject]
    private IAppVersionService AppVersionService { get; set; } = default!;

    private string? _version;
    private bool _menuChecked = true;
    private bool _mobile;

    /// <summary>
    /// The last URI whose path was acted on; LocationChanged compares against it, so query or
    /// fragment changes on the same path are ignored.
    /// </summary>
    private string? _prevUri;

    /// <summary>
    /// Inline style for the aside element; an empty string removes the hiding rule, and ShowAside
    /// switches the value whenever global state changes.
    /// </summary>
    private string showAside = "display: none;";

    /// <summary>
    /// Resolved once per process from the executing assembly's name, following the
    /// _content/{assembly} static web asset path of a Razor class library.
    /// </summary>
    private static readonly string JAVASCRIPT_FILE = $"./_content/{Assembly.GetExecutingAssembly().GetName().Name}/Shared/ECMMainLayout.razor.js";

    /// <summary>
    /// Filled by the component reference capture in BuildRenderTree and then cascaded to
    /// descendants as IClipboardService.
    /// </summary>
    private ClipboardService ClipboardService { get; set; }

    protected override void OnInitialized()
    {
        // Read once here; the footer shows this value and it is not refreshed later.
        _version = AppVersionService.GetVersionWithGitHash();

        // Seeds the comparison baseline before any LocationChanged event can arrive, because
        // LocationChanged dereferences it with the null-forgiving operator.
        _prevUri = NavigationManager.Uri;

        // Both this subscription and the next one are undone in DisposeAsync.
        NavigationManager.LocationChanged += LocationChanged;

        CEGlobalState.SomethingChanged += ShowConsoleLogChanged;

        // The year comes from the local clock at initialization, so a session that runs past New
        // Year keeps the old value until the layout is created again.
        _currentYear = _currentYear = DateTime.Now.Year;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // JS interop is only usable after rendering, so device detection runs once, on the first
        // render.
        if (firstRender)
        {
            var module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", JAVASCRIPT_FILE);

            bool result = await module.InvokeAsync<bool>("isDevice");

            // No re-render follows, because _mobile is read only by LocationChanged and not by the
            // render tree.
            _mobile = result;

            // The module reference is released right after the single call; later checks reuse the
            // stored flag.
            await module.DisposeAsync();
        }
    }

    private async Task ShowConsoleLogChanged(object? sender, EventArgs e)
    {
        await ShowAside();
    }

    private async Task ShowAside()
    {
        // The aside shows if either panel is on; for example, ShowConsoleLog false and
        // ShowHelpList true still yields an empty style.
        if (CEGlobalState.ShowConsoleLog || CEGlobalState.ShowHelpList)
        {
            showAside = "";
        }
        else
        {
            showAside = "display: none";
        }

        // InvokeAsync moves the re-render onto the renderer's dispatcher, since the state event
        // may be raised outside it.
        await InvokeAsync(StateHasChanged);
    }

    private void HandleChecked()
    {
        // Flips the same menu state that LocationChanged may clear.
        _menuChecked = !_menuChecked;
    }

    private void LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Navigations flagged as intercepted link clicks are skipped; only the others are handled.
        if (e.IsNavigationIntercepted == false)
        {
            var thisUri = new Uri(_prevUri!);
            var newUri = new Uri(e.Location);

            // Only the path counts: /docs?x=1 to /docs?x=2 leaves the menu alone, while /docs to
            // /devices updates the baseline and may close the menu.
            if (thisUri.AbsolutePath != newUri.AbsolutePath)
            {
                _prevUri = e.Location;

                // The menu is collapsed after navigation only on a device and only while it is
                // open, so desktop users keep their choice.
                if (_mobile && _menuChecked)
                {
                    _menuChecked = false;

                    StateHasChanged();
                }
            }
        }
    }

    private int _currentYear;

    public ValueTask DisposeAsync()
    {
        // Detaching both handlers stops the injected services from calling back into a layout that
        // has been disposed.
        NavigationManager.LocationChanged -= LocationChanged;
        CEGlobalState.SomethingChanged -= ShowConsoleLogChanged;
        return ValueTask.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, UIApp.PageTitle("ECM"))));
        builder.CloseComponent();

        builder.OpenComponent<MermaidDiagramService>(2);
        builder.CloseComponent();

        // The clipboard component wraps the whole layout; the instance captured at sequence 5 is
        // what the inner CascadingValue hands out.
        builder.OpenComponent<ClipboardService>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(clipboard =>
        {
            clipboard.OpenComponent<CascadingValue<IClipboardService>>(0);
            clipboard.AddComponentParameter(1, "Value", ClipboardService);
            clipboard.AddComponentParameter(2, "ChildContent", (RenderFragment)(layout =>
            {
                // The layout also cascades itself, so descendants can declare an ECMMainLayout
                // cascading parameter.
                layout.OpenComponent<CascadingValue<ECMMainLayout>>(0);
                layout.AddComponentParameter(1, "Value", this);
                layout.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildLayout);
                layout.CloseComponent();
            }));
            clipboard.CloseComponent();
        }));
        // The capture replaces ClipboardService whenever the renderer assigns the component
        // instance.
        builder.AddComponentReferenceCapture(5, value => ClipboardService = (ClipboardService)value);
        builder.CloseComponent();
    }

    private void BuildLayout(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // FluentLayout holds the header, the horizontal body stack and the footer, in that order.
        builder.OpenComponent<FluentLayout>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<FluentHeader>(0);
            content.AddComponentParameter(1, "Class", "siteheader");
            content.AddAttribute(2, "ChildContent", (RenderFragment)BuildHeader);
            content.CloseComponent();

            content.OpenComponent<FluentStack>(3);
            content.AddComponentParameter(4, "Class", "body-stack");
            content.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
            content.AddComponentParameter(6, "Width", "100%");
            content.AddComponentParameter(7, "HorizontalGap", 0);
            content.AddAttribute(8, "ChildContent", (RenderFragment)BuildBody);
            content.CloseComponent();

            content.OpenComponent<FluentFooter>(9);
            content.AddComponentParameter(10, "Style", "height: 40px; color: white;  font-size: var(--type-ramp-minus-1-font-size); line-height: var(--type-ramp-base-line-height);");
            content.AddAttribute(11, "ChildContent", (RenderFragment)BuildFooter);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", "/");
        builder.AddAttribute(2, "aria-label", "Back to the homepage");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "logo");
        builder.AddAttribute(5, "style", "margin:9px 0px 0px 0px;");
        builder.AddAttribute(6, "role", "presentation");
        builder.AddAttribute(7, "aria-hidden", "true");
        builder.AddAttribute(8, "itemprop", "logo");
        builder.AddAttribute(9, "itemscope", "itemscope");
        builder.OpenElement(10, "img");
        builder.AddAttribute(11, "height", "30");
        builder.AddAttribute(12, "src", $"./_content/{Assembly.GetExecutingAssembly().GetName().Name}/images/logo-716432939.png");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Both title variants are emitted side by side and differ only in CSS class and text.
        AddTitle(builder, 13, "longTitle", "Elite Content Manager");
        AddTitle(builder, 14, "shortTitle", "ECM");

        builder.OpenComponent<FluentSpacer>(15);
        builder.CloseComponent();

        // Each header item gets its own region and ECMErrorBoundary. The last argument decides
        // whether DisableInteractiveElements is passed as Disabled, and UserProfile does not
        // receive it.
        AddHeaderItem<ECMSearch>(builder, 16, "search", true);
        AddHeaderItem<SiteSettings>(builder, 17, "settings", true);
        AddHeaderItem<TopBar.HelpButton>(builder, 18, "settings", true);
        AddHeaderItem<TopBar.ShareLinkButton>(builder, 19, "settings", true);
        AddHeaderItem<TopBar.Notifications>(builder, 20, "notifications", true);
        AddHeaderItem<TopBar.UserProfile>(builder, 21, "settings", false);
    }

    /// <summary>
    /// Opening a region lets the helper number its frames from 0 on every call, while the outer
    /// sequence (13 or 14) keeps the two calls apart.
    /// </summary>
    private static void AddTitle(RenderTreeBuilder builder, int sequence, string cssClass, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenComponent<FluentLabel>(2);
        builder.AddComponentParameter(3, "Typo", Typography.PaneHeader);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic over the component type so every header item shares the same div, error boundary and
    /// optional Disabled parameter.
    /// </summary>
    private void AddHeaderItem<TComponent>(RenderTreeBuilder builder, int sequence, string cssClass, bool passDisabled)
        where TComponent : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenComponent<ECMErrorBoundary>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<TComponent>(0);
            // Components given false never receive a Disabled parameter, so a type that does not
            // declare that parameter can still be used.
            if (passDisabled)
            {
                item.AddComponentParameter(1, "Disabled", DisableInteractiveElements);
            }
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        // The nav menu sits outside the error boundary that wraps the page body.
        builder.OpenComponent<ECMNavMenu>(0);
        builder.CloseComponent();

        builder.OpenComponent<ECMErrorBoundary>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(boundary =>
        {
            boundary.OpenComponent<FluentBodyContent>(0);
            boundary.AddComponentParameter(1, "Id", "body-content");
            boundary.AddComponentParameter(2, "Style", "height: calc(100dvh - 90px); overflow-y:hidden");
            boundary.AddAttribute(3, "ChildContent", (RenderFragment)BuildContent);
            boundary.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content");
        builder.AddAttribute(2, "style", "height: 100%;");

        builder.OpenElement(3, "article");
        builder.AddAttribute(4, "id", "article");
        builder.OpenComponent<FluentMessageBarProvider>(5);
        builder.AddComponentParameter(6, "Section", "TOP");
        builder.CloseComponent();
        builder.OpenComponent<ECMErrorBoundary>(7);
        // Body, the content handed to this layout, gets its own boundary inside the outer one from
        // BuildBody.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(page => page.AddContent(0, Body)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(9, "aside");
        // The aside stays in the tree even while hidden; only its inline style changes.
        builder.AddAttribute(10, "style", showAside);
        // DebugLog needs both the Read policy and ShowConsoleLog, while HelpList below depends
        // only on ShowHelpList.
        builder.OpenComponent<AuthorizeView>(11);
        builder.AddComponentParameter(12, "Policy", "Read");
        builder.AddAttribute(13, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
        {
            if (CEGlobalState.ShowConsoleLog)
            {
                authorized.OpenComponent<DebugLog>(0);
                authorized.CloseComponent();
            }
        }));
        // Unauthorized users get an empty fragment rather than any message.
        builder.AddAttribute(14, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized => { }));
        builder.CloseComponent();
        if (CEGlobalState.ShowHelpList)
        {
            builder.OpenComponent<HelpList>(15);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The providers and helpers follow the aside inside the content div, so they are present
        // on every page that uses this layout.
        builder.OpenComponent<CEGlobalStateComponent>(16);
        builder.CloseComponent();

        builder.OpenComponent<FluentToastProvider>(17);
        // Limits the number of toasts shown at once to 10.
        builder.AddComponentParameter(18, "MaxToastCount", 10);
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogProvider>(19);
        builder.CloseComponent();

        builder.OpenComponent<FluentTooltipProvider>(20);
        builder.CloseComponent();

        builder.OpenComponent<FluentKeyCodeProvider>(21);
        builder.CloseComponent();

        builder.OpenComponent<InitializeTimeZone>(22);
        builder.CloseComponent();

        builder.OpenComponent<FluentMenuProvider>(23);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "version");
        // AddMarkupContent inserts raw HTML, so entities such as &nbsp; render as spaces, whereas
        // AddContent at sequence 3 HTML-encodes the version text.
        builder.AddMarkupContent(2, "Version: ");
        builder.AddContent(3, _version);
        builder.AddMarkupContent(4, " &nbsp;-&nbsp; ");
        builder.AddMarkupContent(5, "<a href=\"https://vendor.example\">Powering your Elite PI</a>");
        builder.CloseElement();

        builder.OpenComponent<FluentSpacer>(6);
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "copy");
        builder.AddMarkupContent(9, "Contoso Ltd. © ");
        // The year is the value stored in OnInitialized, not a fresh clock read on each render.
        builder.AddContent(10, _currentYear);
        builder.AddMarkupContent(11, ". All rights reserved.");
        builder.CloseElement();
    }
}
