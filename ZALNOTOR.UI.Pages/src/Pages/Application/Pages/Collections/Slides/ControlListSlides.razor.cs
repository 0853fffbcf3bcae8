/*
 * Loads the data for a routed page that shows one control of a design collection.
 * GetDataBackgroundAsync decodes the route's encoded key, fetches the whole design through the
 * editor service, and picks the control by its ordinal. It then wraps the design, the control and
 * a show-scheduled flag into a ControlListSlidesModel for the base DataFetcherComponent.
 */
using ZALNOTOR.UI.Components.Components.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Collections.Slides;

[Route("/ECM/DesignLibraries/Edit/Control/{DesignControlEncodedKey}")]
[Authorize(Policy = "Content Management Locally")]
public partial class ControlListSlides : DataFetcherComponent<ControlListSlidesModel>
{
    [Parameter]
    [SupplyParameterFromQuery(Name = "MessageType")]
    public string? MessageType { get; set; }
    [Parameter] public required string DesignControlEncodedKey { get; set; }

    [Inject] public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;
    protected override async Task<ControlListSlidesModel> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        // True unless MessageType is "floor" in any casing; a missing query value gives null !=
        // true, so it is also true.
        var showscheduled = MessageType?.Equals("floor", StringComparison.OrdinalIgnoreCase) != true;
        var tempkey = designCollectionEditorService.DecodeDesignControlKey(DesignControlEncodedKey);

        // CancellationToken.None is passed instead of cancellationToken, so cancelling the
        // fetcher's token does not stop this request.
        var by = await designCollectionEditorService.GetDesignAsync(tempkey.DesignKey.DesignCollectionUUID, CancellationToken.None);//CancellationToken.None

        var e = by.Controls[tempkey.ControlKey.Ordinal];

        return new ControlListSlidesModel(by, e, showscheduled);
    }

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        return base.SetDataFetcherOptionsAsync(options);
    }
}
