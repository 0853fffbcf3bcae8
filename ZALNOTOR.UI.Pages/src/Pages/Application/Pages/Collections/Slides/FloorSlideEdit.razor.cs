/*
 * Prepares a floor-slide edit page from the route's message key: it decodes and fast-forwards the
 * key, builds a media loader, and encodes a control-level key. All of this reruns on each
 * parameter set, and each step depends on the key from the step before.
 */
using ZALNOTOR.UI.Components.Components.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections.Slides;

[Route("/ECM/FloorSlides/Edit/{DesignControlMessageUUID}")]
[Authorize(Policy = "Content Management Locally")]
public partial class FloorSlideEdit : ComponentBase
{
    private DesignControlMessageCompositeKeyDTOV2 key = null!;
    [Inject] public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
    [Inject] public IEliteNavigationService eliteNavigationService { get; set; } = null!;
    [Parameter] public required string DesignControlMessageUUID { get; set; }
    private Func<DesignCompositeKeyDTOV2, Task<MediaDTOV2>> GetMediaFunc = null!;
    private string designControlEncodedKey = string.Empty;

    protected override async Task OnParametersSetAsync()
    {
        key = designCollectionEditorService.DecodeDesignControlMessageKey(DesignControlMessageUUID);
        key = (DesignControlMessageCompositeKeyDTOV2)await designCollectionEditorService.FastForwardDesignKeyContentAsync(key, CancellationToken.None);//CancellationToken.None
        // x supplies only DesignKey; the rest comes from a copy of the key field, read when the
        // func is called rather than when it is built, so a later parameter set changes what it
        // loads.
        GetMediaFunc = async x => (await designCollectionEditorService.GetFloorMessageAsync(key with { DesignKey = x.DesignKey }, CancellationToken.None)).Media;
        designControlEncodedKey = designCollectionEditorService.EncodeDesignControlKey(key);
        await base.OnParametersSetAsync();
    }
}
