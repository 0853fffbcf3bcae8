/*
 * Declares the user dialogs: add, edit by string id, and a password edit dialog, each returning a
 * CEDialogResult of IdentityUserDTO.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
namespace ZALNOTOR.UI.Components.Components.Users.Dialogs
{
    public interface IUserDialogFactory : ICreateEditDialogFactory<IdentityUserDTO, string>
    {
        Task<CEDialogResult<IdentityUserDTO>> OpenEditPasswordDialogAsync(string userID, CancellationToken cancellationToken);
    }
}
