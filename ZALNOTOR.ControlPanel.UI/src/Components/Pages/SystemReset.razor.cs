/*
 * Page for destructive reset operations: restoring the admin account, wiping the content manager
 * storage and resetting the security database, each delegated to the injected IIdentityControl.
 * After the first render it loads the admin details and shows them beside the reset buttons; until
 * then only a progress bar is drawn. Each button first asks for confirmation in a modal dialog. It
 * then sets a shared in-progress flag and starts the chosen reset through PerformResetAsync, which
 * reports the outcome by toast and clears the flag again.
 */
using ZALNOTOR.ControlPanel.Abstractions;
using ZALNOTOR.ControlPanel.UI.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.ControlPanel.UI.Components.Pages;
/// <summary>
/// Represents the SystemReset Blazor component.
/// </summary>
[Route("/systemreset")]
public class SystemResetPage : ComponentBase
{
    #region Injections

    [Inject]
    private IIdentityControl IdentityControl { get; set; } = null!;

    [Inject]
    private ILogger<SystemResetPage> _logger { get; set; } = null!;

    [Inject]
    private IToastService ToastService { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    #endregion

    /// <summary>
    /// Shared by all three reset actions: while true the progress bar is visible and every button
    /// is disabled, until PerformResetAsync clears it.
    /// </summary>
    private bool isResetInProgress = false;
    /// <summary>
    /// Null until loaded after the first render; BuildRenderTree uses HasValue to choose between
    /// the full page and a bare progress bar.
    /// </summary>
    private (string Email, string Password, string[] Roles)? admin;

    /// <summary>
    /// Nothing else re-renders the page after admin is set here, so StateHasChanged is requested
    /// explicitly. If IdentityControl is null, admin stays null and only the progress bar is ever
    /// shown.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            admin = IdentityControl?.GetAdminInformation();
            await InvokeAsync(StateHasChanged);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>System Reset</h3>");

        if (admin.HasValue)
        {
            builder.OpenComponent<FluentProgress>(1);
            builder.AddComponentParameter(2, "Visible", isResetInProgress);
            builder.CloseComponent();

            builder.OpenComponent<FluentCard>(3);
            builder.AddComponentParameter(4, "Style", "height: fit-content");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<FluentButton>(6);
                card.AddComponentParameter(7, "Disabled", isResetInProgress);
                // The callback is created with this component as receiver, so Blazor re-renders
                // the page once the handler's task completes; that re-render is what shows the
                // flag a handler has just set.
                card.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetAdminClicked));
                card.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, "Restore Admin Account")));
                card.CloseComponent();

                card.OpenComponent<FluentLabel>(11);
                card.AddComponentParameter(12, "Style", "font-weight: bold; margin-bottom: 10px; margin-top: 10px;");
                card.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, "Restore to the following information:")));
                card.CloseComponent();

                card.OpenElement(15, "div");
                card.AddAttribute(16, "style", "padding-left: 15px");

                card.OpenComponent<FluentLabel>(17);
                card.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(19, "Email: ");
                    content.AddContent(20, admin.Value.Email);
                }));
                card.CloseComponent();

                card.OpenComponent<FluentLabel>(21);
                card.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(23, "Password: ");
                    content.AddContent(24, admin.Value.Password);
                }));
                card.CloseComponent();

                card.OpenComponent<FluentLabel>(25);
                card.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(27, "Roles: ");
                    // Roles are joined with a comma and space, e.g. ["Admin", "User"] renders as
                    // "Admin, User"; an empty array renders nothing after the label.
                    content.AddContent(28, string.Join(", ", admin.Value.Roles));
                }));
                card.CloseComponent();

                card.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentCard>(29);
            builder.AddComponentParameter(30, "Style", "height: fit-content");
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<FluentLabel>(32);
                card.AddComponentParameter(33, "Color", Color.Warning);
                card.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, "*Warning: These operations will shut down the ECM")));
                card.CloseComponent();

                card.OpenComponent<FluentButton>(36);
                card.AddComponentParameter(37, "Disabled", isResetInProgress);
                card.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetContentManagerClicked));
                card.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, "Reset All Elite Content Manager Data")));
                card.CloseComponent();

                card.OpenComponent<FluentButton>(41);
                card.AddComponentParameter(42, "Disabled", isResetInProgress);
                card.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetSecurityDatabaseClicked));
                card.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, "Reset Security Database")));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Shown for as long as admin has no value, including indefinitely if it is never
            // loaded.
            builder.OpenComponent<FluentProgress>(46);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Runs one reset action and clears the in-progress flag afterwards, whether the action
    /// succeeds or throws. Errors are logged and shown as a toast instead of propagating, which
    /// matters because the callers discard the returned task.
    /// </summary>
    private async Task PerformResetAsync(Func<CancellationToken, Task> resetAction)
    {
        // Yields before the reset starts, so the click handler that launched this method can
        // return and Blazor can render the disabled buttons and the visible progress bar first.
        await Task.Delay(1); // Blazor rerender

        try
        {
            if(IdentityControl == null)
            {
                throw new InvalidOperationException("IdentityControl is not initialized.");
            }

            // No cancellation is offered: the action always receives CancellationToken.None.
            await resetAction(CancellationToken.None);

            ToastService.ShowSuccess("Reset operation completed successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred during the reset operation.");
            ToastService.ShowError(ex.Message);
        }
        finally
        {
            isResetInProgress = false;
            // InvokeAsync queues the re-render on the component's dispatcher, because this code
            // runs after the click handler that started it has already returned.
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Confirms in a modal dialog and stops if it was cancelled. Otherwise it sets the flag and
    /// starts the reset without awaiting it, so the handler returns at once and the page re-renders
    /// in its busy state.
    /// </summary>
    private async Task OnResetAdminClicked(MouseEventArgs args)
    {
        var parameters = new DialogParameters<string>()
        {
            Title = "Reset admin account",
            Content = "Are you sure you want to reset the admin account? Administrator will be named 'Administrator' with password: 'Admin123'. This will shutdown ECM Host.",
            PrimaryAction = "Reset",
            PrimaryActionEnabled = true,
            SecondaryAction = "Cancel",
            Modal = true
        };

        IDialogReference dialog = await DialogService.ShowDialogAsync<MessageBoxDialog, string>(parameters);
        DialogResult? dialogResult = await dialog.Result;

        if (dialogResult.Cancelled)
        {
            return;
        }

        isResetInProgress = true;
        _ = PerformResetAsync(IdentityControl!.ResetCreateAdminAsync);
    }

    /// <summary>
    /// Follows the same confirm, flag and start sequence as the admin reset, with the security
    /// database reset as the action.
    /// </summary>
    private async Task OnResetSecurityDatabaseClicked(MouseEventArgs args)
    {
        var parameters = new DialogParameters<string>()
        {
            Title = "Reset the identity and security databases",
            Content = "Are you sure you want to reset the identity and security databases? All data in those databases will be lost. This will shutdown ECM Host.",
            PrimaryAction = "Reset",
            PrimaryActionEnabled = true,
            SecondaryAction = "Cancel",
            Modal = true
        };

        IDialogReference dialog = await DialogService.ShowDialogAsync<MessageBoxDialog, string>(parameters);
        DialogResult? dialogResult = await dialog.Result;

        if (dialogResult.Cancelled)
        {
            return;
        }

        isResetInProgress = true;
        _ = PerformResetAsync(IdentityControl!.ResetAndCreateSecurityDBAsync);
    }

    /// <summary>
    /// Bound to the button labelled as resetting all content manager data. Its dialog warns that
    /// the action cannot be undone.
    /// </summary>
    private async Task OnResetContentManagerClicked(MouseEventArgs args)
    {
        var parameters = new DialogParameters<string>()
        {
            Title = "Reset the Content Manager storage",
            Content = "Are you sure you want to remove all data in Content Manager? This action cannot be undone and will stop the ECM Host.",
            PrimaryAction = "Reset",
            PrimaryActionEnabled = true,
            SecondaryAction = "Cancel",
            Modal = true
        };

        IDialogReference dialog = await DialogService.ShowDialogAsync<MessageBoxDialog, string>(parameters);
        DialogResult? dialogResult = await dialog.Result;

        // Cancelling leaves the in-progress flag untouched and starts nothing.
        if (dialogResult.Cancelled)
        {
            return;
        }

        isResetInProgress = true;
        _ = PerformResetAsync(IdentityControl!.ResetContentManagerAsync);
    }
}
