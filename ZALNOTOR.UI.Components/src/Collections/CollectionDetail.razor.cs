/*
 * Shows one design collection, identified by DesignCollectionUUID, and the actions on it. The data
 * fetcher loads the collection and, only when it has no device screenshot UUIDs, also loads its
 * design. It reloads automatically when the collection service or the global state raises a
 * refresh event. Copy and edit pass the current snapshot's collection to the edit dialog factory.
 * Download streams a zip of the collection through the hidden download control. Delete asks for
 * confirmation, refuses when any device uses the collection, and otherwise removes it and
 * navigates to the design library list.
 */
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Components.Controls;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.NetworkDiscovery;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Filled;
using System;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Threading;
using System.Threading.Tasks;
using static ZALNOTOR.UI.Components.Components.Collections.CollectionDetail;
using Size24 = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using static System.Net.WebRequestMethods;
using System.IO;

namespace ZALNOTOR.UI.Components.Components.Collections;

public partial class CollectionDetail : DataFetcherComponent<DesignDetailDTO>
{
    [Inject]
    public required IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }


    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; } = null!;



	[Inject]
	private IEliteNavigationService NavigationService { get; set; } = null!;
	[Inject]
	private CEGlobalState CEGlobalState { get; set; } = null!;
    [Inject]
    private ILogger<CollectionDetail> log { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private ICollectionEditDialogFactory CollectionEditDialogFactory { get; set; }
    [Inject]
    private IDialogService DialogService { get; set; }

    /// <summary>
    /// Set to true only while DownloadDesignAsync awaits the zip and its hand-off to the download
    /// control.
    /// </summary>
    bool isTaskInProgress = false;

    [Parameter]
    public required string DesignCollectionUUID { get; set; }


    /// <summary>
    /// DesignDTOV2 is null whenever the collection lists at least one device screenshot UUID.
    /// </summary>
    public record DesignDetailDTO(DesignDTOV2? DesignDTOV2, DesignCollectionDTOV2 DesignCollectionDTOV2);

    private string actionResult = string.Empty;


    /// <summary>
    /// Dereferenced with ! in DownloadDesignAsync, so it must be bound by the markup before a
    /// download is started.
    /// </summary>
    private DownloadHidden? _downloadhiddencontrol { get; set; }
    protected override async Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // With a null default, GetDataSnapshot returns null until the first fetch completes, which
        // is why the action methods check it.
        options.DefaultValue = null;
        // An event from either source re-runs GetDataBackgroundAsync.
        options.AutomaticRefreshEvents =
        [
            CreateRefreshEvent(DesignCollectionServiceV2),
			CreateRefreshEvent(CEGlobalState)
		];
        return await base.SetDataFetcherOptionsAsync(options);
    }

    protected override async Task<DesignDetailDTO> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        var designs = await DesignCollectionServiceV2.GetDesignCollectionAsync(DesignCollectionUUID, cancellationToken);
        // For example, a collection with 0 screenshot UUIDs returns (design, collection), while
        // one with 3 returns (null, collection).
        if (designs.DeviceScreenShotUUIDs.Count == 0)
        {
            try
            {
                return new DesignDetailDTO(await DesignCollectionEditorServiceV2.GetDesignAsync(DesignCollectionUUID, CancellationToken.None), designs);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Error getting design");
                // Rethrown after logging, so the failure reaches the data fetcher and no partial
                // DTO is returned.
                throw;
			}
       
        }
        return new DesignDetailDTO(null, designs);
    }

    protected async Task CopyDesignAsync()
    {
        var design = GetDataSnapshot();
        // Throws if the action is triggered before the first load has produced a snapshot.
        ArgumentNullException.ThrowIfNull(design, nameof(design));
        await CollectionEditDialogFactory.OpenEditAndCopyDialogAsync(design.DesignCollectionDTOV2, CancellationToken.None);
    }

    protected async Task EditCollectionDetailsAsync()
    {
        var design = GetDataSnapshot();
        ArgumentNullException.ThrowIfNull(design, nameof(design));
       
        // Only the UUID, name, notes and code are copied into the dialog model.
        var model = new CollectionDetailDTO(design.DesignCollectionDTOV2.DesignCollectionUUID, design.DesignCollectionDTOV2.DesignCollectionName,            
            design.DesignCollectionDTOV2.DesignCollectionNotes,
            design.DesignCollectionDTOV2.DesignCollectionCode);
        await CollectionEditDialogFactory.OpenEditDialogAsync(model, CancellationToken.None);
    }

    public async Task DownloadDesignAsync(MouseEventArgs mouseEventArgs)
    {
        isTaskInProgress = true;
        var _data = GetDataSnapshot();
        var result = await DesignCollectionServiceV2.DownloadDesignCollectionAsZipAsync(DesignCollectionUUID, CancellationToken.None);
        // The file name is the collection name plus ".zip", so "Spring" becomes "Spring.zip", or
        // "Unnamed Design.zip" when there is no snapshot.
        await _downloadhiddencontrol!.Download(result.Stream, (_data?.DesignCollectionDTOV2.DesignCollectionName ?? "Unnamed Design") + ".zip");
        isTaskInProgress = false;
	}


	private async Task DeleteCollectionsAsync(MouseEventArgs mouseEventArgs)
    {

        DialogParameters parameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };
        var dialogerrorview = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this design?"), parameters);
        var dialogResult = await dialogerrorview.Result;
        if (!dialogResult.Cancelled)
        {
            // Automatic refresh is paused while deleting. It is turned back on only in the in-use
            // branch, because a successful delete navigates away.
            await SetAutomaticRefreshAsync(false);

            var design = GetDataSnapshot();
            if (design != null)
            {
                // A collection assigned to any device is not deleted, and actionResult gets the
                // reason instead.
                if(design.DesignCollectionDTOV2.DeviceUUIDs.Count > 0)
                {
                    actionResult = "Could not delete " + design.DesignCollectionDTOV2.DesignCollectionName + ": Design in use";
                    await SetAutomaticRefreshAsync(true);

                }
                else
                {

                    // The remove call takes a list, and here it is given just this collection's
                    // UUID.
                    await DesignCollectionServiceV2.RemoveDesignCollectionsAsync([DesignCollectionUUID], CancellationToken.None);
                    NavigationManager.NavigateTo(NavigationService.GetAreaList("DesignLibraries"));

                }
            }
        }
    }

}
