/*
 * Dialog body that fetches one design collection by the UUID in its model and keeps the
 * sub-collections that pass the model's filter. On save it closes the dialog with a copy of the
 * model whose UUID is the selected value. Loading runs in OnParametersSetAsync and is skipped
 * while the model equals the last one handled.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Filled.Size28;

namespace ZALNOTOR.UI.Components.Components.Misc;

public partial class DesignPicker : IDialogContentComponent<DesignPickerModel>, IDisposable
{
    [Inject]
    private IDesignCollectionEditorServiceV2 designService { get; set; } = null!;
    /// <summary>
    /// Gets dialog instance
    /// </summary>
    [CascadingParameter] 
    public FluentDialog Dialog { get; set; } = default!;
    [Parameter]
    public DesignPickerModel? Content { get; set; }

    private List<DesignCollectionDTOV2> validDesigns = new();

    public DesignPickerModel? LastContent;

    protected override async Task OnParametersSetAsync()
    {
        // Records compare by value, so a new model with the same UUID and an equal filter delegate
        // counts as unchanged and is not reloaded.
        if(Content is not null &&  Content != LastContent)
        {
            var find = await designService.GetDesignCollectionByUuidAsync(Content.DesignCollectionUUID,CancellationToken.None);
            var sub = find?.SubDesignCollections ?? new DesignCollectionDTOV2[0];
            validDesigns = sub.Where(e=> Content.filter.Invoke(e)).ToList();
            LastContent = Content;
        }
                
        await base.OnParametersSetAsync();
    }

    public void Dispose()
    {
        
    }

    private async Task SaveAsync()
    {
        // The with expression keeps the filter and replaces only DesignCollectionUUID, giving the
        // dialog its result.
        await Dialog.CloseAsync(Content! with { DesignCollectionUUID = SelectedValue! });
    }
    private async Task CancelAsync() 
    {
        await Dialog.CancelAsync();
    }

    private string? SelectedValue;
    private DesignCollectionDTOV2? SelectedItem;
}
