using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Microsoft.FluentUI.AspNetCore.Components;

using System;
using System.Threading;
using System.Threading.Tasks;

using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Components.Components.Common.Anchor;
using ZALNOTOR.UI.Components.Components.Misc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Common;
using ZenroRo.Core.Tools;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using FluentAnchorSubscription = ZALNOTOR.UI.Components.Components.Common.Anchor.FluentAnchorSubscription;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    public partial class DisplayDeviceDetail : DataFetcherComponent<DeviceDTOV2>
    {
#if OTHER_VERSION // another version, kept out of the build (see README)
        /// <summary>
        /// Sync Time calls this with no null check on Model; any failure from the service is logged
        /// and shown as an error bar instead of propagating to the button.
        /// </summary>
        private async Task DoSyncTime()
        {
            try
            {
                await deviceService.SyncTimeAsync(Model);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Error sending sync time to {deviceService.BuildLogMessageForDevice(Model)}");
                messageService.ShowMessageBar(errorOptions =>
                {
                    errorOptions.Title = "Sync Time Error";
                    errorOptions.Body = $"There was an error sending a sync time request to {deviceService.BuildLogMessageForDevice(Model)}";
                    errorOptions.Intent = ZenroRo.FluentUI.Common.FluentMessageBarIntent.Error;
                });
            }
        }

        /// <summary>
        /// Receives the zone name chosen in TimeZonePicker. The device record is saved first and
        /// then told to sync, so the clock sync uses the zone just stored.
        /// </summary>
        private async Task HandleOnTimeZoneMenuChanged(string timeZone)
        {
            try
            {
                // Thrown inside the try so a missing model ends in the same log entry and error
                // bar as a failed save.
                if (Model == null)
                {
                    throw new InvalidOperationException("Model is null");
                }

                // A new zone object replaces the old one, stamping the change with the current UTC
                // time; only the display name from the picker is kept.
                Model.TimeZone = new TimeZoneModelDTOV2
                {
                    ActionTimeStampUTC = DateTime.UtcNow,
                    DisplayName = timeZone
                };

                await deviceService.PutAsync(Model);
                // Runs only after PutAsync succeeds; if the save throws, no sync is sent and the
                // Model keeps the new zone locally.
                await deviceService.SyncTimeAsync(Model);
            }
            catch (Exception ex)
            {
                // Model may be null here, so the null-conditional access keeps the logging itself
                // from throwing.
                logger.LogError(ex, $"Error while updating timezone of device [{Model?.DeviceUUID}]");
                messageService.ShowMessageBar(errorOptions =>
                {
                    errorOptions.Title = $"{Model?.Name} Time Zone Error";
                    errorOptions.Body = $"There was an error when changing the timezone of device [{Model?.DeviceUUID}]";
                    errorOptions.Intent = FluentMessageBarIntent.Error;
                });
            }
        }

        /// <summary>
        /// Holds the token source of the most recent remote send or update request; null until the
        /// first one starts.
        /// </summary>
        public CancellationTokenSource? RemoteSendDataSource { get; set; } = null;
        /// <summary>
        /// Starts as a completed task so the Send Data button is not shown loading before any
        /// request is made.
        /// </summary>
        public Task? RemoteSendDataTask { get; set; } = Task.CompletedTask;
        /// <summary>
        /// Starts completed so the update button is not shown loading before any update is
        /// requested.
        /// </summary>
        public Task? RemoteUpdateTask { get; set; } = Task.CompletedTask;

        private async Task SendData(MouseEventArgs _)
        {
            // Without a model there is nothing to send, so the click only logs a warning and the
            // button shows no result.
            if (Model != null)
            {
                CancellationToken token;
                
                (RemoteSendDataSource, token) = TokenSourceFactory.CreateToken();
                
                // The task is stored before the continuation is attached so the Send Data button's
                // Loading flag, read as RemoteSendDataTask?.IsCompleted == false, stays true while
                // the request runs.
                RemoteSendDataTask = deviceService.SendRemoteRefreshAsync(Model, token);
                // The continuation is not awaited, so SendData returns at once and the outcome is
                // reported later through a message bar rather than to the click handler.
                RemoteSendDataTask.ContinueWith(task => InvokeAsync(() =>
                {
                    // A faulted task carries its exception here; it is logged and shown, so the
                    // fault is treated as handled.
                    if (task.Exception != null)
                    {
                        logger.LogError(task.Exception, $"Error while sending data to {deviceService.BuildLogMessageForDevice(Model)}");
                        messageService.ShowMessageBar(errorOptions =>
                        {
                            errorOptions.Title = "Send Data Error";
                            errorOptions.Body = $"There was an error when sending data to {deviceService.BuildLogMessageForDevice(Model)}";
                            errorOptions.Intent = FluentMessageBarIntent.Error;
                        });
                    }
                    else
                    {
                        // Reaching this branch without success means the task was cancelled, which
                        // is reported as a failure rather than an error.
                        if (task.IsCompletedSuccessfully)
                        {
                            messageService.ShowMessageBar(options =>
                            {
                                options.Title = "Send Data Finished";
                                options.Body = $"{Model?.Name} was successful sent data";
                                options.Intent = ZenroRo.FluentUI.Common.FluentMessageBarIntent.Information;
                            });
                        }
                        else
                        {
                            messageService.ShowMessageBar(options =>
                            {
                                options.Title = "Send Data Failed";
                                options.Body = $"the operation to send data remotely to device {Model?.Name} could not be completed, for more information look at the log for server {deviceService.BuildLogMessageForDevice(Model)}";
                                options.Intent = FluentMessageBarIntent.Error;
                            });
                        }
                    }
                    StateHasChanged();
                }), TaskScheduler.Current);
            }
            else
            {
                logger.LogWarning("Attempt to send data of a device while model is not ready");
            }
        }
        /// <summary>
        /// Public so it can serve as the OnClick handler of the update button rendered in the
        /// product card.
        /// </summary>
        public async Task UpdateSingleDevice()
        {
            if (Model != null)
            {
                CancellationToken token;
                (RemoteSendDataSource, token) = TokenSourceFactory.CreateToken();

                // Stored before the continuation is attached so the update button's Loading flag
                // reflects the running request.
                RemoteUpdateTask = deviceService.UpdateRemoteDeviceAsync(Model, token);
                RemoteUpdateTask.ContinueWith(task => InvokeAsync(() =>
                {
                    if (task.Exception != null)
                    {
                        logger.LogError(task.Exception, $"Error while sending data to {deviceService.BuildLogMessageForDevice(Model)}");
                        messageService.ShowMessageBar(errorOptions =>
                        {
                            errorOptions.Title = "Update Device Error";
                            errorOptions.Body = $"there was an error starting a device update request for device {deviceService.BuildLogMessageForDevice(Model)}";
                            errorOptions.Intent = FluentMessageBarIntent.Error;
                        });
                    }
                    else
                    {
                        // Success here only means the update request was accepted; the message
                        // tells the user the device restarts once its software change completes.
                        if (task.IsCompletedSuccessfully)
                        {
                            messageService.ShowMessageBar(options =>
                            {
                                options.Title = "Update Device Started";
                                // Model is read without a null check inside the continuation,
                                // unlike the send-data success message.
                                options.Body = $"{Model.Name} was successful requested to change its software version, the device will restart when completed";
                                options.Intent = FluentMessageBarIntent.Information;
                            });
                        }
                        else
                        {
                            messageService.ShowMessageBar(options =>
                            {
                                options.Title = "Update Failed";
                                options.Body = $"the operation to update the device could not be completed, for more information look at the log for device {deviceService.BuildLogMessageForDevice(Model)}";
                                options.Intent = FluentMessageBarIntent.Error;
                            });
                        }
                    }
                    StateHasChanged();
                }), TaskScheduler.Current);
            }
            else
            {
                logger.LogWarning("Attempt to update a device when Model is not initialized");
            }
        }
#endif

        private sealed partial class DetailFragments
        {
            /// <summary>
            /// Renders the device group link; with no group UUID an empty string is passed to the
            /// area lookup.
            /// </summary>
            internal void RenderDeviceGroupLink(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentSecureAnchor>(288);
                builder.AddComponentParameter(289, "Policy", "Read access for device groups screens");
                builder.AddComponentParameter(290, "Href", owner.eliteNavigationService.GetAreaDetails("Groups", _data?.DeviceGroupUUID ?? string.Empty));
                builder.AddComponentParameter(291, "Appearance", Appearance.Hypertext);
                // The child fragment is cached in a field on first render and reused on later
                // renders.
                builder.AddAttribute(292, "ChildContent", deviceGroupContentFragment ??= new RenderFragment(RenderDeviceGroupContent));
                builder.CloseComponent();
            }

            private void RenderDeviceGroupContent(RenderTreeBuilder builder)
            {
                // The group name and colour fall back to empty text and Black when no data is
                // loaded.
                builder.AddContent(293, _data?.DeviceGroupName ?? string.Empty);
                builder.AddMarkupContent(294, "\r\n                                            ");
                builder.OpenComponent<FluentIcon<Icons.Filled.Size28.Square>>(295);
                builder.AddComponentParameter(296, "Value", new Icons.Filled.Size28.Square());
                builder.AddComponentParameter(297, "Color", Color.Custom);
                builder.AddComponentParameter(298, "CustomColor", _data?.DeviceGroupColor ?? "Black");
                builder.CloseComponent();
            }

            internal void BuildTimeZoneCell(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(303);
                builder.AddComponentParameter(304, "Style", "height:100%;");
                builder.AddComponentParameter(305, "Orientation", Orientation.Vertical);
                builder.AddAttribute(306, "ChildContent", timeZoneColumnFragment ??= new RenderFragment(RenderTimeZoneColumn));
                builder.CloseComponent();
            }

            private void RenderTimeZoneColumn(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentLabel>(307);
                builder.AddComponentParameter(308, "Style", "margin-right: 5px");
                builder.AddComponentParameter(309, "Typo", Typography.H4);
                builder.AddAttribute(310, "ChildContent", labels.deviceTimeZoneCaptionFragment ??= new RenderFragment(labels.captionSet.DeviceTimeZoneCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(312, "\r\n                                    ");
                builder.OpenComponent<FluentCard>(313);
                builder.AddComponentParameter(314, "Style", "background-color: var(--neutral-layer-1)");
                builder.AddComponentParameter(315, "AreaRestricted", false);
                builder.AddComponentParameter(316, "MinimalStyle", true);
                builder.AddAttribute(317, "ChildContent", timeZoneCardFragment ??= new RenderFragment(RenderTimeZoneCard));
                builder.CloseComponent();
            }

            private void RenderTimeZoneCard(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(318);
                builder.AddAttribute(319, "ChildContent", timeZoneContentFragment ??= new RenderFragment(RenderTimeZoneContent));
                builder.CloseComponent();
            }

            private void RenderTimeZoneContent(RenderTreeBuilder builder)
            {
                // _data is null-checked but TimeZone is not, so a loaded device with no time zone
                // would throw here.
                builder.AddContent(320, _data?.TimeZone.DisplayName ?? string.Empty);
                builder.AddMarkupContent(321, "\r\n                                        ");
                builder.OpenComponent<FluentStack>(322);
                builder.AddAttribute(323, "ChildContent", timeZoneActionsFragment ??= new RenderFragment(RenderTimeZoneActions));
                builder.CloseComponent();
            }

            private void RenderTimeZoneActions(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentButton>(324);
                builder.AddComponentParameter(325, "Appearance", Appearance.Accent);
                // Clicking Sync Time sends a sync with the zone already stored on the device,
                // without changing it.
                builder.AddComponentParameter(326, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.DoSyncTime));
                builder.AddAttribute(327, "ChildContent", new RenderFragment(buttonBuilder => buttonBuilder.AddContent(328, "Sync Time")));
                builder.CloseComponent();
                builder.AddMarkupContent(329, "\r\n                                                ");
                builder.OpenComponent<TimeZonePicker>(330);
                builder.AddComponentParameter(331, "Appearance", Appearance.Accent);
                // Choosing a zone in the picker saves it to the device and then syncs the clock.
                builder.AddComponentParameter(332, "TZChanged", EventCallback.Factory.Create<string>(owner, owner.HandleOnTimeZoneMenuChanged));
                builder.AddComponentParameter(333, "Label", "Set Time Zone");
                builder.AddComponentParameter(334, "Policy", "Maintenance and Troubleshooting");
                builder.CloseComponent();
            }

            internal void BuildSubscriptionCell(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(340);
                builder.AddComponentParameter(341, "Orientation", Orientation.Vertical);
                builder.AddAttribute(342, "ChildContent", subscriptionColumnFragment ??= new RenderFragment(RenderSubscriptionColumn));
                builder.CloseComponent();
            }

            private void RenderSubscriptionColumn(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentLabel>(343);
                builder.AddComponentParameter(344, "Style", "margin-right: 5px");
                builder.AddComponentParameter(345, "Typo", Typography.H4);
                builder.AddAttribute(346, "ChildContent", new RenderFragment(labelBuilder => labelBuilder.AddContent(347, "Subscription: ")));
                builder.CloseComponent();
                builder.AddMarkupContent(348, "\r\n                                    ");
                builder.OpenComponent<FluentCard>(349);
                builder.AddComponentParameter(350, "Style", "background-color: var(--neutral-layer-1)");
                builder.AddComponentParameter(351, "MinimalStyle", true);
                builder.AddAttribute(352, "ChildContent", subscriptionContentFragment ??= new RenderFragment(RenderSubscriptionContent));
                builder.CloseComponent();
            }

            private void RenderSubscriptionContent(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentAnchorSubscription>(353);
                // _data is dereferenced without a null check in this card, unlike the group and
                // time zone cards.
                builder.AddComponentParameter(354, "Href", owner.eliteNavigationService.GetAreaDetails("EPlusSubs", _data.OverriddenSubscriptionUUID ?? string.Empty));
                builder.AddComponentParameter(355, "Typo", Typography.Body);
                builder.AddComponentParameter(356, "Appearance", Appearance.Hypertext);
                builder.AddComponentParameter(357, "SubscriptionUUID", _data.OverriddenSubscriptionUUID);
                builder.AddComponentParameter(358, "Subscription", _data.SubscriptionSource);
                builder.CloseComponent();
                builder.AddMarkupContent(359, "\r\n\r\n                                        ");
                builder.OpenComponent<FluentSecureButton>(360);
                builder.AddComponentParameter(361, "Title", "Sends weather, stock, and news data to device with a valid subscription");
                builder.AddComponentParameter(362, "Policy", "Manually send live data");
                // Sending data is only offered while the device reports Online.
                builder.AddComponentParameter(363, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                // Shows a spinner while the last send request is still running; a null task counts
                // as not loading.
                builder.AddComponentParameter(364, "Loading", owner.RemoteSendDataTask?.IsCompleted == false);
                builder.AddComponentParameter(365, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.SendData));
                builder.AddComponentParameter(366, "IconStart", new Icons.Regular.Size16.WeatherPartlyCloudyDay());
                builder.AddAttribute(367, "ChildContent", new RenderFragment(buttonBuilder => buttonBuilder.AddContent(368, "Send Data")));
                builder.CloseComponent();
            }

            internal void BuildLocatorCodeCell(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(374);
                builder.AddComponentParameter(375, "Style", "height:100%;");
                builder.AddComponentParameter(376, "Orientation", Orientation.Vertical);
                builder.AddComponentParameter(377, "VerticalAlignment", VerticalAlignment.Top);
                builder.AddAttribute(378, "ChildContent", locatorCodeColumnFragment ??= new RenderFragment(RenderLocatorCodeColumn));
                builder.CloseComponent();
            }

            private void RenderLocatorCodeColumn(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentLabel>(379);
                builder.AddComponentParameter(380, "Style", "margin-right: 5px");
                builder.AddComponentParameter(381, "Typo", Typography.H4);
                builder.AddAttribute(382, "ChildContent", new RenderFragment(labelBuilder => labelBuilder.AddContent(383, "Last Locator Code: ")));
                builder.CloseComponent();
                builder.AddMarkupContent(384, "\r\n                                    ");
                builder.OpenComponent<FluentCard>(385);
                builder.AddComponentParameter(386, "Height", "100%");
                builder.AddComponentParameter(387, "Style", "background-color: var(--neutral-layer-1)");
                builder.AddComponentParameter(388, "MinimalStyle", true);
                builder.AddAttribute(389, "ChildContent", locatorCodeContentFragment ??= new RenderFragment(RenderLocatorCodeContent));
                builder.CloseComponent();
            }

            private void RenderLocatorCodeContent(RenderTreeBuilder builder)
            {
                // A missing locator code shows the text None instead of an empty card.
                if (_data?.LastLocatorCode != null)
                {
                    builder.AddContent(390, _data?.LastLocatorCode.ToString());
                }
                else
                {
                    builder.AddMarkupContent(391, "<p>None</p>");
                }
            }

            internal void BuildStatusCell(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(397);
                builder.AddComponentParameter(398, "Style", "height:100%;");
                builder.AddComponentParameter(399, "Orientation", Orientation.Vertical);
                builder.AddComponentParameter(400, "VerticalAlignment", VerticalAlignment.Bottom);
                builder.AddAttribute(401, "ChildContent", statusColumnFragment ??= new RenderFragment(RenderStatusColumn));
                builder.CloseComponent();
            }

            private void RenderStatusColumn(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentLabel>(402);
                builder.AddComponentParameter(403, "Typo", Typography.H4);
                builder.AddAttribute(404, "ChildContent", labels.statusCaptionFragment ??= new RenderFragment(labels.captionSet.StatusCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(406, "\r\n                                    ");
                builder.OpenComponent<FluentCard>(407);
                builder.AddComponentParameter(408, "Height", "100%");
                builder.AddComponentParameter(409, "Style", "background-color: var(--neutral-layer-1)");
                builder.AddComponentParameter(410, "MinimalStyle", true);
                builder.AddAttribute(411, "ChildContent", statusCardFragment ??= new RenderFragment(RenderStatusCard));
                builder.CloseComponent();
            }

            private void RenderStatusCard(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(412);
                builder.AddComponentParameter(413, "Orientation", Orientation.Horizontal);
                builder.AddComponentParameter(414, "VerticalAlignment", VerticalAlignment.Bottom);
                builder.AddAttribute(415, "ChildContent", statusContentFragment ??= new RenderFragment(RenderStatusContent));
                builder.CloseComponent();
            }

            private void RenderStatusContent(RenderTreeBuilder builder)
            {
                builder.OpenComponent<CEDeviceStatusLabel>(416);
                builder.AddComponentParameter(417, "Value", _data.DeviceStatus);
                builder.CloseComponent();
                builder.AddMarkupContent(418, "\r\n                                            ");
                builder.OpenComponent<FluentLabelDateTimeUTC>(419);
                builder.AddComponentParameter(420, "Typo", Typography.Body);
                // A missing status time falls back to DateTime.MinValue, so the label always
                // receives a value.
                DateTime? statusSince = _data?.DeviceStatusSinceUTC ?? DateTime.MinValue;
                builder.AddComponentParameter(421, "DateTimeUTC", statusSince);
                builder.CloseComponent();
            }

            internal void BuildProductCell(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentStack>(427);
                builder.AddComponentParameter(428, "Style", "height:100%;");
                builder.AddComponentParameter(429, "Orientation", Orientation.Vertical);
                builder.AddComponentParameter(430, "VerticalAlignment", VerticalAlignment.Bottom);
                builder.AddAttribute(431, "ChildContent", productColumnFragment ??= new RenderFragment(RenderProductColumn));
                builder.CloseComponent();
            }

            private void RenderProductColumn(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentLabel>(432);
                builder.AddComponentParameter(433, "Typo", Typography.H4);
                builder.AddAttribute(434, "ChildContent", new RenderFragment(labelBuilder => labelBuilder.AddContent(435, "Product:")));
                builder.CloseComponent();
                builder.AddMarkupContent(436, "\r\n                                    ");
                builder.OpenComponent<FluentCard>(437);
                builder.AddComponentParameter(438, "Height", "100%");
                builder.AddComponentParameter(439, "MinimalStyle", true);
                builder.AddComponentParameter(440, "Style", "background-color: var(--neutral-layer-1)");
                builder.AddAttribute(441, "ChildContent", productContentFragment ??= new RenderFragment(RenderProductContent));
                builder.CloseComponent();
            }

            private void RenderProductContent(RenderTreeBuilder builder)
            {
                builder.OpenElement(442, "table");
                builder.OpenElement(443, "tr");
                builder.OpenElement(444, "td");
                builder.OpenComponent<FluentLabel>(445);
                builder.AddComponentParameter(446, "Typo", Typography.H6);
                builder.AddAttribute(447, "ChildContent", new RenderFragment(labelBuilder => labelBuilder.AddContent(448, "Version:")));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(449, "\r\n                                                ");
                builder.OpenElement(450, "td");
                builder.AddContent(451, _data.ProductVersion);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // The update button appears only when the device reports an available update.
                if (_data.IsUpdateAvailable)
                {
                    builder.OpenComponent<FluentSecureButton>(452);
                    builder.AddComponentParameter(453, "Policy", "Maintenance and Troubleshooting");
                    // The spinner tracks RemoteUpdateTask, separately from the Send Data button.
                    builder.AddComponentParameter(454, "Loading", owner.RemoteUpdateTask?.IsCompleted == false);
                    builder.AddComponentParameter(455, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.SoftwareUpdate));
                    builder.AddComponentParameter(456, "IconStart", new Icons.Regular.Size16.ArrowUpExclamation());
                    // Like Send Data, an update can only be started while the device is Online.
                    builder.AddComponentParameter(457, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                    builder.AddComponentParameter(458, "Title", "Update this device's software");
                    builder.AddComponentParameter(459, "Appearance", Appearance.Accent);
                    builder.AddAttribute(460, "ChildContent", updateButtonContentFragment ??= new RenderFragment(RenderUpdateButtonContent));
                    builder.CloseComponent();
                }
            }

            private void RenderUpdateButtonContent(RenderTreeBuilder builder)
            {
                builder.AddContent(461, "Update Device to ");
                // The button text names the version the device will be updated to, taken from the
                // version service.
                builder.AddContent(462, owner.DeviceVersionService.GetTargetVersion().ToString());
            }
        }
    }
}
