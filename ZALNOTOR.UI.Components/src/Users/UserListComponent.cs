/*
 * Shows identity users in a paged grid as UserListModel rows and lets the user create, edit,
 * delete or export the selected rows as JSON. A column layout manager is built during
 * initialization, its saved state is loaded after the first render, and its change event triggers
 * a re-render until disposal unsubscribes. Rows come from the base DataFetcherComponent calling
 * GetDataBackgroundAsync, with the global state and identity events registered as automatic
 * refresh events. Edit and create reload manually only when their dialog is not cancelled.
 */
using ZALNOTOR.UI.Components.Components.Tasks;
using ZALNOTOR.UI.Components.Components.Users.Dialogs;

using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Users
{
    public partial class UserListComponent : DataFetcherComponent<ValueList<UserListModel>>
    {
        /// <summary>
        /// Null until OnInitializedAsync runs; Dispose and OnAfterRenderAsync dereference it with
        /// the null-forgiving operator, so both depend on initialization having happened first.
        /// </summary>
        private IColumnLayoutManager? columnLayoutManager;

        [Inject]
        private IIdentityEventsService IdentityEventsService { get; set; } = null!;

        [Inject]
        private IUserDialogFactory UserDialogFactory { get; set; } = null!;

        [Inject]
        private IIdentityInformationService IdentityInformationService { get; set; } = null!;

        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = null!;

        [Inject]
        private IDialogService DialogService { get; set; } = null!;

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; } = null!;

        [Inject]
        private IColumnLayoutManagerFactory ColumnLayoutManagerFactory { get; set; } = null!;

        [Parameter]
        public string ColumnLayoutKey { get; set; } = nameof(UserListComponent);

        [Parameter]
        public Func<ColumnDTO, ColumnDTO> ColumnLayoutTransformation { get; set; } = x => x;

        private bool IsLoading = true;

        /// <summary>
        /// Each grid page holds at most 150 rows.
        /// </summary>
        private readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };

        /// <summary>
        /// Current grid selection: export and delete act on every selected row, while edit uses
        /// only the first.
        /// </summary>
        IEnumerable<UserListModel> SelectedItems = Array.Empty<UserListModel>();

        private DownloadHidden? _downloadhiddencontrol { get; set; }
        protected override async Task OnInitializedAsync()
        {
            // The layout key and transformation are read once here, so changing those parameters
            // after initialization does not rebuild the layout.
            columnLayoutManager = ColumnLayoutManagerFactory.Create<UserListModel>(ColumnLayoutKey, ColumnLayoutTransformation);
            columnLayoutManager.SomethingChanged += ColumnLayoutManager_SomethingChanged;
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the component's dispatcher, since the layout event
        /// may be raised outside the render context.
        /// </summary>
        private Task ColumnLayoutManager_SomethingChanged(object sender, EventArgs eventArgs) => InvokeAsync(StateHasChanged);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the handler stops the manager from keeping this component alive and
                // re-rendering it after disposal.
                columnLayoutManager!.SomethingChanged -= ColumnLayoutManager_SomethingChanged;
            }

            base.Dispose(disposing);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Saved layout state is loaded once, after the first render, then a second render
                // shows the grid with that layout applied.
                await columnLayoutManager!.LoadStateAsync(LifetimeCancellationToken);

                await InvokeAsync(StateHasChanged);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task<ValueList<UserListModel>> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            // CancellationToken.None is passed, so this request ignores the token given to the
            // method; IsLoading is cleared only when the call returns without throwing.
            var tempData = await IdentityInformationService.GetIdentityUsersAsync(CancellationToken.None);
            IsLoading = false;

            // Each identity user is mapped field by field into a row model.
            return tempData.Select(x =>
            {
                return new UserListModel
                {
                    Id = x.Id,
                    UserName = x.UserName,
                    Email = x.Email,
                    EmailConfirmed = x.EmailConfirmed,
                    PhoneNumber = x.PhoneNumber,
                    LockoutEnabled = x.LockoutEnabled,
                    LockoutEnd = x.LockoutEnd,
                    AccessFailedCount = x.AccessFailedCount,
                    Roles = x.Roles
                };
            }).ToList();
        }
        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // An empty list is the value used until a fetch has produced data.
            options.DefaultValue = [];
            options.AutomaticRefreshEvents =
            [
                CreateRefreshEvent(CEGlobalState),
                CreateRefreshEvent(IdentityEventsService),
            ];

            return base.SetDataFetcherOptionsAsync(options);
        }

        public Task ButtonExportClick(MouseEventArgs mouseEventArgs)
        {
            // Only the selected rows are exported, under the name "Users"; with nothing selected
            // an empty collection is passed.
            return _downloadhiddencontrol!.DownloadObjectAsJson(SelectedItems, "Users");
        }

        private async Task DeleteUser()
        {
            DialogParameters parameters = new()
            {
                Title = $"Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            IDialogReference dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this user?"), parameters);

            DialogResult? result = await dialog.Result;
            // A dismissed dialog (null result) is treated the same as Cancel and deletes nothing.
            if (result == null || result.Cancelled)
            {
                return;
            }

            // All selected ids are deleted in one call, then the selection is emptied so no
            // removed user stays selected.
            var selectedIds = SelectedItems.Select(d => d.Id).ToArray();
            await IdentityInformationService.DeleteUsersAsync(selectedIds, CancellationToken.None);
            SelectedItems = Array.Empty<UserListModel>();
        }

        private async Task EditUser()
        {
            // With no selection or an empty id, the method does nothing.
            var selectedUser = SelectedItems.FirstOrDefault()?.Id;
            if (!string.IsNullOrEmpty(selectedUser))
            {
                // The user is fetched again by id; if it no longer exists, the edit ends without
                // opening a dialog.
                var user = await IdentityInformationService.GetIdentityUserOrDefaultAsync(selectedUser, CancellationToken.None);

                if (user == null)
                {
                    return;
                }

                var dialogResult = await UserDialogFactory.OpenEditDialogAsync(user.Id, LifetimeCancellationToken);

                if (dialogResult.Cancelled)
                {
                    return;
                }

                // The list is reloaded only after the edit dialog was confirmed.
                await ManualRefreshDataAsync(); 
            }
        }

        private async Task CreateUser()
        {
            // As with edit, a cancelled add dialog skips the reload.
            var dialogResult = await UserDialogFactory.OpenAddDialogAsync(LifetimeCancellationToken);

            if (dialogResult.Cancelled)
            {
                return;
            }
            await ManualRefreshDataAsync();
        }
    }
}
