/*
 * Opens Fluent UI dialogs to edit, duplicate or recolor a design library, then applies the
 * confirmed result through the design collection services. Each dialog method builds a
 * CollectionDetailDTO and shows a dialog with it through IDialogService. It awaits the dialog's
 * result, wraps it with CEDialogResult.Create, and acts only when data came back and the result is
 * not marked cancelled. Editing writes the returned name, notes and code to the existing
 * collection. Duplicating prefills a suggested code, copies the collection, updates the copy and
 * navigates to it. The color picker writes nothing itself and only reloads the page; adding
 * returns a faulted task instead of opening a dialog.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Components.Components.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Collections.Dialogs
{
    public class CollectionEditDialogFactory : ICollectionEditDialogFactory, ICreateEditDialogFactory<CollectionDetailDTO, CollectionDetailDTO>
    {
        public CollectionEditDialogFactory(IDialogService dialogService,IDesignCollectionServiceV2 designCollectionServiceV2, 
            IEliteNavigationService navigationService,
            IDesignCollectionEditorServiceV2 editorservice,
            NavigationManager navigationManager)
        {
            DialogService = dialogService;
            DesignCollectionServiceV2 = designCollectionServiceV2;
            NavigationService = navigationService;
            Editorservice = editorservice;
            NavigationManager = navigationManager;
        }

        private IDialogService DialogService { get; set; }
        private IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }
        private IEliteNavigationService NavigationService { get; set; }
        public IDesignCollectionEditorServiceV2 Editorservice { get;}

        /// <summary>
        /// Design libraries are added by uploading a zip, not through a dialog.
        /// </summary>
        public Task<CEDialogResult<CollectionDetailDTO>> OpenAddDialogAsync(CancellationToken cancellationToken) =>
            Task.FromException<CEDialogResult<CollectionDetailDTO>>(new NotSupportedException("Design libraries are added by uploading a zip."));
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// The incoming DTO is both the dialog's content and the source of the UUID that the update
        /// targets.
        /// </summary>
        public async Task<CEDialogResult<CollectionDetailDTO>> OpenEditDialogAsync(CollectionDetailDTO? data, CancellationToken cancellationToken)
        {

            var Parameters = new DialogParameters
            {
                Height = "400px",
                Title = $"Edit Design Library Details",
                PreventDismissOnOverlayClick = true,
                PreventScroll = true,
            };

            // Awaiting dialog.Result suspends this method until the user closes the dialog.
            var dialog = await DialogService.ShowDialogAsync(typeof(CollectionEditDialog), data, Parameters);
            var dialogResult = await dialog.Result;


            CEDialogResult<CollectionDetailDTO> result = CEDialogResult<CollectionDetailDTO>.Create(dialogResult);
            // A null Cancelled value counts as not cancelled here, because the check is against
            // true rather than false.
            if (result.Data != null && result.Cancelled != true)
            {
                if (result.Data is not null)
                {
                    // The callback copies the dialog's values onto the stored collection.
                    // CancellationToken.None means that, once the user confirms, cancelling the
                    // caller's token does not stop the save.
                    await DesignCollectionServiceV2.UpdateDesignCollectionAsync(data.CollectionUUID, x =>
                    {
                        x.DesignCollectionNotes = result.Data.Notes;
                        x.DesignCollectionName = result.Data.Name;
                        x.DesignCollectionCode = result.Data.Code;
                    }, CancellationToken.None);
                }
            }

            return result;

        }
        public async Task<CEDialogResult<CollectionDetailDTO>> OpenEditAndCopyDialogAsync(DesignCollectionDTOV2 data, CancellationToken cancellationToken)
        {

            var name = data.DesignCollectionName;
            var notes = data.DesignCollectionNotes;
            // The code is prefilled with the editor service's recommended next version code for
            // the source library; the user can change it before confirming.
            string? code = await Editorservice.GetRecommendedNextVersionCodeAsync(data.DesignCollectionUUID, cancellationToken);
            // The UUID is left empty because the copy does not exist until the user confirms.
            var detail = new CollectionDetailDTO(string.Empty, name, notes, code);
            var Parameters = new DialogParameters
            {
                Height = "400px",
                Title = $"Duplicate Design Library",
                PreventDismissOnOverlayClick = true,
                PreventScroll = true,

            };

            var dialog = await DialogService.ShowDialogAsync(typeof(CollectionEditDialog), detail, Parameters);
            var dialogResult = await dialog.Result;


            CEDialogResult<CollectionDetailDTO> result = CEDialogResult<CollectionDetailDTO>.Create(dialogResult);
            if (result.Data != null && result.Cancelled != true)
            {
                if (result.Data is not null)
                {
                    // The copy is made only after confirmation, so dismissing the dialog creates
                    // nothing. The returned collection's UUID is then used for both the update and
                    // the navigation.
                    var collection = await DesignCollectionServiceV2.CopyDesignAsync(data, CancellationToken.None);

                    // The update overwrites the copied name, notes and code with the values from
                    // the dialog.
                    await DesignCollectionServiceV2.UpdateDesignCollectionAsync(collection.DesignCollectionUUID, x =>
                    {
                        x.DesignCollectionNotes = result.Data.Notes;
                        x.DesignCollectionName = result.Data.Name;
                        x.DesignCollectionCode = result.Data.Code;
                    }, CancellationToken.None);

                    // Moves the user to the new copy's details page in the DesignLibraries area.
                    NavigationManager.NavigateTo(NavigationService.GetAreaDetails("DesignLibraries", collection.DesignCollectionUUID));

                }
            }

            return result;

        }
        public async Task<CEDialogResult<CollectionDetailDTO>> OpenColorPickerDialogAsync(DesignCollectionDTOV2 data, CancellationToken cancellationToken)
        {


            var detail = new CollectionDetailDTO(data.DesignCollectionUUID, data.DesignCollectionName,data.DesignCollectionNotes, data.DesignCollectionCode);
            // Unlike the edit and duplicate dialogs, PreventDismissOnOverlayClick is not set for
            // this dialog.
            var Parameters = new DialogParameters
            {
                Height = "250px",
                Title = $"Pick Background Color",
                PreventScroll = true,

            };

            var dialog = await DialogService.ShowDialogAsync(typeof(CollectionBackgroundColorDialog), detail, Parameters);
            var dialogResult = await dialog.Result;


            CEDialogResult<CollectionDetailDTO> result = CEDialogResult<CollectionDetailDTO>.Create(dialogResult);
            if (result.Data != null && result.Cancelled != true)
            {
                if (result.Data is not null)
                {
                    // Passing true forces a full reload of the current address instead of
                    // client-side routing, so the page is rebuilt from the server.
                    NavigationManager.NavigateTo(NavigationManager.Uri, true);
                }
            }

            return result;

        }


    }
}
