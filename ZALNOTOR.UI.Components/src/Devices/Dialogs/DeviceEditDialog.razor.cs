/*
 * Edits an existing device in a dialog. The incoming device is copied into a separate form model
 * and validated, and on save the model's fields are applied through the device service before the
 * dialog closes with the updated device. The group options are refetched each time parameters are
 * set. Validation messages are cleared on every validation request, and that handler is detached
 * on dispose.
 */
using System;
using System.Linq;
using System.Threading;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.FluentUI.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Devices.Dialogs;
    /// <summary>
    /// Editable snapshot of a device, so form edits stay off the DTO until saved; the tags are
    /// copied into a new array.
    /// </summary>
    internal class  DeviceMutable
    {
        internal DeviceMutable(DeviceDTOV2 display)
        {
            NewName = display.DeviceName;
            NewNotes = display.DeviceNotes;
            NewCode = display.DeviceCode;
            NewGroup = display.DeviceGroupUUID;
            NewTags = display.DeviceTags.ToArray();
            SubscriptionUUID = display.OverriddenSubscriptionUUID;
            SubscriptionSource = display.SubscriptionSource;
        }

        /// <summary>
        /// Name and code must be present, or validation fails and SaveAsync stops before calling
        /// the service.
        /// </summary>
        [Required(ErrorMessage = "Name is required")]
        public string NewName { get; set; }
        [Required(ErrorMessage = "Code is required")]
        public string NewCode { get; set; }
        public string? NewGroup { get; set; }
        public string? NewNotes { get; set; }
        public ValueList<string> NewTags { get; private set; }
        public string? SubscriptionUUID { get; set; }
        /// <summary>
        /// Loaded from the device but never written back by SaveAsync.
        /// </summary>
        public SubscriptionSourceObjectDTOV2 SubscriptionSource { get; set; }
    }
    public partial class DeviceEditDialog : IDialogContentComponent<DeviceDTOV2>, IDisposable {

    [Inject]
    private IDeviceGroupServiceV2 _deviceGroupService { get; set; }
    
    [Inject]
    private IDeviceServiceV2 _deviceService { get; set; }

    [Inject] private ISubscriptionServiceV2 SubscriptionService { get; set; }

    [Parameter]
    public DeviceDTOV2 Content { get; set; }
    
    [CascadingParameter] public FluentDialog Dialog { get; set; }
    
    [SupplyParameterFromForm] private DeviceMutable Model { get; set; }
    
    private Option<string>[] validGroups = Array.Empty<Option<string>>();
    
    private EditContext editContext;
    private ValidationMessageStore messageStore;
    
    protected override async Task OnInitializedAsync()
    {
        // Model and context are built once, from Content at first initialization; a later Content
        // value does not rebuild the form.
        Model = new DeviceMutable(Content);
        editContext = new(Model);
        editContext.OnValidationRequested += HandleValidationRequested;
        messageStore = new(editContext);
        
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter set, so the group list is refetched each time rather than
        // cached.
        var groups = await _deviceGroupService.GetDeviceGroupsAsync(CancellationToken.None);
        
        validGroups = groups.Select(g => new Option<string>()
        {
            Text = g.DeviceGroupName,
            Value = g.DeviceGroupUUID
        }).ToArray();
        
        await base.OnParametersSetAsync();
    }

    private void HandleValidationRequested(object? sender, ValidationRequestedEventArgs e) => messageStore?.Clear();
    
    async Task SaveAsync()
    {
        if (!editContext.Validate())
            return;

        // The service receives a mutator instead of a new DTO. Null notes become an empty string,
        // and the other fields are copied as they are. The returned device replaces Content.
        Content = await _deviceService.UpdateDeviceAsync(Content.DeviceUUID, (x) =>
        {
            x.DeviceNotes = Model.NewNotes ?? string.Empty;
            x.DeviceCode = Model.NewCode;
            x.DeviceName = Model.NewName;
            x.DeviceGroupUUID = Model.NewGroup;
            x.DeviceTags = Model.NewTags;
            x.SubscriptionUUID = Model.SubscriptionUUID;
        }, CancellationToken.None);

        // Hands the updated device back as the dialog's result data.
        await Dialog.CloseAsync(Content);
    }

    async Task CancelAsync() => await Dialog.CancelAsync();

    /// <summary>
    /// Detaches the handler added in OnInitializedAsync, so the context no longer references this
    /// component.
    /// </summary>
    public void Dispose() => editContext.OnValidationRequested -= HandleValidationRequested;
}
