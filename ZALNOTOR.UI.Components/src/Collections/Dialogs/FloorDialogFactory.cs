/*
 * Edits one floor message through a modal dialog, and adding messages is refused. The message is
 * deserialized from JSON and its text lines are joined with newlines to fill the dialog. If the
 * user confirms and the text has changed, the edited text is split back into lines and sent
 * through the editor service. The composite key that the service returns is then attached to the
 * dialog result.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public class FloorDialogFactory : IFloorDialogFactory, ICreateEditDialogFactory<FloorMessageEditDialog.FloorMessageContent, string>
    {
        private IDialogService DialogService { get; set; }
        private IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }

        public FloorDialogFactory(IDialogService dialogService, IDesignCollectionEditorServiceV2 designCollectionEditorServiceV2)
        {
            DialogService = dialogService;
            DesignCollectionEditorServiceV2 = designCollectionEditorServiceV2;
        }

        public Task<CEDialogResult<FloorMessageEditDialog.FloorMessageContent>> OpenAddDialogAsync(CancellationToken cancellationToken)
        {
            // Add always throws, so callers can use this factory only for editing.
            throw new NotSupportedException("Adding floor messages is not supported.");
        }

        public async Task<CEDialogResult<FloorMessageEditDialog.FloorMessageContent>> OpenEditDialogAsync(string serializedFloorContent, CancellationToken cancellationToken)
        {
            FloorMessageDTOV2 data = JsonSerializer.Deserialize<FloorMessageDTOV2>(serializedFloorContent);
            IDesignControlMessageCompositeKey? designControlMessageCompositeKey = default;


            // Clicking the overlay does not close the dialog, so it closes only through its own
            // actions.
            DialogParameters parameters = new DialogParameters
            {
                Title = $"Updating floor message(s)",
                PreventDismissOnOverlayClick = true,
                PreventScroll = true,
            };

            var floorMessageResult = await DialogService.ShowDialogAsync<FloorMessageEditDialog.FloorMessageContent>(typeof(FloorMessageEditDialog), new FloorMessageEditDialog.FloorMessageContent
            {
                Messages = string.Join(Environment.NewLine, data.Text),
            }, parameters);
            DialogResult result = await floorMessageResult.Result;



            // The raw dialog result is wrapped so that callers can read the typed content and the
            // cancelled flag.
            var crDialogResult = CEDialogResult<FloorMessageEditDialog.FloorMessageContent>.Create(result);

            if (crDialogResult.Data != null && !crDialogResult.Cancelled)
            {
                // The edited text is compared with the same join used to fill the dialog, so
                // unchanged text skips the service call and the key stays unset.
                if (crDialogResult.Data.Messages != string.Join(Environment.NewLine, data.Text))
                {
                    var floorMesageContent = crDialogResult.Data;
                    designControlMessageCompositeKey = await DesignCollectionEditorServiceV2.UpdateFloorMessageAsync(data, x =>
                    {
                        // Splitting on '\n' turns "A\nB" into ["A", "B"], one entry per line.
                        x.Text = floorMesageContent.Messages.Split('\n');
                    }, CancellationToken.None);

                    // The caller receives the service's key only when an update happened.
                    crDialogResult.Data.DesignControlMessageCompositeKey = designControlMessageCompositeKey;
                }
            }
            return crDialogResult;
        }
    }
}
