/*
 * Builds, through the nested DetailFragments helper, the Fluent UI render tree of a device detail
 * view. The page grid holds a title, a screenshot area beside a grid of detail cells, and further
 * sections, and the helper also builds a rotate menu button and a Locate button. Each builder
 * opens one component, sets its parameters and passes its children as a RenderFragment that is
 * created on first use and kept in a field. The fragments are method delegates, so they read _data
 * and owner again whenever Blazor invokes them. Caching keeps the delegate instances stable, not
 * the values they show.
 */
using System.Threading.Tasks;
using ZALNOTOR.UI.Components;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Devices;

public partial class
    DisplayDeviceDetail : DataFetcherComponent<ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.DeviceDTOV2>
{
    private sealed partial class DetailFragments
    {
        /// <summary>
        /// Builds the rotate menu: an accent menu button with two items, Portrait and Landscape.
        /// Choosing an item raises OnMenuChanged, which reaches owner.ConfirmRotateChanged through
        /// ForwardRotateMenuChanged.
        /// </summary>
        internal void BuildRotateMenuButton(RenderTreeBuilder __builder5)
        {
            // Sequence numbers are fixed constants for each call site. Blazor's diff matches
            // frames by them across renders, so each must stay unchanged and distinct within its
            // builder. Gaps between them are allowed.
            __builder5.OpenComponent<FluentMenuButton>(158);
            // The button's Text is a fixed label and does not reflect the device's current
            // orientation.
            __builder5.AddComponentParameter(159, "Text", "Rotate Screen");
            // owner is the callback receiver, so after the handler's task completes, owner re-renders
            // and can show the new orientation. The delegate is cached in onRotateMenuChanged on first use, so
            // each render passes the same instance and the parameter is not counted as changed.
            __builder5.AddComponentParameter(160, "OnMenuChanged",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<EventCallback<MenuChangeEventArgs>>(EventCallback.Factory
                        .Create<MenuChangeEventArgs>(owner,
                            onRotateMenuChanged ?? (onRotateMenuChanged = ForwardRotateMenuChanged))));
            __builder5.AddComponentParameter(161, "ButtonAppearance",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Appearance>(Appearance.Accent));
            // This child content is a new delegate on each call rather than a cached field, and it
            // holds only fixed items.
            __builder5.AddAttribute(162, "ChildContent", new RenderFragment(__builder6 =>
            {
                __builder6.OpenComponent<FluentMenuItem>(163);
                // The Id is the Orientations member's name from ToString and is set apart from the
                // visible label, so renaming the enum member changes the Id without changing the
                // text shown.
                __builder6.AddComponentParameter(164, "Id",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Orientations
                        .Portait.ToString()));
                __builder6.AddAttribute(165, "ChildContent", new RenderFragment(__builder7 =>
                {
                    __builder7.AddContent(166, "Portrait");
                }));
                __builder6.CloseComponent();
                // Whitespace markup keeps the spacing between the two menu items and takes its own
                // sequence number like any other frame.
                __builder6.AddMarkupContent(167, "\r\n                            ");
                __builder6.OpenComponent<FluentMenuItem>(168);
                __builder6.AddComponentParameter(169, "Id",
                    Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Orientations
                        .Landscape.ToString()));
                __builder6.AddAttribute(170, "ChildContent", new RenderFragment(__builder7 =>
                {
                    __builder7.AddContent(171, "Landscape");
                }));
                __builder6.CloseComponent();
            }));
            __builder5.CloseComponent();
        }

        /// <summary>
        /// Forwards the menu selection to owner unchanged. Any async work or errors are handled
        /// inside HandleOnRotateMenuChanged.
        /// </summary>
        internal Task ForwardRotateMenuChanged(MenuChangeEventArgs x)
        {
            // There is no await here. The returned task goes straight back to the EventCallback,
            // which waits on it before owner re-renders.
            return owner.ConfirmRotateChanged(x);
        }

        /// <summary>
        /// The authentication state is not read here. Every caller gets the same cached fragment
        /// from locateButtonFragment, so the Locate button's content does not depend on who is signed in. Access is
        /// left to the button's Policy.
        /// </summary>
        internal RenderFragment LocateButtonForUser(AuthenticationState context)
        {
            // The ?? assignment stores BuildLocateButton on the first call only. The fragment
            // still reads _data each time it is invoked, so the Disabled state follows
            // DeviceStatus on every render.
            return locateButtonFragment ?? (locateButtonFragment = BuildLocateButton);
        }

        /// <summary>
        /// Builds the Locate button: an accent FluentSecureButton with the policy string No Access,
        /// enabled only while the device is Online.
        /// </summary>
        internal void BuildLocateButton(RenderTreeBuilder __builder5)
        {
            __builder5.OpenComponent<FluentSecureButton>(173);
            __builder5.AddComponentParameter(174, "Appearance",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Appearance?>(Appearance.Accent));
            __builder5.AddComponentParameter(175, "Policy",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<string>("No Access"));
            // The negated equality disables the button for every status other than Online; for
            // example, an Offline device gives !(false) = true. _data is read here without a null
            // check, so it must be set before this fragment runs.
            __builder5.AddComponentParameter(176, "Disabled",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                    !(_data.DeviceStatus == DeviceStatusV2.Online)));
            __builder5.AddAttribute(177, "ChildContent", new RenderFragment(__builder6 =>
            {
                __builder6.AddContent(178, "Locate");
            }));
            __builder5.CloseComponent();
        }

        /// <summary>
        /// Root page grid. Items start at the left with spacing 1. Its children are built once into
        /// the cached fragment pageSectionsFragment and reused on later renders.
        /// </summary>
        internal void BuildPageGrid(RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<FluentGrid>(219);
            __builder2.AddComponentParameter(220, "Spacing",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(1));
            __builder2.AddComponentParameter(221, "Justify",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<JustifyContent>(
                    JustifyContent.FlexStart));
            __builder2.AddAttribute(222, "ChildContent",
                pageSectionsFragment ?? (pageSectionsFragment = BuildPageSections));
            __builder2.CloseComponent();
        }

        /// <summary>
        /// Lays out five rows that are full width on small screens: the title, the screenshot and
        /// info grid, resolution and design library, and the trailing stack. Resolution and design
        /// library share one row from md up, because xs 12 and md 6 make two 6-column halves fill
        /// the 12-column width.
        /// </summary>
        internal void BuildPageSections(RenderTreeBuilder __builder3)
        {
            __builder3.OpenComponent<FluentGridItem>(223);
            __builder3.AddComponentParameter(224, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder3.AddAttribute(225, "ChildContent",
                titleFragment ?? (titleFragment = BuildTitle));
            __builder3.CloseComponent();
            // Keeps the spacing between grid items; like every frame, it takes its own sequence
            // number.
            __builder3.AddMarkupContent(233, "\r\n            ");
            __builder3.OpenComponent<FluentGridItem>(234);
            __builder3.AddComponentParameter(235, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder3.AddAttribute(236, "ChildContent",
                screenshotAndInfoGridFragment ?? (screenshotAndInfoGridFragment = BuildScreenshotAndInfoGrid));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(578, "\r\n            \r\n            ");
            __builder3.OpenComponent<FluentGridItem>(579);
            __builder3.AddComponentParameter(580, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder3.AddComponentParameter(581, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder3.AddAttribute(582, "ChildContent",
                resolutionSectionFragment ?? (resolutionSectionFragment = RenderResolutionSection));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(630, "\r\n            \r\n            ");
            __builder3.OpenComponent<FluentGridItem>(631);
            __builder3.AddComponentParameter(632, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder3.AddComponentParameter(633, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder3.AddAttribute(634, "ChildContent",
                designLibrarySectionFragment ?? (designLibrarySectionFragment = RenderDesignLibrarySection));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(667, "\r\n            \r\n            ");
            __builder3.OpenComponent<FluentGridItem>(668);
            __builder3.AddComponentParameter(669, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder3.AddAttribute(670, "ChildContent",
                trailingStackFragment ?? (trailingStackFragment = RenderTrailingStack));
            __builder3.CloseComponent();
        }

        /// <summary>
        /// Page title label in PageTitle typography; its text comes from the cached title text
        /// fragment.
        /// </summary>
        internal void BuildTitle(RenderTreeBuilder __builder4)
        {
            __builder4.OpenComponent<FluentLabel>(226);
            __builder4.AddComponentParameter(227, "Typo",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Typography>(Typography.PageTitle));
            __builder4.AddAttribute(228, "ChildContent",
                titleTextFragment ?? (titleTextFragment = BuildTitleText));
            __builder4.CloseComponent();
        }

        internal void BuildTitleText(RenderTreeBuilder __builder5)
        {
            // The null-conditional reads let the title render before data arrives. With _data null
            // the output is just " ()". With name Screen 1 and code D-42 it is "Screen 1 (D-42)".
            __builder5.AddContent(229, _data?.DeviceName ?? string.Empty);
            __builder5.AddContent(230, " (");
            __builder5.AddContent(231, _data?.DeviceCode ?? string.Empty);
            __builder5.AddContent(232, ")");
        }

        /// <summary>
        /// Nested grid that places the screenshot half and the detail half side by side.
        /// </summary>
        internal void BuildScreenshotAndInfoGrid(RenderTreeBuilder __builder4)
        {
            __builder4.OpenComponent<FluentGrid>(237);
            __builder4.AddAttribute(238, "ChildContent",
                screenshotAndInfoHalvesFragment ?? (screenshotAndInfoHalvesFragment = BuildScreenshotAndInfoHalves));
            __builder4.CloseComponent();
        }

        /// <summary>
        /// Both halves are xs 12 and xl 6, so they stack below the xl breakpoint and sit side by
        /// side from xl up.
        /// </summary>
        internal void BuildScreenshotAndInfoHalves(RenderTreeBuilder __builder5)
        {
            __builder5.OpenComponent<FluentGridItem>(239);
            __builder5.AddComponentParameter(240, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder5.AddComponentParameter(241, "xl",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder5.AddAttribute(242, "ChildContent",
                screenshotStackFragment ?? (screenshotStackFragment = BuildScreenshotStack));
            __builder5.CloseComponent();
            __builder5.AddMarkupContent(264, "\r\n                    ");
            __builder5.OpenComponent<FluentGridItem>(265);
            __builder5.AddComponentParameter(266, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder5.AddComponentParameter(267, "xl",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder5.AddAttribute(268, "ChildContent",
                detailHalfFragment ?? (detailHalfFragment = BuildDetailHalf));
            __builder5.CloseComponent();
        }

        /// <summary>
        /// Centered vertical stack that holds the screenshot controls one above the other.
        /// </summary>
        internal void BuildScreenshotStack(RenderTreeBuilder __builder6)
        {
            __builder6.OpenComponent<FluentStack>(243);
            __builder6.AddComponentParameter(244, "Orientation",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Orientation>(
                    Orientation.Vertical));
            __builder6.AddComponentParameter(245, "HorizontalAlignment",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<HorizontalAlignment>(
                    HorizontalAlignment.Center));
            __builder6.AddAttribute(246, "ChildContent",
                screenshotAreaFragment ?? (screenshotAreaFragment = BuildScreenshotArea));
            __builder6.CloseComponent();
        }

        /// <summary>
        /// Two controls both call owner.RefreshScreenshot: an image button and a text button. They
        /// share the same Loading rule but differ in when they are disabled.
        /// </summary>
        internal void BuildScreenshotArea(RenderTreeBuilder __builder7)
        {
            // ImgSrc comes from owner.screenshotUUIDURL rather than from _data, so a new
            // screenshot shows once owner changes that field and re-renders.
            __builder7.OpenComponent<FluentImageSecureButton>(247);
            __builder7.AddComponentParameter(248, "ImgSrc",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(owner
                    .screenshotUUIDURL));
            // Loading is true only while RemoteScreenshotTask exists and has not finished. A null
            // task gives null == false, which is false. A faulted or canceled task counts as
            // completed, so Loading also ends in those cases.
            __builder7.AddComponentParameter(249, "Loading",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                    owner.RemoteScreenshotTask?.IsCompleted == false));
            __builder7.AddComponentParameter(250, "IconStart",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>(
                        new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Camera()));
            // owner is the receiver, so owner re-renders after RefreshScreenshot, and both Loading
            // values are read again from RemoteScreenshotTask.
            __builder7.AddComponentParameter(251, "OnClick",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory
                        .Create<MouseEventArgs>(owner, owner.RefreshScreenshot)));
            // Disabled for any status other than Online; version support is not checked for the
            // image button.
            __builder7.AddComponentParameter(252, "Disabled",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                    !(_data.DeviceStatus == DeviceStatusV2.Online)));
            __builder7.AddAttribute(253, "ChildContent", new RenderFragment(__builder8 =>
            {
                __builder8.AddContent(254, "Refresh");
            }));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(255, "\r\n                            ");
            __builder7.OpenComponent<FluentSecureButton>(256);
            __builder7.AddComponentParameter(257, "Loading",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                    owner.RemoteScreenshotTask?.IsCompleted == false));
            __builder7.AddComponentParameter(258, "IconStart",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Microsoft.FluentUI.AspNetCore.Components.Icon>(
                        new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Camera()));
            __builder7.AddComponentParameter(259, "Appearance",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Appearance?>(Appearance.Accent));
            __builder7.AddComponentParameter(260, "OnClick",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory
                        .Create<MouseEventArgs>(owner, owner.RefreshScreenshot)));
            // The text button adds a second condition. For an Online device with
            // IsUnsupportedVersion true, the expression is false || true = true, so only the image
            // button stays enabled for that device.
            __builder7.AddComponentParameter(261, "Disabled",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                    _data.DeviceStatus != DeviceStatusV2.Online || _data.IsUnsupportedVersion));
            __builder7.AddAttribute(262, "ChildContent", new RenderFragment(__builder8 =>
            {
                // The label is emitted as raw markup inside a text element instead of as escaped
                // text content.
                __builder8.AddMarkupContent(263, "<text>Refresh Screenshot</text>");
            }));
            __builder7.CloseComponent();
        }

        /// <summary>
        /// Wraps the detail cells in their own grid, so their columns are counted within this half
        /// and not within the outer page grid.
        /// </summary>
        internal void BuildDetailHalf(RenderTreeBuilder __builder6)
        {
            __builder6.OpenComponent<FluentGrid>(269);
            __builder6.AddAttribute(270, "ChildContent",
                detailGridFragment ?? (detailGridFragment = BuildDetailGrid));
            __builder6.CloseComponent();
        }

        /// <summary>
        /// Detail grid. The first two cells are half width at every size. The remaining six are
        /// full width on small screens and half width from md up. Each cell's content is cached in
        /// its own field, so these fragments are created only once per DetailFragments instance.
        /// </summary>
        internal void BuildDetailGrid(RenderTreeBuilder __builder7)
        {
            // Group cell at xs 6; together with the time zone cell at xs 6, these two fill one
            // 12-column row at any width.
            __builder7.OpenComponent<FluentGridItem>(271);
            __builder7.AddComponentParameter(272, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(273, "ChildContent",
                groupBlockFragment ?? (groupBlockFragment = BuildGroupBlock));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(299, "\r\n\r\n\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(300);
            __builder7.AddComponentParameter(301, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(302, "ChildContent",
                timeZoneCellFragment ?? (timeZoneCellFragment = BuildTimeZoneCell));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(335, "\r\n\r\n                            \r\n                            ");
            // The time zone cell is the second half of the first row that the group cell starts.
            __builder7.OpenComponent<FluentGridItem>(336);
            __builder7.AddComponentParameter(337, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(338, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            // From here on, each cell is xs 12 and md 6, so pairs share a row only from md up:
            // subscription with locator code, status with product, and local with external
            // network.
            __builder7.AddAttribute(339, "ChildContent",
                subscriptionCellFragment ?? (subscriptionCellFragment = BuildSubscriptionCell));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(369, "\r\n\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(370);
            __builder7.AddComponentParameter(371, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(372, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(373, "ChildContent",
                locatorCodeCellFragment ?? (locatorCodeCellFragment = BuildLocatorCodeCell));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(392, "\r\n\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(393);
            __builder7.AddComponentParameter(394, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(395, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(396, "ChildContent",
                statusCellFragment ?? (statusCellFragment = BuildStatusCell));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(422, "\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(423);
            __builder7.AddComponentParameter(424, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(425, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(426, "ChildContent",
                productCellFragment ?? (productCellFragment = BuildProductCell));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(463, "\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(464);
            __builder7.AddComponentParameter(465, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(466, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(467, "ChildContent",
                localNetworkSectionFragment ?? (localNetworkSectionFragment = RenderLocalNetworkSection));
            __builder7.CloseComponent();
            __builder7.AddMarkupContent(523, "\r\n                            \r\n                            ");
            __builder7.OpenComponent<FluentGridItem>(524);
            __builder7.AddComponentParameter(525, "xs",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
            __builder7.AddComponentParameter(526, "md",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
            __builder7.AddAttribute(527, "ChildContent",
                externalNetworkSectionFragment ?? (externalNetworkSectionFragment = RenderExternalNetworkSection));
            __builder7.CloseComponent();
        }

        /// <summary>
        /// Vertical stack at full height, so the group label and card together fill the height of
        /// their grid cell.
        /// </summary>
        internal void BuildGroupBlock(RenderTreeBuilder __builder8)
        {
            __builder8.OpenComponent<FluentStack>(274);
            __builder8.AddComponentParameter(275, "Style", "height:100%;");
            __builder8.AddComponentParameter(276, "Orientation",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Orientation>(
                    Orientation.Vertical));
            __builder8.AddAttribute(277, "ChildContent",
                groupCardFragment ?? (groupCardFragment = BuildGroupCard));
            __builder8.CloseComponent();
        }

        /// <summary>
        /// Label, then card. The group's own content comes from RenderDeviceGroupLink and is cached in deviceGroupLinkFragment.
        /// </summary>
        internal void BuildGroupCard(RenderTreeBuilder __builder9)
        {
            // The right margin leaves space between the label text and the card that follows it.
            __builder9.OpenComponent<FluentLabel>(278);
            __builder9.AddComponentParameter(279, "Style", "margin-right: 5px");
            __builder9.AddComponentParameter(280, "Typo",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<Typography>(Typography.H4));
            __builder9.AddAttribute(281, "ChildContent", new RenderFragment(__builder10 =>
            {
                __builder10.AddContent(282, "Device Group: ");
            }));
            __builder9.CloseComponent();
            __builder9.AddMarkupContent(283, "\r\n                                    ");
            __builder9.OpenComponent<FluentCard>(284);
            // The card's background uses the --neutral-layer-1 design token, and MinimalStyle is
            // switched on.
            __builder9.AddComponentParameter(285, "Style",
                "background-color: var(--neutral-layer-1)");
            __builder9.AddComponentParameter(286, "MinimalStyle",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers
                    .TypeCheck<bool>(true));
            // Cached like the other fragments, so the group link content reads the current _data
            // each time Blazor invokes it.
            __builder9.AddAttribute(287, "ChildContent", deviceGroupLinkFragment ?? (deviceGroupLinkFragment = RenderDeviceGroupLink));
            __builder9.CloseComponent();
        }
    }
}
