/*
 * Shows a list of design collections that the base data fetcher loads from the design service, and
 * reloads it automatically when the global state or the design service raises a refresh event. It
 * can also open the design import job list for every device the device service returns, and it can
 * show a progress percentage that is pushed in from callbacks.
 */
#nullable enable
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Web.Tools.Paint;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Collections;

public partial class CollectionsOverview : DataFetcherComponent<ValueList<DesignCollectionDTOV2>>
{
    [Inject]
    private IDesignCollectionServiceV2 _designService { get; set; } = default!;
    [Inject]
    private IEliteNavigationService NavigationService { get; set; } = default!;
    [Inject]
    private CEGlobalState CEGlobalState { get; set; } = default!;
    [Inject]
    private IDialogService DialogService { get; set; } = default!;
    [Inject]
    private IDeviceServiceV2 DeviceService { get; set; } = default!;
    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = default!;
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    private readonly DesignCollectionDTOV2[] statsList = [];

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task<ValueList<DesignCollectionDTOV2>> GetDataBackgroundAsync(CancellationToken cancellationToken)
    {
        return await _designService.GetDesignCollectionsAsync(CancellationToken.None);
    }

    /// <summary>
    /// Null until OnProgressChanged first runs; after that it holds the last reported value.
    /// </summary>
    private int? progressPercent;
    private string? progressTitle;

    protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
    {
        // Registers both objects as refresh sources, so the base class fetches the data again
        // whenever either one signals a change.
        options.AutomaticRefreshEvents = [CreateRefreshEvent(CEGlobalState),
            CreateRefreshEvent(_designService)];

        return base.SetDataFetcherOptionsAsync(options);
    }

    private Task? RemoteImportTask;
    private async Task GoToImport()
    {
        // If no devices are returned, an empty UUID array is passed to the URL builder.
        var deviceUUIDs = (await DeviceService.GetDevicesAsync()).Select(x => x.DeviceUUID).ToArray();

        var url = NavigationService.GetDesignImportJobList(deviceUUIDs);
        // With forceLoad and replace both false, this navigates inside the running app and adds a
        // new history entry.
        Navigation.NavigateTo(url, false, false);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // On the first render only, this queues one more render through the dispatcher.
        if (firstRender)
            await InvokeAsync(StateHasChanged);
        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task OnProgressChanged(int e)
    {
        // Setting the field and calling StateHasChanged go through InvokeAsync, so both run on the
        // component's dispatcher, where rendering must happen.
        await InvokeAsync(() =>
        {
            progressPercent = e;
            StateHasChanged();
        });
    }
}
