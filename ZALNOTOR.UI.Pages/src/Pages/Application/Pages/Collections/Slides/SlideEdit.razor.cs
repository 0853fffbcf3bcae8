/*
 * Routable page for editing one scheduled slide message, identified by the encoded key in the URL
 * and restricted by an authorization policy. On each parameter change it decodes the route key,
 * fast-forwards it through the editor service, builds a media lookup bound to that key, and
 * re-encodes the key for the list breadcrumb. The render tree is built by hand: breadcrumbs, page
 * title, then the slide editor fed by those fields. OnParametersSetAsync awaits, so Blazor may
 * render once before it finishes while the fields still hold their previous values, which are
 * defaults on first load.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Pages.Components;
using ZALNOTOR.UI.Pages.Components.Breadcrumbs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Authorization;
using Microsoft.FluentUI.AspNetCore.Components;
using SlideEditor = ZALNOTOR.UI.Components.Components.Collections.SlideEdit;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections.Slides;

[Route("/ECM/Slides/Edit/{DesignControlMessageUUID}")]
[Authorize("Content Management Locally")]
public class SlideEdit : ComponentBase
{
    [Inject]
    public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; }
    
    [Parameter]
    public required string DesignControlMessageUUID { get; set; }

    [Inject]
    public IEliteNavigationService eliteNavigationService { get; set; }

    /// <summary>
    /// These fields are derived from DesignControlMessageUUID and refreshed each time parameters
    /// are set.
    /// </summary>
    DesignControlMessageCompositeKeyDTOV2 key;
    Func<DesignCompositeKeyDTOV2, Task<MediaDTOV2>>? GetMediaFunc;
    private string designControlEncodedKey = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentBreadcrumb>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(breadcrumbs =>
        {
            breadcrumbs.OpenComponent<HomeBreadcrumbItem>(2);
            breadcrumbs.CloseComponent();
            breadcrumbs.OpenComponent<SlideListBreadcrumbItem>(3);
            // The list crumb gets the re-encoded key from the fast-forwarded value, while the
            // details crumb below gets the raw route UUID.
            breadcrumbs.AddAttribute(4, "DesignControlEncodedKey", designControlEncodedKey);
            breadcrumbs.CloseComponent();
            breadcrumbs.OpenComponent<SlideDetailsBreadcrumbItem>(5);
            breadcrumbs.AddAttribute(6, "DesignControlEncodedKey", DesignControlMessageUUID);
            breadcrumbs.CloseComponent();
            breadcrumbs.OpenComponent<SlideEditBreadcrumbItem>(7);
            breadcrumbs.AddAttribute(8, "DisableNavigation", true);
            breadcrumbs.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(9);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(11, UIApp.PageTitle("Edit Scheduled Message"));
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(12, "<br>");

        builder.OpenComponent<SlideEditor>(13);
        // The cast hands the editor the base composite-key type it expects.
        builder.AddAttribute(14, "DesignCompositeKey", (DesignCompositeKeyDTOV2)key);
        builder.AddAttribute(15, "GetMediaFunc", GetMediaFunc);
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        key = designCollectionEditorService.DecodeDesignControlMessageKey(DesignControlMessageUUID);

        // The fast-forwarded key replaces the decoded one and is what the editor, the media
        // function and the breadcrumb all use.
        key = await designCollectionEditorService.FastForwardDesignKeyContentAsync<DesignControlMessageCompositeKeyDTOV2>(key);
        // The lambda reads the key field when it is invoked, not when it is created. `with` copies
        // that key and replaces only DesignKey with the one the editor passes in.
        GetMediaFunc = async (x) =>
        {    
            var message = await designCollectionEditorService.GetScheduledMessageAsync(key with { DesignKey = x.DesignKey });
            return message.Media;
        };

        designControlEncodedKey = designCollectionEditorService.EncodeDesignControlKey(key);

        await base.OnParametersSetAsync();

    }

}
