/*
 * Opens modal Fluent UI dialogs for creating a user, editing a user and editing a user's password,
 * and turns each dialog's outcome into a CEDialogResult. Creation starts from a new, empty
 * IdentityUserDTO. Both edit paths first load the user by ID through the identity information
 * service and pass that DTO as the dialog's content. Each method waits until its dialog is closed
 * before returning.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs
{
    public class UserDialogFactory : IUserDialogFactory, ICreateEditDialogFactory<IdentityUserDTO, string>
    {
        private IIdentityInformationService IdentityInformationService { get; set; }
        private IDialogService DialogService { get; set; }

        public UserDialogFactory(IIdentityInformationService identityInformationService,
                                    IDialogService dialogService)
        {
            this.IdentityInformationService = identityInformationService;
            this.DialogService = dialogService;
        }

        #region ICreateEditDialogFactory members

        /// <summary>
        /// Two awaits are needed: ShowDialogAsync returns a reference once the dialog is shown, and
        /// its Result completes only when the user closes the dialog.
        /// </summary>
        public async Task<CEDialogResult<IdentityUserDTO>> OpenAddDialogAsync(CancellationToken cancellationToken)
        {
            // The dialog is modal, keeps keyboard focus inside itself, blocks page scrolling
            // behind it and takes half the page width.
            DialogParameters parameters = new DialogParameters()
            {
                Title = "Create User",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
                Width = "50%",
            };

            var dialog = await DialogService.ShowDialogAsync<IdentityUserDTO>(typeof(AddUserDialog),
                new IdentityUserDTO(),
                parameters);

            var userDialogResult = await dialog.Result;

            return CEDialogResult<IdentityUserDTO>.Create(userDialogResult);
        }

        public async Task<CEDialogResult<IdentityUserDTO>> OpenEditDialogAsync(string userID, CancellationToken cancellationToken)
        {
            // The loaded DTO becomes the dialog's content, so the edit form starts from the stored
            // values of that user.
            IdentityUserDTO identityUserDTO = await IdentityInformationService.GetIdentityUserOrDefaultAsync(userID);

            DialogParameters parameters = new DialogParameters()
            {
                Title = "Edit User",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
                Width = "50%",
            };

            var dialog = await DialogService.ShowDialogAsync<IdentityUserDTO>(typeof(EditUserDialog),
                identityUserDTO,
                parameters);

            var userDialogResult = await dialog.Result;

            return CEDialogResult<IdentityUserDTO>.Create(userDialogResult);
        }

        public async Task<CEDialogResult<IdentityUserDTO>> OpenEditPasswordDialogAsync(string userID, CancellationToken cancellationToken)
        {
            IdentityUserDTO identityUserDTO = await IdentityInformationService.GetIdentityUserOrDefaultAsync(userID);

            // Unlike the other two dialogs, no Width is set here, so the dialog library's default
            // width applies.
            DialogParameters parameters = new DialogParameters()
            {
                Title = "Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
            };

            var dialog = await DialogService.ShowDialogAsync<IdentityUserDTO>(typeof(EditPasswordDialog),
                identityUserDTO,
                parameters);

            var userDialogResult = await dialog.Result;

            // The result is built the same way as the create and edit results, so callers can
            // handle all three dialogs alike.
            return CEDialogResult<IdentityUserDTO>.Create(userDialogResult);
        }

        #endregion
    }
}
