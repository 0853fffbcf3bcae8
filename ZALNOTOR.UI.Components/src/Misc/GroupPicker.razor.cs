/*
 * Dialog body that lists the device groups from the group service that pass the model's filter. On
 * save it closes the dialog with a copy of the model carrying the selected value as GroupUUID, and
 * cancel closes it as cancelled. Groups load in OnParametersSetAsync only when a non-null model
 * differs from the last one handled.
 */
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size28;

namespace ZALNOTOR.UI.Components.Components.Misc;

public partial class GroupPicker : IDialogContentComponent<GroupPickerModel>, IDisposable
{
    [Inject]
    private IDeviceGroupServiceV2 deviceGroupService { get; set; } = null!;
    [Inject]
    private IDesignCollectionEditorServiceV2 designService { get; set; } = null!;
    [Inject]
    public required IEliteNavigationService eliteNavigationService { get; set; }
    [Inject]
    private IBrowserTimeProvider BrowserTimeProvider { get; set; } = null!;
    /// <summary>
    /// Gets dialog instance
    /// </summary>
    [CascadingParameter] 
    public FluentDialog Dialog { get; set; } = default!;
    [Parameter]
    public GroupPickerModel? Content { get; set; }

    private List<DeviceGroupDTOV2> validGroups = new();

    public GroupPickerModel? LastContent;

    protected override async Task OnParametersSetAsync()
    {
        // Record equality means a fresh model with the same UUID and an equal filter delegate does
        // not trigger another fetch.
        if(Content is not null &&  Content != LastContent)
        {
            var find = await deviceGroupService.GetDeviceGroupsAsync(CancellationToken.None);
            validGroups = find.Where(e=> Content.filter.Invoke(e)).ToList();
            // Set only after loading succeeds, so if the fetch throws, the next parameter update
            // tries again.
            LastContent = Content;
        }
                
        await base.OnParametersSetAsync();
    }

    public void Dispose()
    {
        
    }

    private async Task SaveAsync()
    {
        // The copy keeps the filter and swaps only GroupUUID.
        await Dialog.CloseAsync(Content! with { GroupUUID = SelectedValue! });
    }
    private async Task CancelAsync() 
    {
        await Dialog.CancelAsync();
    }

    private string? SelectedValue;
    private DeviceGroupDTOV2? SelectedItem;
}
