/*
 * Lets the user choose which devices a design collection is published to. Each time parameters are
 * set, it loads the collection and its design by the same UUID. On the first render it finds the
 * devices still running an earlier collection in the collection's based-on chain. It preselects
 * either the DeviceUUIDs passed in or those devices, pushes that selection into DisplayDeviceList
 * and requests a re-render. Later, selection changes from the list or the select-all action
 * replace selectedDeviceUUIDs, and publishing navigates with a copy of that array.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Devices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Misc.BatchJob
{
    public partial class BatchJobSelector : ComponentBase
    {
        readonly Task RemoteTask;
        readonly BackgroundProgressDTOs BackgroundProgressDTOs;
        DisplayDeviceList DisplayDeviceList;
        [Inject]
        IDeviceServiceV2 DeviceServiceV2 { get; set; }

        [Inject]
        IRemoteServiceV2 RemoteService { get; set; }

        [Inject]
        IDesignCollectionServiceV2 DesignCollectionServiceV2 { get; set; }

        [Inject]
        IDesignCollectionEditorServiceV2 DesignCollectionEditorServiceV2 { get; set; }

        [Inject]
        IEliteNavigationService EliteNavigationService { get; set; }
        [Inject]
        NavigationManager NavigationManager { get; set; }


        [Parameter]
        public required string DesignCollectionUUID { get; set; }

        [Parameter]
        public ValueList<string>? DeviceUUIDs { get; set; }

        public DesignCollectionDTOV2? DesignCollectionDTOV2 { get; set; }
        public DesignDTOV2? DesignDTOV2 { get; set; }

        /// <summary>
        /// Holds the current selection that is sent on publish; it is always replaced as a whole
        /// array and never changed in place.
        /// </summary>
        string[] selectedDeviceUUIDs = Array.Empty<string>();
        /// <summary>
        /// Stays empty until the first render finishes its lookup, so the select-all action has
        /// nothing to select before then.
        /// </summary>
        string[] devicesWithPreviousDesignVersions = Array.Empty<string>();

        protected override async Task OnParametersSetAsync()
        {
            DesignCollectionDTOV2 = await DesignCollectionServiceV2.GetDesignCollectionAsync(DesignCollectionUUID);
            DesignDTOV2 = await DesignCollectionEditorServiceV2.GetDesignAsync(DesignCollectionUUID);
            await base.OnParametersSetAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                devicesWithPreviousDesignVersions = await GetDeviceUUIDsWithPreviousVersionsAsync(DesignCollectionUUID);
                // Explicit DeviceUUIDs win; for example, passing ["a"] selects only "a". A null or
                // empty list falls back to the devices on earlier versions.
                if (DeviceUUIDs != null && DeviceUUIDs.Any())
                {
                    selectedDeviceUUIDs = [.. DeviceUUIDs];
                }
                else
                {
                    selectedDeviceUUIDs = [.. devicesWithPreviousDesignVersions];
                }
                DisplayDeviceList.SetSelectedItems(selectedDeviceUUIDs);
                // The discarded task schedules StateHasChanged through InvokeAsync, so the new
                // selection is shown without waiting here.
                _ = InvokeAsync(StateHasChanged);
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        void HandleSelectedDevicesChanged(string[] uuids)
        {
            // The list's array is stored as given, and the following call re-renders so the
            // publish action sees it.
            selectedDeviceUUIDs = uuids;
            StateHasChanged();
        }

        void PublishDesignToDevices(MouseEventArgs mouseEventArgs)
        {
            NavigationManager.NavigateTo(EliteNavigationService.GetDesignPublish(DesignCollectionUUID, [.. selectedDeviceUUIDs]));
            NavigationManager.NavigateTo(EliteNavigationService.GetDesignPublishJobList(DesignCollectionUUID, [.. selectedDeviceUUIDs]));
        }

        void SelectAllDevicesWithPreviousDesigns(MouseEventArgs mouseEventArgs)
        {
            if (DisplayDeviceList != null)
            {
                // Updates the visible list and the stored selection together so they agree;
                // nothing happens while DisplayDeviceList is null.
                DisplayDeviceList.SetSelectedItems(devicesWithPreviousDesignVersions);
                selectedDeviceUUIDs = [.. devicesWithPreviousDesignVersions];
            }
        }

        /// <summary>
        /// Walks the based-on links upward. If C is based on B and B on A, ancestors becomes [B,
        /// A]; C itself is not included, so devices already on C are not returned. The loop stops
        /// at the first collection with no based-on UUID. The token reaches only the device fetch,
        /// not the collection lookups.
        /// </summary>
        async Task<string[]> GetDeviceUUIDsWithPreviousVersionsAsync(string designUUID, CancellationToken cancellationToken = default)
        {
            // Resolve full ancestor chain
            var ancestors = new List<string>();
            string? current = designUUID;

            while (current != null)
            {
                var design = await DesignCollectionServiceV2.GetDesignCollectionAsync(current);
                if (design.DesignCollectionBasedOnCollectionUUID is null) break;

                ancestors.Add(design.DesignCollectionBasedOnCollectionUUID);
                current = design.DesignCollectionBasedOnCollectionUUID;
            }

            var allDevices = await DeviceServiceV2.GetDevicesAsync(cancellationToken);

            var ancestorSet = ancestors.ToHashSet();

            // Returns the DeviceUUID of each device whose current collection is in the ancestor
            // set; a device with no collection UUID is checked as an empty string.
            return allDevices
                .Where(x => ancestorSet.Contains(x.DesignCollectionUUID ?? ""))
                .Select(x => x.DeviceUUID)
                .ToArray();
        }
    }
}
