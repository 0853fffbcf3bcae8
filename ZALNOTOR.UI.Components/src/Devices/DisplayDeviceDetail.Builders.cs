using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Devices;

/// <summary>
/// The builders the top-level render tree calls, and the state of the render closure <c>DetailFragments</c>.
/// </summary>
public partial class DisplayDeviceDetail
{
    private Dictionary<string, TimeZoneDTO> _timeZones = new Dictionary<string, TimeZoneDTO>();

    private DeviceDTOV2? _editModel;

    private static readonly RenderFragment DeviceNotesLabelContent = builder => builder.AddContent(0, "Notes:");

    /// <summary>
    /// Progress of a software update, shown by the task message bar.
    /// </summary>
    private Task BgProgress(BackgroundProgressDTOs progress)
    {
        BackgroundProgressDTOs = progress;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Hands the downloaded design collection to the browser.
    /// </summary>
    private async Task RemoteDownloadOnComplete(Task<DownloadCollectionResponseWithStreamV2> task, string fileName)
    {
        if (task.IsCompletedSuccessfully && task.Result.Stream != null)
        {
            task.Result.Stream.Seek(0, SeekOrigin.Begin);
            await InvokeAsync(() => _downloadhiddencontrol.Download(task.Result.Stream, fileName));
        }
    }

    private void BuildToolbarContent(RenderTreeBuilder builder, DeviceDTOV2 data)
    {
        builder.OpenComponent<FluentSecureButton>(6);
        builder.AddComponentParameter(7, "Policy", "Write access on device screens");
        builder.AddComponentParameter(8, "IconStart", (Icon)new Icons.Regular.Size16.Edit());
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditDevice));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b => b.AddContent(11, "Edit")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(12);
        builder.AddComponentParameter(13, "Policy", "Common Minimum Write");
        builder.AddComponentParameter(14, "IconStart", (Icon)new Icons.Regular.Size16.SlideSearch());
        builder.AddComponentParameter(15, "Loading", RemotePingDeviceStatusTask?.IsCompleted == false);
        builder.AddComponentParameter(16, "Title", "Check to see if the device is on-line and updates its status");
        builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PingDeviceStatus));
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(19, "Check Status")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(20);
        builder.AddComponentParameter(21, "Policy", "Manually send live data");
        builder.AddComponentParameter(22, "Title", "Sends weather, stock, and news data to device with a valid subscription");
        builder.AddComponentParameter(23, "IconStart", (Icon)new Icons.Regular.Size16.WeatherPartlyCloudyDay());
        builder.AddComponentParameter(24, "Disabled", data.DeviceStatus != DeviceStatusV2.Online);
        builder.AddComponentParameter(25, "Loading", RemoteSendDataTask?.IsCompleted == false);
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendData));
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(b => b.AddContent(28, "Send Data")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(29);
        builder.AddComponentParameter(30, "Policy", "Content Management Locally");
        builder.AddComponentParameter(31, "IconStart", (Icon)new Icons.Regular.Size16.FolderZip());
        builder.AddComponentParameter(32, "Disabled", data.DeviceStatus != DeviceStatusV2.Online);
        builder.AddComponentParameter(33, "Loading", RemoteDownloadTask?.IsCompleted == false);
        builder.AddComponentParameter(34, "Title", "Download active design library and save as ZIP");
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadFromDevice));
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(b => b.AddContent(37, "Download Design")));
        builder.CloseComponent();

        builder.OpenComponent<FluentSecureButton>(38);
        builder.AddComponentParameter(39, "Policy", "Publish designs to devices");
        builder.AddComponentParameter(40, "IconStart", (Icon)new Icons.Regular.Size16.ArrowUpload());
        builder.AddComponentParameter(41, "Disabled", data.DeviceStatus != DeviceStatusV2.Online || data.IsUnsupportedVersion);
        builder.AddComponentParameter(42, "Loading", RemoteUploadTask?.IsCompleted == false);
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadToDevice));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(b => b.AddContent(45, "Publish Design")));
        builder.CloseComponent();

        builder.OpenComponent<ButtonsAutomaticRefresh>(46);
        builder.AddComponentParameter(47, "AutomaticRefreshers", new IAutomaticRefresh[] { this });
        builder.CloseComponent();
    }

    private void BuildAccordionContent(RenderTreeBuilder builder, DeviceDTOV2 data)
    {
        builder.OpenComponent<FluentAccordionItem>(56);
        builder.AddComponentParameter(57, "Heading", "Advanced Features");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<FluentToolbar>(59);
            itemBuilder.AddAttribute(60, "ChildContent", (RenderFragment)new DetailFragments(this, data).BuildDeviceActions);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDeviceCardContent(RenderTreeBuilder builder, DeviceDTOV2 data) => new DetailFragments(this, data).BuildPageGrid(builder);

    private void BuildTabsContent(RenderTreeBuilder builder, DeviceDTOV2 data) => DeviceTabsTemplate(data)(builder);

    private sealed partial class DetailFragments
    {
        private static readonly Labels labels = new Labels();

        private readonly DisplayDeviceDetail owner;
        private readonly DeviceDTOV2 _data;

        private RenderFragment? maintenanceButtonContentFragment, locateMenuItemsFragment, locateMenuButtonFragment,
            locateDisabledButtonFragment, locateButtonFragment, titleTextFragment, titleFragment,
            screenshotAreaFragment, screenshotStackFragment, deviceGroupContentFragment,
            deviceGroupLinkFragment, groupCardFragment, groupBlockFragment, timeZoneActionsFragment,
            timeZoneContentFragment, timeZoneCardFragment, timeZoneColumnFragment,
            timeZoneCellFragment, subscriptionContentFragment, subscriptionColumnFragment,
            subscriptionCellFragment, locatorCodeContentFragment, locatorCodeColumnFragment,
            locatorCodeCellFragment, statusContentFragment, statusCardFragment,
            statusColumnFragment, statusCellFragment, updateButtonContentFragment,
            productContentFragment, productColumnFragment, productCellFragment,
            localNetworkTableFragment, localNetworkContentFragment, localNetworkSectionFragment,
            externalNetworkAddressFragment, externalNetworkTableFragment,
            externalNetworkContentFragment, externalNetworkSectionFragment, detailGridFragment,
            detailHalfFragment, screenshotAndInfoHalvesFragment, screenshotAndInfoGridFragment,
            resolutionTableFragment, resolutionContentFragment, resolutionSectionFragment,
            designCollectionNameFragment, designLibraryLinkFragment, designLibraryContentFragment,
            designLibrarySectionFragment, deviceNotesFragment, trailingStackFragment,
            pageSectionsFragment;
        private RenderFragment<AuthenticationState>? locateAuthorizedFragment, locateNotAuthorizedFragment, secondAuthorizedFragment,
            locateButtonForUserFragment;
        private RenderFragment? rotateMenuButtonFragment;
        private Func<MenuChangeEventArgs, Task>? onLocateMenuChanged, onRotateMenuChanged;

        internal DetailFragments(DisplayDeviceDetail component, DeviceDTOV2 data)
        {
            owner = component;
            _data = data;
        }

        /// <summary>
        /// The fixed captions of the detail view.
        /// </summary>
        private sealed class Labels
        {
            internal RenderFragment? copyCaptionFragment, replaceCaptionFragment, deleteCaptionFragment,
                rebootCaptionFragment, restartSoftwareCaptionFragment, importDesignCaptionFragment,
                deviceTimeZoneCaptionFragment, statusCaptionFragment, localNetworkCaptionFragment,
                ipCaptionFragment, macCaptionFragment, portCaptionFragment,
                resolutionCaptionFragment, designLibraryImportCaptionFragment;
            internal readonly Captions captionSet = new Captions();
        }

        private sealed class Captions
        {
            internal void CopyCaption(RenderTreeBuilder builder) => builder.AddContent(67, "Copy");
            internal void ReplaceCaption(RenderTreeBuilder builder) => builder.AddContent(75, "Replace");
            internal void DeleteCaption(RenderTreeBuilder builder) => builder.AddContent(83, "Delete");
            internal void RebootCaption(RenderTreeBuilder builder) => builder.AddContent(104, "Reboot");
            internal void RestartSoftwareCaption(RenderTreeBuilder builder) => builder.AddContent(114, "Restart Software");
            internal void ImportDesignCaption(RenderTreeBuilder builder) => builder.AddContent(189, "Import Design");
            internal void DeviceTimeZoneCaption(RenderTreeBuilder builder) => builder.AddContent(311, "Device Time Zone: ");
            internal void StatusCaption(RenderTreeBuilder builder) => builder.AddContent(405, "Status:");
            internal void LocalNetworkCaption(RenderTreeBuilder builder) => builder.AddContent(476, "Local Network:");
            internal void IpCaption(RenderTreeBuilder builder) => builder.AddContent(549, "IP:");
            internal void MacCaption(RenderTreeBuilder builder) => builder.AddContent(564, "MAC:");
            internal void PortCaption(RenderTreeBuilder builder) => builder.AddContent(574, "Port:");
            internal void ResolutionCaption(RenderTreeBuilder builder) => builder.AddContent(591, "Resolution:");
            internal void DesignLibraryImportCaption(RenderTreeBuilder builder) => builder.AddContent(659, "Import Design");
        }
    }
}
