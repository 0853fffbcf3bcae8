/*
 * Shows the devices for a quick-setup wizard step as a paginated grid, sorted by name, with an
 * Edit button and a detail link on each row. GetDataBackgroundAsync loads devices from the device
 * service, keeps only those in DeviceUUIDFilter when one is set, and wraps each in
 * DeviceListWrapper. BuildRenderTree reads the latest snapshot from the base data fetcher.
 * SelectedItems is shared between loading and DeleteDevice, and each load trims it to devices that
 * still exist. CEGlobalState and the device service are registered as automatic refresh events,
 * and a successful edit starts a manual refresh.
 */
using ZenroRo.FluentUI.Common;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Devices.Dialogs;

namespace ZALNOTOR.UI.Components.Components.QuickSetupWizard;

public class EditDeviceStep : DataFetcherComponent<ValueList<EditDeviceStep.DeviceListWrapper>>
{
    /// <summary>
    /// Grid rows hold the device in main, and both the row key and selection matching use
    /// main.DeviceUUID.
    /// </summary>
    public record DeviceListWrapper(DeviceDTOV2 main)
    {

    }
    [Inject] private CEGlobalState CEGlobalState { get; set; } = null!;
    [Inject] private IEliteNavigationService _eliteNavigationService { get; set; } = null!;
    [Inject] private IDeviceServiceV2 deviceService { get; set; } = null!;

    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IDeviceDialogFactory DeviceDialogFactory { get; set; } = null!;

    [Parameter]
    public string[]? DeviceUUIDFilter { get; set; } = null;


    /// <summary>
    /// The grid and the paginator both take this instance, so they page through the same state; at
    /// 150 rows per page, 320 devices make three pages.
    /// </summary>
    readonly PaginationState pagination = new PaginationState { ItemsPerPage = 150 };
    /// <summary>
    /// Replaced on every load, so it only ever refers to wrapper instances from the most recent
    /// data.
    /// </summary>
    private IEnumerable<DeviceListWrapper> SelectedItems = Array.Empty<DeviceListWrapper>();
    private GridSort<DeviceListWrapper> sortMaker<U>(Expression<Func<DeviceListWrapper, U?>> expression) => GridSort<DeviceListWrapper>.ByAscending(expression);

    protected override void OnInitialized()
    {
        base.OnInitialized();
    }

    /// <summary>
    /// Asks for confirmation in a modal dialog and, unless it is cancelled, removes every selected
    /// device by UUID in one call.
    /// </summary>
    private async Task DeleteDevice()
    {
        DialogParameters parameters = new DialogParameters()
        {
            Title = "Confirmation",
            PrimaryAction = "OK",
            SecondaryAction = "Cancel",
            TrapFocus = true,
            Modal = true,
            PreventScroll = true
        };
        ConfirmModel model = new ConfirmModel("Are you sure you want to delete this device?");
        IDialogReference result = await DialogService.ShowDialogAsync<ConfirmDialog>(model, parameters);
        DialogResult dialogResult = await result.Result;
        if (dialogResult.Cancelled == false)
        {
            string[] UUIDs = SelectedItems.Select(d => d.main.DeviceUUID).ToArray();
            await deviceService.RemoveDevicesAsync(UUIDs, CancellationToken.None);
        }
    }

    /// <summary>
    /// With a null filter every device is kept, while an empty filter array keeps none; a filter of
    /// ["A"] over devices A and B leaves only A.
    /// </summary>
    protected override async Task<ValueList<DeviceListWrapper>?> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        DeviceDTOV2[] devices = await deviceService.GetDevicesAsync(CancellationToken.None);
        if (DeviceUUIDFilter is not null)
        {
            devices = devices.Where(x => DeviceUUIDFilter.Contains(x.DeviceUUID)).ToArray();
        }

        DeviceListWrapper[] deviceWrapper = devices.Select(d => new DeviceListWrapper(d)).ToArray();

        // Selection is matched by UUID against the newly built wrappers; if A and C were selected
        // and the reload returns A and B, only the new A wrapper stays selected.
        var map = SelectedItems.Select(x => x.main.DeviceUUID).ToHashSet();
        SelectedItems = deviceWrapper.Where(x => map.Contains(x.main.DeviceUUID)).ToArray();
        return deviceWrapper;
    }

    protected override Task<DataFetcherComponent<ValueList<DeviceListWrapper>>.DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherComponent<ValueList<DeviceListWrapper>>.DataFetcherOptions options)
    {
        // The default value is an empty list rather than null.
        options.DefaultValue = new();
        options.AutomaticRefreshEvents = new DataFetcherRefreshEvent[]
        {
            CreateRefreshEvent(CEGlobalState),
            CreateRefreshEvent(deviceService),
        };

        return base.SetDataFetcherOptionsAsync(options);
    }

    /// <summary>
    /// A refresh is triggered only when the dialog returns a result that is not cancelled and
    /// carries data.
    /// </summary>
    private async Task EditDevice(DeviceDTOV2 Item)
    {
        CEDialogResult<DeviceDTOV2> result = await DeviceDialogFactory.OpenEditDialogAsync(Item.DeviceUUID, CancellationToken.None);
        if (result is not null && result.Data is not null && result.Cancelled == false)
        {
            DeviceDTOV2 data = result.Data;
            // The refresh is dispatched through InvokeAsync and not awaited, so this handler
            // returns right away.
            _ = InvokeAsync(ManualRefreshDataAsync);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants because Blazor diffs render trees by them, so each must
    /// stay unique and tied to its source position when editing this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ECMErrorBoundary>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            ValueList<DeviceListWrapper>? snapshot = GetDataSnapshot();
            // When there is no snapshot yet, the grid receives null Items.
            IQueryable<DeviceListWrapper>? items = snapshot is null ? null : snapshot.AsQueryable();

            content.OpenComponent<FluentDataGrid<DeviceListWrapper>>(2);
            // Keying rows by DeviceUUID lets the grid keep row identity across reloads that create
            // new wrappers.
            content.AddComponentParameter(3, "ItemKey", (Func<DeviceListWrapper, object>)(i => i.main.DeviceUUID));
            content.AddComponentParameter(4, "Loading", IsLoading);
            content.AddComponentParameter(5, "Items", items);
            content.AddComponentParameter(6, "Pagination", pagination);
            content.AddComponentParameter(7, "ResizableColumns", true);
            content.AddAttribute(8, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<TemplateColumn<DeviceListWrapper>>(9);
                columns.AddComponentParameter(10, "Width", "6%");
                columns.AddComponentParameter(11, "Align", Align.Center);
                columns.AddComponentParameter(12, "ChildContent", (RenderFragment<DeviceListWrapper>)(context => cell =>
                {
                    cell.OpenComponent<FluentButton>(13);
                    cell.AddComponentParameter(14, "Appearance", (Appearance?)Appearance.Accent);
                    // Each row's button captures that row's device, so Edit opens the dialog for
                    // the clicked device only.
                    cell.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, x => EditDevice(context.main)));
                    cell.AddAttribute(16, "ChildContent", (RenderFragment)(label => label.AddContent(17, "Edit")));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<TemplateColumn<DeviceListWrapper>>(19);
                columns.AddComponentParameter(20, "Sortable", (bool?)true);
                columns.AddComponentParameter(21, "IsDefaultSortColumn", true);
                columns.AddComponentParameter(22, "Title", "Name");
                columns.AddComponentParameter(23, "ChildContent", (RenderFragment<DeviceListWrapper>)(context => cell =>
                {
                    cell.OpenComponent<FluentSecureAnchor>(24);
                    cell.AddComponentParameter(25, "Policy", "Read access for device screens");
                    cell.AddComponentParameter(26, "Target", "_blank");
                    // The link points to the Displays area details for this device and opens in a
                    // new tab under the named read policy.
                    cell.AddComponentParameter(27, "Href", ((IAreaNavigationService)_eliteNavigationService).GetAreaDetails("Displays", context.main.DeviceUUID));
                    cell.AddComponentParameter(28, "Appearance", (Appearance?)Appearance.Hypertext);
                    cell.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, context.main.DeviceName)));
                    cell.CloseComponent();
                }));
                // The Name column is the default sort and sorts ascending on DeviceName.
                columns.AddComponentParameter(31, "SortBy", sortMaker(x => x.main.DeviceName));
                columns.CloseComponent();
            }));
            content.CloseComponent();

            // The paginator is bound to the same pagination state as the grid, so changing pages
            // here changes the grid's rows.
            content.OpenComponent<FluentPaginator>(32);
            content.AddComponentParameter(33, "State", pagination);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
