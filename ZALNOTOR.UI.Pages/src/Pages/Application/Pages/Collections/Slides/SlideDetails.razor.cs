/*
 * Resolves the route's message key for a slide details page with the same steps as the floor-slide
 * details page: decode, fast-forward through the editor service, then encode a control-level key
 * from the fast-forwarded key, rerun on each parameter set.
 */
using ZALNOTOR.UI.Components.Components.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections.Slides;

[Route("/ECM/Slides/Details/{DesignControlMessageUUID}")]
[Authorize(Policy = "Content Management Locally")]
public partial class SlideDetails : ComponentBase
{
    private DesignControlMessageCompositeKeyDTOV2 key = null!;
    [Inject] public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
    [Parameter] public required string DesignControlMessageUUID { get; set; }
    private string designControlEncodedKey = string.Empty;

    protected override async Task OnParametersSetAsync()
    {
        key = designCollectionEditorService.DecodeDesignControlMessageKey(DesignControlMessageUUID);
        key = (DesignControlMessageCompositeKeyDTOV2)await designCollectionEditorService.FastForwardDesignKeyContentAsync(key, CancellationToken.None);//CancellationToken.None
        // Encoded from the fast-forwarded key, so it follows whatever
        // FastForwardDesignKeyContentAsync returned rather than the decoded URL value.
        designControlEncodedKey = designCollectionEditorService.EncodeDesignControlKey(key);
        await base.OnParametersSetAsync();
    }
}
