using ZALNOTOR.UI.Components.Components.Common;

using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs;

/// <summary>
/// Provides a method for opening a dialog to edit text overlay display elements, encapsulating dialog logic and
/// configuration.
/// </summary>
/// <remarks>This factory centralizes the creation of the dialog related to text overlays and saves the edited
/// message text, font and effects. All dialog interactions are awaited asynchronously, ensuring that calling code can
/// respond accordingly to user actions such as cancellation or closure.</remarks>
public class EditTextOverlayDialogFactory(IDialogService dialogService, IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2) : IEditTextOverlayDialogFactory
{
    private IDialogService DialogService { get; set; } = dialogService;
    private IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; } = designCollectionEditorServiceV2;

    public async Task<CEDialogResult<IDesignControlMessageCompositeKey>> OpenEditDialogAsync(DisplayElementDialogDTO data, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // An empty text list means a new message, so the title reads "Adding Message Text". One or
        // more entries gives "Updating Message Text".
        var operation = data!.MessageDTOV2.Text.Count > 0 ? "Updating" : "Adding";

        var title = $"{operation} Message Text";

        // Clicking the overlay does not close the dialog, so edits are not lost by a stray click.
        DialogParameters dialogParameters = new()
        {
            Title = title,
            PreventDismissOnOverlayClick = true,
            PreventScroll = true,
            Width = "900px"
        };

        IDialogReference dialogReference = await DialogService.ShowDialogAsync<DisplayElementDialogDTO>(typeof(DisplayElementEditDialog), data!, dialogParameters);

        DialogResult dialogResult = await dialogReference.Result;

        var result_for_updating = CEDialogResult<DisplayElementDialogDTO>.Create(dialogResult);
        // The result for the caller keeps the dialog's cancelled state but has no data. Its Data
        // is set only after a successful save.
        var result_for_returning_to_app = CEDialogResult<IDesignControlMessageCompositeKey>.CreateNoData(dialogResult);

        IDesignControlMessageCompositeKey dcmCompositeKey = null!;
        // The service is called only when the dialog returned data and was not cancelled.
        // Otherwise the returned Data stays unset.
        if (result_for_updating.Data != null && !result_for_updating.Cancelled)
        {
            dcmCompositeKey = await DesignCollectionEditorServiceV2.UpdateDisplayElementMessageAsync(data.MessageDTOV2, (_) =>
            {
                // The spread copies the edited text into a new collection, so the target does not
                // share the list with the dialog's DTO.
                _.Text = [.. result_for_updating.Data!.MessageDTOV2.Text];
                _.Font = result_for_updating.Data!.MessageDTOV2.Font;
                _.Effects = result_for_updating.Data!.MessageDTOV2.Effects;
            });

            result_for_returning_to_app.Data = dcmCompositeKey;
        }

        return result_for_returning_to_app;
    }
}
