/*
 * Shows one identity user's details and gives administrators actions on that account: edit, lock,
 * unlock, change password, email confirmation and delete. The base data fetcher calls
 * GetDataBackgroundAsync to load the user named by the UserID parameter. BuildRenderTree reads the
 * current snapshot to choose between a progress bar, nothing at all, or a toolbar followed by a
 * column of labels. Refresh is tied to two event sources registered in SetDataFetcherOptionsAsync.
 * A confirmed change is followed by a refetch through ManualRefreshDataAsync, while delete turns
 * automatic refresh off before removing the user and navigating away. Each of the six action
 * buttons carries the "Admin" policy.
 */
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Users.Dialogs;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Identity;

namespace ZALNOTOR.UI.Components.Components.Users
{
    /// <summary>
    /// Takes loading state, snapshot access, automatic refresh and LifetimeCancellationToken from
    /// the base data fetcher, typed to IdentityUserDTO so GetDataSnapshot hands back the loaded
    /// user; the handlers and the renderer treat a null snapshot as no user to act on or show.
    /// </summary>
    public class UserDetailComponent : DataFetcherComponent<IdentityUserDTO>
    {
        readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
        readonly IEnumerable<IdentityUserDTO> SelectedItems =Array.Empty<IdentityUserDTO>();
        [Inject]
        IIdentityEventsService IdentityEventsService { get; set; }
        [Inject]
        IIdentityInformationService IdentityInformationService { get; set; }
        [Inject]
        CEGlobalState CEGlobalState { get; set; }

        [Inject]
        IDialogService DialogService { get; set; }
        [Inject]
        public required IEliteNavigationService eliteNavigationService { get; set; }
        [Inject]
        NavigationManager Navigation { get; set; }

        [Inject]
        private IUserDialogFactory UserDialogFactory { get; set; }
        /// <summary>
        /// Read during rendering only, where SignIn.RequireConfirmedEmail decides together with the
        /// user's EmailConfirmed flag whether the Confirm Email button is enabled.
        /// </summary>
        [Inject]
        IOptions<IdentityOptions> IdentityOptions { get; set; }
        /// <summary>
        /// Passed unchanged to the identity service for the fetch, the delete and both lock
        /// toggles; nothing here checks it for null, so the outcome for a missing ID rests with
        /// that service.
        /// </summary>
        [Parameter]
        public string? UserID { get; set; }
        /// <summary>
        /// Returns whatever the identity service yields for UserID, including null; a null result
        /// makes BuildRenderTree draw nothing once loading has finished.
        /// </summary>
        protected override async Task<IdentityUserDTO?> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            var data = await IdentityInformationService.GetIdentityUserOrDefaultAsync(UserID);

            return data;
        }
        /// <summary>
        /// Registers the events that make the base class refetch on its own; the handlers below
        /// call ManualRefreshDataAsync only for changes made from this page.
        /// </summary>
        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // Assigning a new array replaces any refresh events already in options rather than
            // adding to them, so these two sources are the only automatic triggers set by this
            // override.
            options.AutomaticRefreshEvents = [ 
                CreateRefreshEvent(CEGlobalState),
                CreateRefreshEvent(IdentityEventsService),
                ];
            return base.SetDataFetcherOptionsAsync(options);
        }
        /// <summary>
        /// Asks for confirmation first; a cancelled dialog leaves the user, the refresh state and
        /// the current page untouched.
        /// </summary>
        async Task DeleteUser()
        {
            DialogParameters parameters = new DialogParameters()
            {
                Title = $"Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this user?"), parameters);

            var result = await dialog.Result;
            if (!result.Cancelled)
            {

                // Automatic refresh is switched off before the delete, so a refresh raised by
                // either registered source during or after the removal does not try to reload a
                // user that no longer exists while the page is leaving.
                await base.SetAutomaticRefreshAsync(false);
                await IdentityInformationService.DeleteUserAsync(UserID);
                // Leaves the detail page for the Users list once the delete call has returned; the
                // null-forgiving operator only quiets nullability and adds no check.
                Navigation.NavigateTo(eliteNavigationService!.GetAreaList("Users"));
            } 
        }
        /// <summary>
        /// Opens the edit dialog for the loaded user's Id taken from the snapshot rather than
        /// UserID, and returns quietly when nothing has been loaded yet.
        /// </summary>
        async Task EditUser()
        {
            var data = GetDataSnapshot();
            if (data == null) return;

            // Passing LifetimeCancellationToken ties the dialog's work to this component's
            // lifetime.
            var result = await UserDialogFactory.OpenEditDialogAsync(data.Id, LifetimeCancellationToken);
            if (result.Cancelled)
            {
                return;
            } else
            {
                var selectedUsersId = SelectedItems.Select(d => d.Id).ToArray();
                // Refetches after a confirmed edit so the labels and the lock buttons show the
                // saved values; a cancelled dialog skips the refetch.
                await ManualRefreshDataAsync();

            }
           
        }

        /// <summary>
        /// Unlocks the account after confirmation and refetches, so the Lock button comes back and
        /// the Unlock button hides on the next render.
        /// </summary>
        async Task ClearLock()
        {
            DialogParameters parameters = new DialogParameters()
            {
                Title = $"Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            var data = GetDataSnapshot();
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Unlock account?"), parameters);

            var result = await dialog.Result;

            if (!result.Cancelled)
            {

                // Passing false asks the service to clear the lock; the same call with true in
                // SetLock sets it.
                await IdentityInformationService.ToggleUserLockAsync(UserID!, false);
                await ManualRefreshDataAsync();
            }
        }
        /// <summary>
        /// Mirrors ClearLock with the opposite flag: confirm, call ToggleUserLockAsync with true,
        /// then refetch so the visible button flips.
        /// </summary>
        async Task SetLock()
        {
            DialogParameters parameters = new DialogParameters()
            {
                Title = $"Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            var data = GetDataSnapshot();
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Lock account?"), parameters);

            var result = await dialog.Result;
            if (!result.Cancelled)
            {

                await IdentityInformationService.ToggleUserLockAsync(UserID!, true);
                await ManualRefreshDataAsync();
            }
        }
        /// <summary>
        /// Unlike EditUser, a missing snapshot here throws ArgumentNullException with the parameter
        /// name "currentUser" instead of returning quietly.
        /// </summary>
        async Task EditPassword()
        {
            var data = GetDataSnapshot();
            ArgumentNullException.ThrowIfNull(data, "currentUser");

            var result = await UserDialogFactory.OpenEditPasswordDialogAsync(data.Id, LifetimeCancellationToken);
            if (result.Cancelled)
            {
                return;
            }
            else
            {

                var selectedUsersId = SelectedItems.Select(d => d.Id).ToArray();

                // Refetches only when the password dialog was confirmed; a cancelled dialog
                // returns before this point.
                await ManualRefreshDataAsync();
            }
        }

        /// <summary>
        /// Does nothing when no user is loaded; otherwise it navigates to the registration
        /// confirmation page with the user's email in the query string.
        /// </summary>
        void GoToConfirmation()
        {
            var data = GetDataSnapshot();
            if(data!=null)
                Navigation.NavigateTo("/Account/RegisterConfirmation?email=" + Uri.EscapeDataString(data.Email ?? string.Empty));
        }

        /// <summary>
        /// The integer given to each builder call is a fixed sequence number the renderer uses to
        /// match output between renders, so each number must stay tied to its place in this method.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The snapshot is read once, so the toolbar and every label in this render come from
            // the same user object even if a refresh lands meanwhile.
            var _data = GetDataSnapshot();
            // Loading takes priority: while a fetch runs only the progress bar shows, even when an
            // older snapshot exists; when loading is over and the snapshot is null, nothing is
            // rendered.
            if (IsLoading)
            {
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentProgress>(0);
                __builder.AddComponentParameter(1, "Visible", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true)));
                __builder.CloseComponent();
            }
            else if (_data != null)
            {
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentToolbar>(2);
                __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.ButtonsAutomaticRefresh>(4);
                    // Passing this component as the only refresher lets the refresh buttons switch
                    // this page's automatic refresh on and off and trigger its refetch.
                    __builder2.AddComponentParameter(5, "AutomaticRefreshers", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ZenroRo.FluentUI.Common.IAutomaticRefresh[]>(new ZenroRo.FluentUI.Common.IAutomaticRefresh[] { this })));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(6, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(7);
                    __builder2.AddComponentParameter(8, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(9, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, EditUser))));
                    __builder2.AddComponentParameter(10, "IconStart", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>((Microsoft.FluentUI.AspNetCore.Components.Icon)(new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Edit()))));
                    __builder2.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(12, "Edit User");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(13, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(14);
                    __builder2.AddComponentParameter(15, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(16, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearLock))));
                    __builder2.AddComponentParameter(17, "IconStart", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>((Microsoft.FluentUI.AspNetCore.Components.Icon)(new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.LockOpen()))));
                    // The Unlock button is hidden when LockoutEnabled is false, and the Lock
                    // button below is hidden when it is true, so exactly one of the pair shows;
                    // for example LockoutEnabled true shows Unlock Account and hides Lock Account.
                    __builder2.AddComponentParameter(18, "hidden", (object?)(!_data.LockoutEnabled));
                    __builder2.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(20, "Unlock Account");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(21, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(22);
                    __builder2.AddComponentParameter(23, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(24, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SetLock))));
                    __builder2.AddComponentParameter(25, "IconStart", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>((Microsoft.FluentUI.AspNetCore.Components.Icon)(new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.LockClosed()))));
                    __builder2.AddComponentParameter(26, "hidden", (object?)(_data.LockoutEnabled));
                    __builder2.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(28, "Lock Account");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(29, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(30);
                    __builder2.AddComponentParameter(31, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(32, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, EditPassword))));
                    __builder2.AddComponentParameter(33, "IconStart", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>((Microsoft.FluentUI.AspNetCore.Components.Icon)(new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.TextAsterisk()))));
                    __builder2.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(35, "Change Password");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(36, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(37);
                    __builder2.AddComponentParameter(38, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(39, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, GoToConfirmation))));
                    // Disabled when the email is already confirmed or the options do not require a
                    // confirmed email; for example RequireConfirmedEmail false disables it for
                    // every user, while true with EmailConfirmed false enables it.
                    __builder2.AddComponentParameter(40, "Disabled", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(_data.EmailConfirmed || !IdentityOptions.Value.SignIn.RequireConfirmedEmail)));
                    __builder2.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(42, "Confirm Email");
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(43, "\r\n        ");
                    __builder2.OpenComponent<ZenroRo.FluentUI.Common.FluentSecureButton>(44);
                    __builder2.AddComponentParameter(45, "Policy", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Admin")));
                    __builder2.AddComponentParameter(46, "OnClick", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DeleteUser))));
                    __builder2.AddComponentParameter(47, "IconStart", (object?)(Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>((Microsoft.FluentUI.AspNetCore.Components.Icon)(new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Delete()))));
                    __builder2.AddAttribute(48, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.AddContent(49, "Delete");
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(50, "\r\n    ");
                // Each detail line is a label with a fixed caption followed by one property of the
                // snapshot; null properties such as a missing phone number add no text after the
                // caption.
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(51);
                __builder.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(53, "User ID: ");
                    __builder2.AddContent(54, _data.Id);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(55, "\r\n    ");
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(56);
                __builder.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(58, "Name: ");
                    __builder2.AddContent(59, _data.UserName);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(60, "\r\n    ");
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(61);
                __builder.AddAttribute(62, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(63, "Email: ");
                    __builder2.AddContent(64, _data.Email);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(65, "\r\n    ");
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(66);
                __builder.AddAttribute(67, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(68, "Email Confirmed: ");
                    // Boolean values are rendered through their text form, so this line reads
                    // "Email Confirmed: True" or "Email Confirmed: False".
                    __builder2.AddContent(69, _data.EmailConfirmed);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(70, "\r\n    ");
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(71);
                __builder.AddAttribute(72, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(73, "Phone: ");
                    __builder2.AddContent(74, _data.PhoneNumber);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(75, "\r\n    ");
                __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(76);
                __builder.AddAttribute(77, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(78, "Locked: ");
                    // Shows the same LockoutEnabled flag that picks which of the Lock and Unlock
                    // buttons is visible, so the label and the toolbar always agree within one
                    // render.
                    __builder2.AddContent(79, _data.LockoutEnabled);
                }
                ));
                __builder.CloseComponent();
            }
        }
    }
}
