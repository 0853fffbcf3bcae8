/*
 * Lets the user choose devices to receive a design collection, then navigates to the publish pages
 * for that selection. OnParametersSetAsync loads the collection and its design. After the first
 * render, the component walks the collection's chain of base collections to find devices still
 * running an earlier version. It then preselects either the DeviceUUIDs parameter or those devices
 * in the two captured device lists. The two lists split devices by whether their resolution
 * matches the collection's, and their selection callbacks are merged into selectedDeviceUUIDs,
 * which drives the publish button's enabled state and the navigation target.
 */
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Controls;
using ZALNOTOR.UI.Components.Components.Devices;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.Extensions.Options;
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.FluentUI.Common;
using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Collections;

public class CollectionPublish : ComponentBase
{
    /// <summary>
    /// Passed unchanged to TaskLoadingMessageBar on every render.
    /// </summary>
    readonly Task RemoteTask;
    readonly BackgroundProgressDTOs BackgroundProgressDTOs;

    [Inject]
    private IDeviceServiceV2 DeviceServiceV2 { get; set; } = null!;

    [Inject]
    private IRemoteServiceV2 RemoteService { get; set; } = null!;

    [Inject]
    private IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; } = null!;

    [Inject]
    private IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; } = null!;

    [Inject]
    private IEliteNavigationService EliteNavigationService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Parameter]
    public required string DesignCollectionUUID { get; set; }

    [Parameter]
    public ValueList<string> DeviceUUIDs { get; set; }


    /// <summary>
    /// Loaded on each parameter set; its DesignCollectionResolution decides which list a device
    /// appears in and which earlier-version devices qualify.
    /// </summary>
    DesignCollectionDTOV2 DesignCollectionDTOV2 { get; set; }

    DesignDTOV2 DesignDTOV2 { get; set; }

    /// <summary>
    /// Current merged selection; an empty array keeps the publish button disabled.
    /// </summary>
    string[] selectedDeviceUUIDs = [];
    /// <summary>
    /// Devices whose current collection is an ancestor of this one and whose resolution matches,
    /// computed once after the first render.
    /// </summary>
    string[] devicesWithPreviousDesignVersions = [];

    /// <summary>
    /// Both fetches rerun whenever parameters change, so the resolution filters in BuildRenderTree
    /// follow the current DesignCollectionUUID.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        DesignCollectionDTOV2 = await DesignCollectionServiceV2.GetDesignCollectionAsync(DesignCollectionUUID);
        DesignDTOV2 = await DesignCollectionEditorServiceV2.GetDesignAsync(DesignCollectionUUID);

        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Preselection runs here rather than in OnParametersSetAsync because the DisplayDeviceList
    /// references are only captured once the first render has completed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            devicesWithPreviousDesignVersions = await GetDeviceUUIDsWithPreviousVersionsAsync(DesignCollectionUUID);
            // An explicit, non-empty DeviceUUIDs parameter takes precedence; a null or empty one
            // falls back to the earlier-version devices.
            if (DeviceUUIDs != null && DeviceUUIDs.Any())
                selectedDeviceUUIDs = DeviceUUIDs.ToArray();
            else
                selectedDeviceUUIDs = devicesWithPreviousDesignVersions.ToArray();
            
            // Both lists are given the whole selection rather than a split by resolution.
            DisplayDeviceList.SetSelectedItems(selectedDeviceUUIDs);
            WrongDisplayDeviceList.SetSelectedItems(selectedDeviceUUIDs);
            // Rerenders so the publish button's Disabled state reflects the selection set after
            // the first render.
            InvokeAsync(StateHasChanged);
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    string[] fittingSelection = [];
    string[] nonFittingSelection = [];

    /// <summary>
    /// Each list reports its whole selection, so the selection is the union of the two lists' latest
    /// reports.
    /// </summary>
    void HandleSelectedDevicesChanged(string[] uuids, bool fitting)
    {
        // Keeps each list's last report separately so a change in one list does not discard the
        // other's choices.
        if (fitting) fittingSelection = uuids; else nonFittingSelection = uuids;
        // Union also drops duplicates, for example fitting [a, b] and non-fitting [b, c] give [a,
        // b, c].
        selectedDeviceUUIDs = fittingSelection.Union(nonFittingSelection).ToArray();
        StateHasChanged();
    }

    /// <summary>
    /// Builds both targets from the current collection UUID and the merged device selection.
    /// </summary>
    void PublishDesignToDevices(MouseEventArgs mouseEventArgs)
    {
        NavigationManager.NavigateTo(EliteNavigationService.GetDesignPublish(DesignCollectionUUID, selectedDeviceUUIDs.ToArray()));
        NavigationManager.NavigateTo(EliteNavigationService.GetDesignPublishJobList(DesignCollectionUUID, selectedDeviceUUIDs.ToArray()));
    }

    /// <summary>
    /// Assigned by the reference captures in BuildRenderTree; null until the first render.
    /// </summary>
    DisplayDeviceList? DisplayDeviceList;
    DisplayDeviceList? WrongDisplayDeviceList;

    /// <summary>
    /// Replaces the selection with the earlier-version devices; those all match the collection's
    /// resolution, so they belong to the fitting list.
    /// </summary>
    void SelectAllDevicesWithPreviousDesigns(MouseEventArgs mouseEventArgs)
    {
        if (DisplayDeviceList is not null)
        {
            DisplayDeviceList.SetSelectedItems(devicesWithPreviousDesignVersions);
            // The spread copies the ids into a new array for the selection.
            selectedDeviceUUIDs = [.. devicesWithPreviousDesignVersions];
        }
        // Clears the non-fitting list, since none of the earlier-version devices can appear there.
        WrongDisplayDeviceList?.SetSelectedItems([]);
    }

    /// <summary>
    /// Follows DesignCollectionBasedOnCollectionUUID links from designUUID upward, collecting every
    /// ancestor but not the starting collection. Devices are then kept only if their current
    /// collection is one of those ancestors and their resolution matches DesignCollectionDTOV2,
    /// which must already be loaded. Example: if C is based on B and B on A, the ancestors are [B,
    /// A]; a matching-resolution device on A is returned, while one on C is not.
    /// </summary>
    private async Task<string[]> GetDeviceUUIDsWithPreviousVersionsAsync(string designUUID, CancellationToken cancellationToken = default)
    {
        var ancestors = new List<string>();

        string? currentDesignUUID = designUUID;

        while (currentDesignUUID != null)
        {
            var design = await DesignCollectionServiceV2.GetDesignCollectionAsync(currentDesignUUID);

            // A collection with no base ends the walk; the starting collection itself is never
            // added.
            if (design.DesignCollectionBasedOnCollectionUUID == null)
                break;

            ancestors.Add(design.DesignCollectionBasedOnCollectionUUID);
            currentDesignUUID = design.DesignCollectionBasedOnCollectionUUID;
        }

        // The cancellation token is only used for this device fetch.
        var devices = await DeviceServiceV2.GetDevicesAsync(cancellationToken);

        // A set gives constant-time membership checks while filtering the device list.
        var map = ancestors.ToHashSet();

        return devices
            .Where(x => map.Contains(x.DesignCollectionUUID))
            .Where(d => d.Resolution == DesignCollectionDTOV2.DesignCollectionResolution)
            .Select(x => x.DeviceUUID)
            .ToArray();
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff each frame against the previous
    /// one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentToolbar>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<FluentSecureButton>(2);
            // Publishing is disabled while no device is selected in either list.
            toolbar.AddComponentParameter(3, "Disabled", !selectedDeviceUUIDs.Any());
            toolbar.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PublishDesignToDevices));
            toolbar.AddComponentParameter(5, "IconStart", (Icon)new Icons.Regular.Size20.ArrowUpload());
            toolbar.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(7, "Publish To Selected Devices")));
            toolbar.CloseComponent();

            toolbar.OpenComponent<FluentSecureButton>(8);
            toolbar.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAllDevicesWithPreviousDesigns));
            toolbar.AddComponentParameter(10, "IconStart", (Icon)new Icons.Regular.Size20.SelectObject());
            toolbar.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "Select Devices With Previous Design Versions")));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<TaskLoadingMessageBar>(13);
        builder.AddComponentParameter(14, "RemoteTask", RemoteTask);
        builder.AddComponentParameter(15, "BackgroundProgressDTOs", BackgroundProgressDTOs);
        builder.CloseComponent();

        builder.OpenComponent<FluentGrid>(16);
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<FluentGridItem>(18);
            grid.AddComponentParameter(19, "xs", (int?)12);
            grid.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentLabel>(21);
                item.AddComponentParameter(22, "Typo", Typography.Header);
                item.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, "Fitting Devices")));
                item.CloseComponent();

                item.OpenComponent<DisplayDeviceList>(25);
                // The flag tells HandleSelectedDevicesChanged which list's selection this report
                // replaces.
                item.AddComponentParameter(26, "OnSelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, uuids => HandleSelectedDevicesChanged(uuids, true)));
                item.AddComponentParameter(27, "ShowToolBar", false);
                // Shows only devices whose resolution equals the collection's; the second list
                // uses the opposite test, so each device appears in exactly one list.
                item.AddComponentParameter(28, "FilterDevices", new Func<DeviceDTOV2, bool>(x => x.Resolution == DesignCollectionDTOV2.DesignCollectionResolution));
                // Stores the instance so OnAfterRenderAsync and the select button can set its
                // selection directly.
                item.AddComponentReferenceCapture(29, value => DisplayDeviceList = (DisplayDeviceList)value);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(30);
            grid.AddComponentParameter(31, "Justify", (JustifyContent?)JustifyContent.Center);
            grid.AddComponentParameter(32, "xs", (int?)12);
            grid.AddAttribute(33, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentIcon<Icons.Regular.Size48.ArrowUp>>(34);
                item.AddComponentParameter(35, "Value", new Icons.Regular.Size48.ArrowUp());
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(36);
            grid.AddComponentParameter(37, "Justify", (JustifyContent?)JustifyContent.Center);
            grid.AddComponentParameter(38, "xs", (int?)12);
            grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(40, "div");

                item.OpenComponent<FluentLabel>(41);
                item.AddComponentParameter(42, "Alignment", (HorizontalAlignment?)HorizontalAlignment.Center);
                item.AddAttribute(43, "ChildContent", (RenderFragment)(label =>
                    label.AddContent(44, DesignCollectionDTOV2?.DesignCollectionName + " (" + DesignCollectionDTOV2?.DesignCollectionCode + ")")));
                item.CloseComponent();

                item.OpenComponent<DesignViewerComponent>(45);
                item.AddComponentParameter(46, "Design", DesignDTOV2);
                // The design is shown as a preview only, with selection turned off.
                item.AddComponentParameter(47, "EnableSelection", false);
                item.CloseComponent();

                item.CloseElement();
            }));
            grid.CloseComponent();

            grid.OpenComponent<FluentGridItem>(48);
            grid.AddComponentParameter(49, "xs", (int?)12);
            grid.AddAttribute(50, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FluentLabel>(51);
                item.AddComponentParameter(52, "Typo", Typography.Header);
                item.AddAttribute(53, "ChildContent", (RenderFragment)(label => label.AddContent(54, "Non-fitting Devices")));
                item.CloseComponent();

                item.OpenComponent<DisplayDeviceList>(55);
                // Reports from this list update only the non-fitting half of the merged selection.
                item.AddComponentParameter(56, "OnSelectedItemsChanged", EventCallback.Factory.Create<string[]>(this, uuids => HandleSelectedDevicesChanged(uuids, false)));
                item.AddComponentParameter(57, "ShowToolBar", false);
                item.AddComponentParameter(58, "FilterDevices", new Func<DeviceDTOV2, bool>(x => x.Resolution != DesignCollectionDTOV2.DesignCollectionResolution));
                // Captured so the select button can clear this list's selection.
                item.AddComponentReferenceCapture(59, value => WrongDisplayDeviceList = (DisplayDeviceList)value);
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
