/*
 * Shows device groups in a paged grid with text filters on name, code and notes, a marker on newly
 * appeared groups and a color swatch, all built in code rather than markup. Groups load only after
 * the first interactive render. They reload whenever the group service raises its change event,
 * which is subscribed in OnInitializedAsync and removed in Dispose. Each load rebuilds the
 * wrappers, carries the new marker forward and remaps the selection by UUID. FilteredItems reads
 * the three filter strings live, so each keystroke in a search box re-renders the grid with a
 * narrower list.
 */
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    [InteractiveServerMode]
    public class DeviceGroupsSmallList : ComponentBase, IDisposable
    {
        /// <summary>
        /// When set, only groups whose UUID appears here are shown. Null shows every group; an
        /// empty array shows none, because Contains never matches.
        /// </summary>
        [Parameter] public string[] DeviceGroupUUIDFilter { get; set; }

        [Inject] private IDeviceGroupServiceV2 DeviceGroupService { get; set; }
        [Inject] private IEliteNavigationService NavigationService { get; set; }
        [Inject] private IDialogService DialogService { get; set; }

        /// <summary>
        /// Replaced as a whole on each load. It starts empty so the grid can render before the
        /// first fetch finishes.
        /// </summary>
        private IReadOnlyList<DeviceGroupWrapper> DeviceGroups = Array.Empty<DeviceGroupWrapper>();
        /// <summary>
        /// Holds wrappers from the current DeviceGroups list. UpdateNewDeviceGroup remaps it by
        /// UUID, because each load replaces every wrapper instance.
        /// </summary>
        private IEnumerable<DeviceGroupWrapper> SelectedItems = Array.Empty<DeviceGroupWrapper>();

        /// <summary>
        /// The grid and the paginator at the end of BuildRenderTree receive this same instance,
        /// which keeps their page state in step.
        /// </summary>
        private readonly PaginationState pagination = new() { ItemsPerPage = 150 };

        /// <summary>
        /// Filter texts start empty because Contains with an empty string matches every value. They
        /// must not become null, since Contains(null) throws.
        /// </summary>
        private string nameFilter = string.Empty;
        private string codeFilter = string.Empty;
        private string notesFilter = string.Empty;

        /// <summary>
        /// ThenAlwaysDescending keeps its direction when the user flips the primary sort. Default
        /// groups (true sorts after false, so descending puts them first) therefore lead among
        /// equal UUIDs either way, with name as the last tie-breaker.
        /// </summary>
        private readonly GridSort<DeviceGroupWrapper> sortByUUID = GridSort<DeviceGroupWrapper>
          .ByAscending(c => c.GroupListModel.DeviceGroupUUID)
          .ThenAlwaysDescending(c => c.GroupListModel.DeviceGroupIsDefault)
          .ThenAscending(c => c.GroupListModel.DeviceGroupName);
        /// <summary>
        /// Used by the name column. It mirrors sortByUUID with name and UUID swapped.
        /// </summary>
        private readonly GridSort<DeviceGroupWrapper> sortByName = GridSort<DeviceGroupWrapper>.ByAscending(c => c.GroupListModel.DeviceGroupName)
          .ThenAlwaysDescending(c => c.GroupListModel.DeviceGroupIsDefault)
          .ThenAscending(c => c.GroupListModel.DeviceGroupUUID);

        /// <summary>
        /// Recomputed on every access from the current list and filters, so nothing is cached. All
        /// three conditions must hold, and matching ignores case under the current culture. A group
        /// whose name, notes or code is null throws here.
        /// </summary>
        private IQueryable<DeviceGroupWrapper> FilteredItems =>
            DeviceGroups.Where(x => x.GroupListModel.DeviceGroupName.Contains(nameFilter, StringComparison.CurrentCultureIgnoreCase)
                && x.GroupListModel.DeviceGroupNotes.Contains(notesFilter, StringComparison.CurrentCultureIgnoreCase)
                && x.GroupListModel.DeviceGroupCode.Contains(codeFilter, StringComparison.CurrentCultureIgnoreCase))
            .AsQueryable();

        protected override async Task OnInitializedAsync()
        {
            // Each change event from the service triggers a full reload of the list.
            this.DeviceGroupService.DeviceGroupChanged += this.HandleDeviceGroupAdded;

            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Loading waits for the first render, so the grid first shows the empty array. The
                // returned task is not awaited, and the list appears when the load's own
                // StateHasChanged runs. markNew is false, so nothing is flagged new on the initial
                // load.
                this.UpdateNewDeviceGroup(false);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// The event arguments are ignored; any change reloads the whole list.
        /// </summary>
        private async Task HandleDeviceGroupAdded(object sender, DeviceGroupChangedEventArgDTO[] eventArgs)
        {
            await this.UpdateNewDeviceGroup();
        }

        /// <summary>
        /// The new flag is computed against the visible list before replacement. A group counts as
        /// new if FilteredItems lacks its UUID, or if the matching wrapper was already new.
        /// Example: visible A(new=false) and B(new=true); the service returns A, B, C, so A stays
        /// false, B stays true and C becomes true. A group hidden by a text filter also counts as
        /// absent. Single throws if the visible list holds the same UUID twice.
        /// </summary>
        private async Task UpdateNewDeviceGroup(bool markNew = true)
        {
            var groups = await this.DeviceGroupService.GetDeviceGroupsAsync(CancellationToken.None);

            // The UUID filter is applied to the fetched data, so FilteredItems only ever sees
            // allowed groups.
            if (DeviceGroupUUIDFilter != null)
                groups = groups.Where(x => DeviceGroupUUIDFilter.Contains(x.DeviceGroupUUID)).ToArray();

            this.DeviceGroups = groups.Select(x => new DeviceGroupWrapper(x)
            {
                IsNew = markNew && (!FilteredItems?.Select(u => u.GroupListModel.DeviceGroupUUID).Contains(x.DeviceGroupUUID) == true || FilteredItems?.Where(u => u.GroupListModel.DeviceGroupUUID == x.DeviceGroupUUID).Single().IsNew == true)
            }).ToList();

            // The selection keeps only UUIDs still present after the reload. Example: selected {A,
            // X} with X deleted leaves just the new A wrapper selected.
            var temp = this.SelectedItems.Select(x => x.GroupListModel.DeviceGroupUUID).ToHashSet();
            this.SelectedItems = this.DeviceGroups.Where(x => temp.Contains(x.GroupListModel.DeviceGroupUUID)).ToArray();

            // InvokeAsync routes the re-render through the component's dispatcher, because this
            // may run from the service's event.
            await InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// The list is not refreshed here. Any refresh after deletion comes through the
        /// DeviceGroupChanged handler.
        /// </summary>
        private async Task DeleteDeviceGroups()
        {
            var parameters = new DialogParameters()
            {
                Title = "Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true,
            };

            var dialog = await this.DialogService.ShowDialogAsync<ConfirmDialog>(new ConfirmModel("Are you sure you want to delete this group?"), parameters);

            var result = await dialog.Result;

            // Sends every selected UUID in one call, and only when the dialog was not cancelled.
            if (!result.Cancelled)
                await this.DeviceGroupService.RemoveDeviceGroupsAsync(this.SelectedItems.Select(x => x.GroupListModel.DeviceGroupUUID).ToArray(), CancellationToken.None);
        }

        /// <summary>
        /// Opens the dialog with an empty DTO. The awaited result is not read here.
        /// </summary>
        private async Task CreateDeviceGroup(EventArgs e)
        {
            DeviceGroupDTOV2 model = new DeviceGroupDTOV2();
            var parameters = new DialogParameters()
            {
                Title = "Create Device Group",
                PreventScroll = true,
                PrimaryAction = "Add",
                Modal = false,
            };

            var dialog = await this.DialogService.ShowDialogAsync<DeviceGroupDialog>(model, parameters);
            var dialogResult = await dialog.Result;
        }

        private async Task EditDeviceGroup(string deviceGroupUUID)
        {
            // Fetches the full group by UUID, because the list wrappers are only what
            // GetDeviceGroupsAsync returned.
            DeviceGroupDTOV2 model = await this.DeviceGroupService.GetDeviceGroupAsync(deviceGroupUUID, CancellationToken.None);

            var parameters = new DialogParameters()
            {
                Title = "Edit Device Group",
                PreventScroll = true,
                PrimaryAction = "Ok",
                Modal = false,
            };

            var dialog = await this.DialogService.ShowDialogAsync<DeviceGroupDialog>(model, parameters);
            var dialogResult = await dialog.Result;
        }

        private void HandleDeviceGroupNameFilter(ChangeEventArgs args)
        {
            // Non-string values are ignored and leave the current filter as it was.
            if (args.Value is string value)
            {
                this.nameFilter = value;
            }
        }

        private void HandleDeviceGroupCodeFilter(ChangeEventArgs args)
        {
            if (args.Value is string value)
            {
                this.codeFilter = value;
            }
        }

        private void HandleDeviceGroupNotesFilter(ChangeEventArgs args)
        {
            if (args.Value is string value)
            {
                this.notesFilter = value;
            }
        }
        private void HandleNameClear()
        {
            // Turns a null or whitespace-only filter into empty. This keeps null away from
            // Contains; two spaces would otherwise search for two spaces while the Filtered flag
            // reports no filter.
            if (string.IsNullOrWhiteSpace(this.nameFilter))
            {
                this.nameFilter = string.Empty;
            }
        }

        private void HandleCodeClear()
        {
            if (string.IsNullOrWhiteSpace(this.codeFilter))
            {
                this.codeFilter = string.Empty;
            }
        }

        private void HandleNotesClear()
        {
            if (string.IsNullOrWhiteSpace(this.notesFilter))
            {
                this.notesFilter = string.Empty;
            }
        }

        public void Dispose()
        {
            // Unsubscribing stops the service from calling into this component after it is
            // removed.
            this.DeviceGroupService.DeviceGroupChanged -= this.HandleDeviceGroupAdded;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentDataGrid<DeviceGroupWrapper>>(0);
            // Passes the computed property's current result. Each render evaluates it again with
            // the latest filters.
            builder.AddComponentParameter(1, "Items", this.FilteredItems);
            builder.AddComponentParameter(2, "Pagination", this.pagination);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(columns =>
            {
                // Name column with link to the group details
                columns.OpenComponent<TemplateColumn<DeviceGroupWrapper>>(4);
                // Marks the column header as filtered only when the text has visible content,
                // matching what HandleNameClear normalizes.
                columns.AddComponentParameter(5, "Filtered", !string.IsNullOrWhiteSpace(this.nameFilter));
                columns.AddComponentParameter(6, "SortBy", this.sortByName);
                columns.AddComponentParameter(7, "Tooltip", true);
                columns.AddComponentParameter(8, "TooltipText", (Func<DeviceGroupWrapper, string>)(c => c.GroupListModel.DeviceGroupName));
                columns.AddComponentParameter(9, "Title", "Name");
                columns.AddComponentParameter(10, "ChildContent", (RenderFragment<DeviceGroupWrapper>)(context => cell =>
                {
                    // The icon is drawn before the link, so new groups show the marker left of
                    // their name.
                    if (context.IsNew)
                    {
                        cell.OpenComponent<FluentIcon<Icons.Regular.Size24.New>>(0);
                        cell.AddComponentParameter(1, "Value", new Icons.Regular.Size24.New());
                        cell.AddComponentParameter(2, "Color", Color.Warning);
                        cell.CloseComponent();
                    }

                    // Link rendering is gated by the named policy. Its target is the detail page
                    // of the "Groups" area for this UUID.
                    cell.OpenComponent<FluentSecureAnchor>(3);
                    cell.AddComponentParameter(4, "Appearance", Appearance.Hypertext);
                    cell.AddComponentParameter(5, "Policy", "Read access for device groups screens");
                    cell.AddComponentParameter(6, "Href", this.NavigationService.GetAreaDetails("Groups", context.GroupListModel.DeviceGroupUUID));
                    cell.AddComponentParameter(7, "ChildContent", (RenderFragment)(anchor => anchor.AddContent(0, context.GroupListModel.DeviceGroupName)));
                    cell.CloseComponent();
                }));
                // Typing updates nameFilter through oninput. A committed or cleared value is
                // assigned and then normalized, so a cleared box leaves an empty filter rather
                // than null.
                columns.AddComponentParameter(11, "ColumnOptions", this.SearchBox(
                    "Group name...",
                    this.nameFilter,
                    this.HandleDeviceGroupNameFilter,
                    value => { this.nameFilter = value; this.HandleNameClear(); },
                    () => this.nameFilter));
                columns.CloseComponent();

                // Code column
                columns.OpenComponent<TemplateColumn<DeviceGroupWrapper>>(12);
                // Same pattern as the name column, without a sort option.
                columns.AddComponentParameter(13, "Filtered", !string.IsNullOrWhiteSpace(this.codeFilter));
                columns.AddComponentParameter(14, "Title", "Code");
                columns.AddComponentParameter(15, "Tooltip", true);
                columns.AddComponentParameter(16, "TooltipText", (Func<DeviceGroupWrapper, string>)(c => c.GroupListModel.DeviceGroupCode));
                columns.AddComponentParameter(17, "ChildContent", (RenderFragment<DeviceGroupWrapper>)(context => cell =>
                {
                    cell.AddContent(0, context.GroupListModel.DeviceGroupCode);
                }));
                columns.AddComponentParameter(18, "ColumnOptions", this.SearchBox(
                    "Group code...",
                    this.codeFilter,
                    this.HandleDeviceGroupCodeFilter,
                    value => { this.codeFilter = value; this.HandleCodeClear(); },
                    () => this.codeFilter));
                columns.CloseComponent();

                // Notes column
                columns.OpenComponent<TemplateColumn<DeviceGroupWrapper>>(19);
                // Same pattern as the code column.
                columns.AddComponentParameter(20, "Filtered", !string.IsNullOrWhiteSpace(this.notesFilter));
                columns.AddComponentParameter(21, "Title", "Notes");
                columns.AddComponentParameter(22, "Tooltip", true);
                columns.AddComponentParameter(23, "TooltipText", (Func<DeviceGroupWrapper, string>)(c => c.GroupListModel.DeviceGroupNotes));
                columns.AddComponentParameter(24, "ChildContent", (RenderFragment<DeviceGroupWrapper>)(context => cell =>
                {
                    cell.AddContent(0, context.GroupListModel.DeviceGroupNotes);
                }));
                columns.AddComponentParameter(25, "ColumnOptions", this.SearchBox(
                    "Group notes...",
                    this.notesFilter,
                    this.HandleDeviceGroupNotesFilter,
                    value => { this.notesFilter = value; this.HandleNotesClear(); },
                    () => this.notesFilter));
                columns.CloseComponent();

                // Color column
                columns.OpenComponent<TemplateColumn<DeviceGroupWrapper>>(26);
                columns.AddComponentParameter(27, "Title", "Color");
                columns.AddComponentParameter(28, "ChildContent", (RenderFragment<DeviceGroupWrapper>)(context => cell =>
                {
                    cell.OpenComponent<FluentIcon<Icons.Filled.Size20.Circle>>(0);
                    cell.AddComponentParameter(1, "Value", new Icons.Filled.Size20.Circle());
                    cell.AddComponentParameter(2, "Color", Color.Custom);
                    // The stored color string serves both as the icon's custom color and as its
                    // hover title.
                    cell.AddComponentParameter(3, "CustomColor", context.GroupListModel.DeviceGroupColor);
                    cell.AddComponentParameter(4, "Title", context.GroupListModel.DeviceGroupColor);
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentPaginator>(29);
            // Shares the grid's PaginationState so page changes here move the grid.
            builder.AddComponentParameter(30, "State", this.pagination);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a search box for one column's options menu. The value and both callbacks come
        /// from the caller, so each column keeps its own filter field.
        /// </summary>
        private RenderFragment SearchBox(string placeholder, string value, Action<ChangeEventArgs> onInput, Action<string> onValueChanged, Expression<Func<string>> valueExpression) => box =>
        {
            box.OpenElement(0, "div");
            box.AddAttribute(1, "class", "search-box");
            box.OpenComponent<FluentSearch>(2);
            box.AddComponentParameter(3, "Autofocus", true);
            // Callbacks created with this as receiver make the component re-render after each
            // handler, which re-reads FilteredItems.
            box.AddComponentParameter(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
            box.AddComponentParameter(5, "Placeholder", placeholder);
            box.AddComponentParameter(6, "Value", value);
            box.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, onValueChanged));
            box.AddComponentParameter(8, "ValueExpression", valueExpression);
            box.CloseComponent();
            box.CloseElement();
        };

        /// <summary>
        /// A record, so equality compares the DTO, Selected and IsNew. Wrappers are rebuilt on
        /// every load, so code matches groups by UUID rather than by instance.
        /// </summary>
        private record DeviceGroupWrapper(DeviceGroupDTOV2 GroupListModel)
        {
            public bool Selected { get; set; }
            public bool IsNew { get; set; }
        };

        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            /// <summary>
            /// Passing false turns off prerendering. The component then renders only inside the
            /// interactive server circuit, where the first-render load runs.
            /// </summary>
            public override IComponentRenderMode Mode => new InteractiveServerRenderMode(false);
        }
    }
}
