/*
 * Builds the device detail action bar by calling the render tree builder directly instead of
 * through Razor markup. Most actions are FluentSecureButtons, each carrying a policy name, an icon
 * and an EventCallback bound to a handler on owner. Disabled and Loading states are recomputed on
 * every render from _data.DeviceStatus and owner's Remote*Task properties. Fragments and delegates
 * are created lazily with ??= and kept in fields, so later renders reuse the same instances. The
 * fixed sequence numbers run across these helper methods, and the gaps between them leave room for
 * the nested fragments' own numbers.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.FluentUI.Common;
using ZenroRo.Identity.Abstraction;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components; // Added for FluentUI
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace ZALNOTOR.UI.Components.Components.Devices
{
    public partial class DisplayDeviceDetail
        : DataFetcherComponent<DeviceDTOV2>
    {
        private sealed partial class DetailFragments
        {
            /// <summary>
            /// Emits the buttons in the order they are built: copy, replace, delete, maintenance,
            /// reboot, restart, two AuthorizeView pairs, import, then the time zone picker. Each
            /// OpenComponent is matched by a CloseComponent before the next begins.
            /// </summary>
            internal void BuildDeviceActions(RenderTreeBuilder builder)
            {
                // Sequence numbers are literals tied to each call site, which lets Blazor's diff
                // match frames between renders. They must stay constant and unique within this
                // tree.
                builder.OpenComponent<FluentSecureButton>(61);
                builder.AddComponentParameter(62, "Policy", "Write access on device screens");
                // Creating the callback with owner as receiver means owner, not this helper,
                // handles the event and is re-rendered afterwards.
                builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.CopyDevice));
                builder.AddComponentParameter(64, "IconStart", (Icon)new Size16.Copy());
                builder.AddComponentParameter(65, "Appearance", Appearance.Accent);
                // The caption fragment is built once and stored on labels, so every later render
                // passes the same delegate instance.
                builder.AddAttribute(66, "ChildContent", labels.copyCaptionFragment ??= new RenderFragment(labels.captionSet.CopyCaption));
                builder.CloseComponent();
                // This whitespace markup only reproduces the spacing that Razor markup would have
                // emitted between the buttons.
                builder.AddMarkupContent(68, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(69);
                builder.AddComponentParameter(70, "Policy", "Maintenance and Troubleshooting");
                builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.ReplaceDevice));
                builder.AddComponentParameter(72, "IconStart", (Icon)new Size16.ArrowSwap());
                builder.AddComponentParameter(73, "Appearance", Appearance.Accent);
                builder.AddAttribute(74, "ChildContent", labels.replaceCaptionFragment ??= new RenderFragment(labels.captionSet.ReplaceCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(76, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(77);
                builder.AddComponentParameter(78, "Policy", "Admin");
                builder.AddComponentParameter(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.DeleteDevice));
                builder.AddComponentParameter(80, "IconStart", (Icon)new Size16.Delete());
                builder.AddComponentParameter(81, "Appearance", Appearance.Accent);
                builder.AddAttribute(82, "ChildContent", labels.deleteCaptionFragment ??= new RenderFragment(labels.captionSet.DeleteCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(84, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(85);
                builder.AddComponentParameter(86, "Title", "Pauses Jobs and Alerts while Maintenance is performed");
                builder.AddComponentParameter(87, "Policy", "Maintenance and Troubleshooting");
                // Loading is true only while a maintenance task exists and has not finished. With
                // no task, the null-conditional yields null, and null == false is false, so no
                // spinner appears.
                builder.AddComponentParameter(88, "Loading", owner.RemoteMaintTask?.IsCompleted == false);
                builder.AddComponentParameter(89, "IconStart", (Icon)new Size16.Toolbox());
                builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.ToggleMaintenance));
                builder.AddComponentParameter(91, "Appearance", Appearance.Accent);
                // The caption depends on device status, so it is a fragment evaluated at render
                // time rather than a fixed string.
                builder.AddAttribute(92, "ChildContent", maintenanceButtonContentFragment ??= new RenderFragment(BuildMaintenanceButtonContent));
                builder.CloseComponent();
                builder.AddMarkupContent(95, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(96);
                builder.AddComponentParameter(97, "Policy", "Maintenance and Troubleshooting");
                builder.AddComponentParameter(98, "Loading", owner.RemoteRebootTask?.IsCompleted == false);
                builder.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.RebootDevice));
                builder.AddComponentParameter(100, "IconStart", (Icon)new Size20.Power());
                // Reboot can be clicked only when the device reports Online. Any other status,
                // including Maintenance, disables it.
                builder.AddComponentParameter(101, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                builder.AddComponentParameter(102, "Appearance", Appearance.Accent);
                builder.AddAttribute(103, "ChildContent", labels.rebootCaptionFragment ??= new RenderFragment(labels.captionSet.RebootCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(105, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(106);
                builder.AddComponentParameter(107, "Policy", "Maintenance and Troubleshooting");
                builder.AddComponentParameter(108, "Loading", owner.RemoteRestartTask?.IsCompleted == false);
                builder.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.RestartDevice));
                builder.AddComponentParameter(110, "IconStart", (Icon)new Size16.BranchCompare());
                // Restart has a second condition: an Online device is still disabled when
                // _data.IsUnsupportedVersion is set.
                builder.AddComponentParameter(111, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online || _data.IsUnsupportedVersion);
                builder.AddComponentParameter(112, "Appearance", Appearance.Accent);
                builder.AddAttribute(113, "ChildContent", labels.restartSoftwareCaptionFragment ??= new RenderFragment(labels.captionSet.RestartSoftwareCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(115, "\r\n\r\n                ");

                // AuthorizeView renders exactly one of its two fragments, depending on whether the
                // user meets the policy. The jump from 118 to 147 leaves room for 119–146, which
                // BuildLocateMenuButton and BuildLocateMenuItems use.
                builder.OpenComponent<AuthorizeView>(116);
                builder.AddComponentParameter(117, "Policy", "Maintenance and Troubleshooting");
                builder.AddAttribute(118, "Authorized", locateAuthorizedFragment ??= new RenderFragment<AuthenticationState>(BuildLocateAuthorized));
                // The not-authorized branch uses 148–153 inside BuildLocateDisabledButton, which
                // is why the next number here is 154.
                builder.AddAttribute(147, "NotAuthorized", locateNotAuthorizedFragment ??= new RenderFragment<AuthenticationState>(BuildLocateNotAuthorized));
                builder.CloseComponent();
                builder.AddMarkupContent(154, "\r\n                ");

                // A second policy-gated pair follows the same pattern. Its fragments use the
                // sequence numbers between 157 and 172, and between 172 and 179.
                builder.OpenComponent<AuthorizeView>(155);
                builder.AddComponentParameter(156, "Policy", "Maintenance and Troubleshooting");
                builder.AddAttribute(157, "Authorized", secondAuthorizedFragment ??= new RenderFragment<AuthenticationState>(BuildSecondAuthorized));
                builder.AddAttribute(172, "NotAuthorized", locateButtonForUserFragment ??= new RenderFragment<AuthenticationState>(LocateButtonForUser));
                builder.CloseComponent();
                builder.AddMarkupContent(179, "\r\n                ");

                builder.OpenComponent<FluentSecureButton>(180);
                builder.AddComponentParameter(181, "Appearance", Appearance.Accent);
                builder.AddComponentParameter(182, "Policy", "Publish designs to devices");
                // Works like the other Loading flags: the spinner shows only while
                // RemoteImportTask is present and not yet completed.
                builder.AddComponentParameter(183, "Loading", owner.RemoteImportTask?.IsCompleted == false);
                builder.AddComponentParameter(184, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.ImportDevice));
                builder.AddComponentParameter(185, "IconStart", (Icon)new Size16.FolderZip());
                builder.AddComponentParameter(186, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                builder.AddComponentParameter(187, "Title", "Retrieve and register active design");
                builder.AddAttribute(188, "ChildContent", labels.importDesignCaptionFragment ??= new RenderFragment(labels.captionSet.ImportDesignCaption));
                builder.CloseComponent();
                builder.AddMarkupContent(190, "\r\n                \r\n\r\n                ");

                builder.OpenComponent<TimeZonePicker>(191);
                // This dereferences _data.TimeZone, so that value must be non-null whenever the
                // action bar renders.
                builder.AddComponentParameter(192, "InitialValue", _data.TimeZone.Id);
                builder.AddComponentParameter(193, "Appearance", Appearance.Accent);
                // The picker reports the chosen zone as a string, and owner handles it through
                // this callback.
                builder.AddComponentParameter(194, "TZChanged", EventCallback.Factory.Create<string>(owner, owner.HandleOnTimeZoneMenuChanged));
                builder.AddComponentParameter(195, "Label", "Set Time Zone");
                builder.AddComponentParameter(196, "Policy", "Maintenance and Troubleshooting");
                builder.CloseComponent();
            }

            /// <summary>
            /// The two branches use different sequence numbers, 93 and 94, because they emit
            /// different text at the same position. Only Maintenance status shows "End
            /// Maintenance".
            /// </summary>
            internal void BuildMaintenanceButtonContent(RenderTreeBuilder builder)
            {
                if (_data.DeviceStatus == DeviceStatusV2.Maintenance)
                {
                    builder.AddContent(93, "End Maintenance");
                    return;
                }
                builder.AddContent(94, "Start Maintenance");
            }

            /// <summary>
            /// The authentication state is ignored. The cached menu-button fragment is returned
            /// unchanged on every call.
            /// </summary>
            internal RenderFragment BuildLocateAuthorized(AuthenticationState context)
            {
                return locateMenuButtonFragment ??= new RenderFragment(BuildLocateMenuButton);
            }

            /// <summary>
            /// Renders the Locate drop-down for authorized users. The menu items are supplied
            /// through a cached child-content fragment.
            /// </summary>
            internal void BuildLocateMenuButton(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentMenuButton>(119);
                builder.AddComponentParameter(120, "Text", "Locate");
                // The handler delegate is cached in onLocateMenuChanged, so the EventCallback
                // wraps the same method instance each time.
                builder.AddComponentParameter(121, "OnMenuChanged", EventCallback.Factory.Create<MenuChangeEventArgs>(owner, onLocateMenuChanged ??= new Func<MenuChangeEventArgs, Task>(OnLocateMenuChanged)));
                builder.AddComponentParameter(122, "ButtonAppearance", Appearance.Accent);
                builder.AddAttribute(123, "ChildContent", locateMenuItemsFragment ??= new RenderFragment(BuildLocateMenuItems));
                builder.CloseComponent();
            }

            /// <summary>
            /// Only forwards the menu-change args to owner, which works out which item was chosen.
            /// </summary>
            internal Task OnLocateMenuChanged(MenuChangeEventArgs args)
            {
                return owner.HandleOnLocateMenuChanged(args);
            }

            internal void BuildLocateMenuItems(RenderTreeBuilder builder)
            {
                // A single flag gates all four items. Example: an Online device with a pending
                // RemoteLocationTask gives IsCompleted false, which negates to true, so the items
                // are disabled. With no task, ?? true makes the flag depend on status alone.
                bool locateDisabled = _data.DeviceStatus != DeviceStatusV2.Online || !(owner.RemoteLocationTask?.IsCompleted ?? true);

                builder.OpenComponent<FluentMenuItem>(124);
                // The Id strings are what distinguish the four items, since they share the flag
                // and differ only in Id and caption.
                builder.AddComponentParameter(125, "Id", "Show5");
                builder.AddComponentParameter(126, "Disabled", locateDisabled);
                // Unlike the cached fragments, these inline lambdas are allocated anew on each
                // render of the menu items.
                builder.AddAttribute(127, "ChildContent", new RenderFragment(b => b.AddContent(128, "Locate 5 Mins")));
                builder.CloseComponent();
                builder.AddMarkupContent(129, "\r\n                            ");

                builder.OpenComponent<FluentMenuItem>(130);
                builder.AddComponentParameter(131, "Id", "Show15");
                builder.AddComponentParameter(132, "Disabled", locateDisabled);
                builder.AddAttribute(133, "ChildContent", new RenderFragment(b => b.AddContent(134, "Locate 15 Mins")));
                builder.CloseComponent();
                builder.AddMarkupContent(135, "\r\n                            ");

                builder.OpenComponent<FluentMenuItem>(136);
                builder.AddComponentParameter(137, "Id", "Show240");
                builder.AddComponentParameter(138, "Disabled", locateDisabled);
                builder.AddAttribute(139, "ChildContent", new RenderFragment(b => b.AddContent(140, "Locate 4 Hours")));
                builder.CloseComponent();
                builder.AddMarkupContent(141, "\r\n                            ");

                builder.OpenComponent<FluentMenuItem>(142);
                // Clear shares locateDisabled, so it is unavailable while a locate request is
                // still running.
                builder.AddComponentParameter(143, "Id", "Clear");
                builder.AddComponentParameter(144, "Disabled", locateDisabled);
                builder.AddAttribute(145, "ChildContent", new RenderFragment(b => b.AddContent(146, "Clear")));
                builder.CloseComponent();
            }

            /// <summary>
            /// Returns the cached disabled-style button for users without the Maintenance and
            /// Troubleshooting policy. The state argument is ignored.
            /// </summary>
            internal RenderFragment BuildLocateNotAuthorized(AuthenticationState context)
            {
                return locateDisabledButtonFragment ??= new RenderFragment(BuildLocateDisabledButton);
            }

            /// <summary>
            /// This button has no OnClick. Its Disabled value depends only on whether the device is
            /// Online, not on the user.
            /// </summary>
            internal void BuildLocateDisabledButton(RenderTreeBuilder builder)
            {
                builder.OpenComponent<FluentSecureButton>(148);
                builder.AddComponentParameter(149, "Appearance", Appearance.Accent);
                builder.AddComponentParameter(150, "Policy", "No Access");
                builder.AddComponentParameter(151, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                builder.AddAttribute(152, "ChildContent", new RenderFragment(b => b.AddContent(153, "Locate")));
                builder.CloseComponent();
            }

            /// <summary>
            /// Returns the cached rotate-menu fragment and ignores the authentication state, just
            /// as BuildLocateAuthorized does.
            /// </summary>
            internal RenderFragment BuildSecondAuthorized(AuthenticationState context)
            {
                return rotateMenuButtonFragment ??= new RenderFragment(BuildRotateMenuButton);
            }
        }
    }
}
