/*
 * Lets a user's password be changed in a Fluent UI dialog by copying the dialog content into a
 * mutable model that backs an EditContext. The password rules from the injected IdentityOptions
 * check that model's password whenever a field changes or validation is requested. Rule failures
 * go into a message store tied to the password field. Saving sends the password to the identity
 * service and closes the dialog with the updated user.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

public partial class EditPasswordDialog : IDialogContentComponent<IdentityUserDTO>, IDisposable
{
    [Inject]
    private IIdentityInformationService? IDService { get; set; }

    [Inject]
    private IOptions<IdentityOptions>? identityOptions { get; set; }

    private EditContext? editContext;
    private string? errorMessage;
    private PasswordValidation? passwordValidation;
    private ValidationMessageStore? messageStore;
    
    [Parameter]
    public IdentityUserDTO? Content { get; set; }

    [CascadingParameter]
    public FluentDialog? Dialog { get; set; }

    [SupplyParameterFromForm]
    public IdentityUserMutable? Model { get; set; }

    protected override void OnInitialized()
    {
        // The model is built from Content, so the dialog must supply Content before
        // initialization.
        this.Model = new IdentityUserMutable(Content);
        editContext = new EditContext(Model);
        this.editContext.OnValidationRequested += this.EditContext_OnValidationRequested;
        this.editContext.OnFieldChanged += this.EditContext_OnFieldChanged;
        // Binding the store to editContext makes its messages count toward Validate and appear in
        // the form's validation display.
        messageStore = new ValidationMessageStore(editContext);
        this.passwordValidation = new PasswordValidation(identityOptions!.Value.Password);

        base.OnInitialized();
    }

    private void EditContext_OnValidationRequested(object? sender, ValidationRequestedEventArgs e)
    {
        this.ValidationRequested();
    }

    private void EditContext_OnFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        this.ValidationRequested();
    }

    public void Dispose()
    {
        // Make sure we're not receiving events after being disposed
        this.editContext!.OnValidationRequested -= this.EditContext_OnValidationRequested;
        this.editContext!.OnFieldChanged -= this.EditContext_OnFieldChanged;
    }

    private void ValidationRequested()
    {
        // Clearing first stops messages from an earlier check from piling up, so each run reflects
        // only the current password.
        this.messageStore!.Clear();

        foreach (var error in this.passwordValidation!.IsValid(this.Model!.Password!))
        {
            this.messageStore.Add(() => this.Model!.Password!, error);
        }
    }

    private async Task SaveAsync()
    {
        // Validate raises OnValidationRequested, so the password rules run here before the result
        // is read.
        if (!this.editContext!.Validate() || this.Model!.Password == null)
        {
            errorMessage = string.Empty;
            return;
        }

        IdentityUserDTO? updated;
        try
        {
            updated = await IDService!.UpdateUserPasswordAsync(Content!.Id, this.Model.Password, CancellationToken.None);
        }
        catch (UserUpdateFailedException ex)
        {
            // A failed update keeps the dialog open and shows the exception's message.
            errorMessage = ex.Message;
            return;
        }
        // Only a returned user closes the dialog, and that user becomes both Content and the
        // dialog result.
        if(updated is not null)
        {
            Content = updated;
            await this.Dialog!.CloseAsync(Content);
        }
    }

    private async void CancelAsync()
    {
        await this.Dialog!.CancelAsync();
    }
}
