/*
 * Renders the network, resolution and design-library panels of a device detail view, plus a
 * trailing notes stack, straight into a RenderTreeBuilder. Each panel is nested three levels deep:
 * a section method opens a full-height, bottom-aligned vertical FluentStack, its content method
 * adds an H4 heading and a minimal FluentCard, and the card's body method reads device values from
 * _data. Child fragments are built lazily with ??= and kept in fields, so later renders hand back
 * the same delegates, and those delegates read _data each time they run. Captions are either
 * literal lambdas or shared fragments built from labels.captionSet, while links, the import button
 * and the notes template use members of owner.
 */
using ZenroRo.Core.Tools.DisplayFormatting;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16;

namespace ZALNOTOR.UI.Components.Components.Devices;

public partial class DisplayDeviceDetail : DataFetcherComponent<DeviceDTOV2>
{
    private sealed partial class DetailFragments
    {
        /// <summary>
        /// Outer wrapper of the local network panel; the stack only sets layout, and the heading
        /// and card are produced by RenderLocalNetworkContent when FluentStack renders its child
        /// content.
        /// </summary>
        internal void RenderLocalNetworkSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(468);
            builder.AddComponentParameter(469, "Style", "height:100%;");
            builder.AddComponentParameter(470, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(471, "VerticalAlignment", VerticalAlignment.Bottom);
            // The child fragment is created once and cached in localNetworkContentFragment, so repeated renders hand the
            // FluentStack the same delegate instead of allocating a new one each time.
            builder.AddAttribute(472, "ChildContent", localNetworkContentFragment ??= new RenderFragment(RenderLocalNetworkContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits the H4 heading followed by a card whose body is the local network table, in that
        /// order, so the heading always sits above the card inside the bottom-aligned stack.
        /// </summary>
        internal void RenderLocalNetworkContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(473);
            builder.AddComponentParameter(474, "Typo", Typography.H4);
            // The heading fragment is shared through the outer labels instance, so all copies of this
            // component reuse a single delegate.
            builder.AddAttribute(475, "ChildContent", labels.localNetworkCaptionFragment ??= new RenderFragment(labels.captionSet.LocalNetworkCaption));
            builder.CloseComponent();
            // Whitespace-only text node between heading and card; it affects only spacing in the
            // output DOM, and its sequence number must stay unique within this method.
            builder.AddMarkupContent(477, "\r\n                                    ");
            builder.OpenComponent<FluentCard>(478);
            builder.AddComponentParameter(479, "Height", "100%");
            builder.AddComponentParameter(480, "MinimalStyle", true);
            builder.AddComponentParameter(481, "Style", "background-color: var(--neutral-layer-1)");
            // Cached in localNetworkTableFragment for the same reason; each section below caches its own fragments in
            // separate fields.
            builder.AddAttribute(482, "ChildContent", localNetworkTableFragment ??= new RenderFragment(RenderLocalNetworkTable));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each row is a tr with two td cells: an H6 caption on the left and the raw or formatted
        /// value on the right, closed in reverse order of opening so the element stack balances.
        /// </summary>
        internal void RenderLocalNetworkTable(RenderTreeBuilder builder)
        {
            // Unlike the external table, _data and LocalNet are dereferenced without a null guard,
            // so this table needs loaded data with a non-null LocalNet before it renders.
            var localNet = _data.LocalNet;

            builder.OpenElement(483, "table");

            builder.OpenElement(484, "tr");
            builder.OpenElement(485, "td");
            builder.OpenComponent<FluentLabel>(486);
            builder.AddComponentParameter(487, "Typo", Typography.H6);
            builder.AddAttribute(488, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(489, "IP:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(490, "\r\n                                                ");
            builder.OpenElement(491, "td");
            // A null IPAddress leaves the value cell empty instead of failing.
            builder.AddContent(492, localNet.IPAddress);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(493, "\r\n                                            ");

            builder.OpenElement(494, "tr");
            builder.OpenElement(495, "td");
            builder.OpenComponent<FluentLabel>(496);
            builder.AddComponentParameter(497, "Typo", Typography.H6);
            builder.AddAttribute(498, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(499, "MAC:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(500, "\r\n                                                ");
            builder.OpenElement(501, "td");
            // Only the MAC value is passed through a formatter; the other cells in this table show
            // their values unchanged.
            builder.AddContent(502, NetworkingFormatters.ToMACAddressWithColon(localNet.PhysicalAddress));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(503, "\r\n                                            ");

            builder.OpenElement(504, "tr");
            builder.OpenElement(505, "td");
            builder.OpenComponent<FluentLabel>(506);
            builder.AddComponentParameter(507, "Typo", Typography.H6);
            builder.AddAttribute(508, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(509, "Port:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(510, "\r\n                                                ");
            builder.OpenElement(511, "td");
            // Port goes through the object overload of AddContent, so a non-string value is
            // rendered through its string form.
            builder.AddContent(512, localNet.Port);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(513, "\r\n                                            ");

            builder.OpenElement(514, "tr");
            builder.OpenElement(515, "td");
            builder.OpenComponent<FluentLabel>(516);
            builder.AddComponentParameter(517, "Typo", Typography.H6);
            builder.AddAttribute(518, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(519, "Gateway:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(520, "\r\n                                                ");
            builder.OpenElement(521, "td");
            // The gateway row is last, so no whitespace node follows it before the table closes.
            builder.AddContent(522, localNet.GatewayIPAddress);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the table opened at the start; every OpenElement here needs a matching
            // CloseElement or the render tree is malformed.
            builder.CloseElement();
        }

        /// <summary>
        /// Same stack layout as the local section, but the content and table fragments are cached
        /// in their own fields, so the two panels never share delegates.
        /// </summary>
        internal void RenderExternalNetworkSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(528);
            builder.AddComponentParameter(529, "Style", "height:100%;");
            builder.AddComponentParameter(530, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(531, "VerticalAlignment", VerticalAlignment.Bottom);
            builder.AddAttribute(532, "ChildContent", externalNetworkContentFragment ??= new RenderFragment(RenderExternalNetworkContent));
            builder.CloseComponent();
        }

        internal void RenderExternalNetworkContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(533);
            builder.AddComponentParameter(534, "Typo", Typography.H4);
            // This heading is a literal, whereas the local panel's heading comes from the shared
            // labels caption set.
            builder.AddAttribute(535, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(536, "External (ENET):")));
            builder.CloseComponent();
            builder.AddMarkupContent(537, "\r\n                                    ");
            builder.OpenComponent<FluentCard>(538);
            builder.AddComponentParameter(539, "Height", "100%");
            builder.AddComponentParameter(540, "MinimalStyle", true);
            builder.AddComponentParameter(541, "Style", "background-color: var(--neutral-layer-1)");
            builder.AddAttribute(542, "ChildContent", externalNetworkTableFragment ??= new RenderFragment(RenderExternalNetworkTable));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every value here is read through _data?. or a null check, so with no data loaded the
        /// rows still render, with an empty link and empty MAC and port cells.
        /// </summary>
        internal void RenderExternalNetworkTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(543, "table");

            builder.OpenElement(544, "tr");
            builder.OpenElement(545, "td");
            builder.OpenComponent<FluentLabel>(546);
            builder.AddComponentParameter(547, "Typo", Typography.H6);
            // The IP, MAC and Port captions come from shared fragments on labels instead of the
            // inline lambdas used by the local table.
            builder.AddAttribute(548, "ChildContent", labels.ipCaptionFragment ??= new RenderFragment(labels.captionSet.IpCaption));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(550, "\r\n                                                ");
            builder.OpenElement(551, "td");
            builder.OpenComponent<FluentSecureAnchor>(552);
            // The policy name is handed to FluentSecureAnchor, which decides how the link is shown
            // for the current user.
            builder.AddComponentParameter(553, "Policy", "Read access for ENET screens");
            builder.AddComponentParameter(554, "Appearance", (Appearance?)Appearance.Hypertext);
            // The link target is the "ENETs" area detail for the external IP address; when _data
            // is null an empty identifier is passed, so GetAreaDetails must accept an empty
            // string.
            builder.AddComponentParameter(555, "Href", owner.eliteNavigationService.GetAreaDetails("ENETs", _data?.ENet.IPAddress ?? string.Empty));
            // The anchor text is produced by RenderExternalNetworkAddress, which reads the same IP
            // value used for the Href.
            builder.AddAttribute(556, "ChildContent", externalNetworkAddressFragment ??= new RenderFragment(RenderExternalNetworkAddress));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(558, "\r\n                                            ");

            builder.OpenElement(559, "tr");
            builder.OpenElement(560, "td");
            builder.OpenComponent<FluentLabel>(561);
            builder.AddComponentParameter(562, "Typo", Typography.H6);
            builder.AddAttribute(563, "ChildContent", labels.macCaptionFragment ??= new RenderFragment(labels.captionSet.MacCaption));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(565, "\r\n                                                ");
            builder.OpenElement(566, "td");
            // The explicit null check keeps the formatter from being called without data; a null
            // content value renders as an empty cell.
            builder.AddContent(567, _data == null ? null : NetworkingFormatters.ToMACAddressWithColon(_data.ENet.PhysicalAddress));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(568, "\r\n                                            ");

            builder.OpenElement(569, "tr");
            builder.OpenElement(570, "td");
            builder.OpenComponent<FluentLabel>(571);
            builder.AddComponentParameter(572, "Typo", Typography.H6);
            builder.AddAttribute(573, "ChildContent", labels.portCaptionFragment ??= new RenderFragment(labels.captionSet.PortCaption));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(575, "\r\n                                                ");
            builder.OpenElement(576, "td");
            // Only _data is null-guarded here; ENet itself is assumed to be non-null whenever
            // _data is present.
            builder.AddContent(577, _data?.ENet.Port);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Uses the same empty-string fallback as the Href argument, so link text and target
        /// identifier stay consistent when _data is null.
        /// </summary>
        internal void RenderExternalNetworkAddress(RenderTreeBuilder builder)
        {
            builder.AddContent(557, _data?.ENet.IPAddress ?? string.Empty);
        }

        /// <summary>
        /// Entry point of the resolution panel, with the same stack, content and table chain as the
        /// network panels.
        /// </summary>
        internal void RenderResolutionSection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(583);
            builder.AddComponentParameter(584, "Style", "height:100%;");
            builder.AddComponentParameter(585, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(586, "VerticalAlignment", VerticalAlignment.Bottom);
            builder.AddAttribute(587, "ChildContent", resolutionContentFragment ??= new RenderFragment(RenderResolutionContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Heading caption is a shared labels fragment; the card body is the resolution table.
        /// </summary>
        internal void RenderResolutionContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(588);
            builder.AddComponentParameter(589, "Typo", Typography.H4);
            builder.AddAttribute(590, "ChildContent", labels.resolutionCaptionFragment ??= new RenderFragment(labels.captionSet.ResolutionCaption));
            builder.CloseComponent();
            builder.AddMarkupContent(592, "\r\n                    ");
            builder.OpenComponent<FluentCard>(593);
            builder.AddComponentParameter(594, "Height", "100%");
            builder.AddComponentParameter(595, "MinimalStyle", true);
            builder.AddComponentParameter(596, "Style", "background-color: var(--neutral-layer-1)");
            builder.AddAttribute(597, "ChildContent", resolutionTableFragment ??= new RenderFragment(RenderResolutionTable));
            builder.CloseComponent();
        }

        internal void RenderResolutionTable(RenderTreeBuilder builder)
        {
            // Like the local network table, this reads _data.Resolution without a null guard and
            // requires loaded data.
            var resolution = _data.Resolution;

            builder.OpenElement(598, "table");

            builder.OpenElement(599, "tr");
            builder.OpenElement(600, "td");
            builder.OpenComponent<FluentLabel>(601);
            builder.AddComponentParameter(602, "Typo", Typography.H6);
            builder.AddAttribute(603, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(604, "Orientation:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(605, "\r\n                                ");
            builder.OpenElement(606, "td");
            // Orientation is shown as its string form; no mapping to friendlier text is applied.
            builder.AddContent(607, resolution.Orientation);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(608, "\r\n                            ");

            builder.OpenElement(609, "tr");
            builder.OpenElement(610, "td");
            builder.OpenComponent<FluentLabel>(611);
            builder.AddComponentParameter(612, "Typo", Typography.H6);
            builder.AddAttribute(613, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(614, "Aspect Ratio:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(615, "\r\n                                ");
            builder.OpenElement(616, "td");
            builder.AddContent(617, resolution.AspectRatio);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(618, "\r\n                            ");

            builder.OpenElement(619, "tr");
            builder.OpenElement(620, "td");
            builder.OpenComponent<FluentLabel>(621);
            builder.AddComponentParameter(622, "Typo", Typography.H6);
            builder.AddAttribute(623, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(624, "Dimension:")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(625, "\r\n                                ");
            builder.OpenElement(626, "td");
            // Width, the separator and Height are three separate content frames in one cell, so a
            // 1920 by 1080 resolution renders as "1920x1080" with no spaces.
            builder.AddContent(627, resolution.Width);
            builder.AddContent(628, "x");
            builder.AddContent(629, resolution.Height);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Entry point of the design library panel; the card body switches between an import button
        /// and a link depending on the data.
        /// </summary>
        internal void RenderDesignLibrarySection(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(635);
            builder.AddComponentParameter(636, "Style", "height:100%;");
            builder.AddComponentParameter(637, "Orientation", Orientation.Vertical);
            builder.AddComponentParameter(638, "VerticalAlignment", VerticalAlignment.Bottom);
            builder.AddAttribute(639, "ChildContent", designLibraryContentFragment ??= new RenderFragment(RenderDesignLibraryContent));
            builder.CloseComponent();
        }

        internal void RenderDesignLibraryContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(640);
            builder.AddComponentParameter(641, "Typo", Typography.H4);
            builder.AddAttribute(642, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(643, "Design Library:")));
            builder.CloseComponent();
            builder.AddMarkupContent(644, "\r\n                    ");
            builder.OpenComponent<FluentCard>(645);
            builder.AddComponentParameter(646, "Height", "100%");
            builder.AddComponentParameter(647, "MinimalStyle", true);
            builder.AddComponentParameter(648, "Style", "background-color: var(--neutral-layer-1)");
            builder.AddAttribute(649, "ChildContent", designLibraryLinkFragment ??= new RenderFragment(RenderDesignLibraryLink));
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses one of two outputs: when the device has no design collection, or its UUID is
        /// null or empty, it renders an import button; otherwise it renders a link to that
        /// collection.
        /// </summary>
        internal void RenderDesignLibraryLink(RenderTreeBuilder builder)
        {
            // The ?. covers a missing DesignCollectionMiniDTOV2, so a device with no collection
            // object also takes the button branch; _data itself is not guarded.
            if (string.IsNullOrEmpty(_data.DesignCollectionMiniDTOV2?.DesignCollectionUUID))
            {
                builder.OpenComponent<FluentSecureButton>(650);
                builder.AddComponentParameter(651, "Policy", "Publish designs to devices");
                builder.AddComponentParameter(652, "Appearance", (Appearance?)Appearance.Accent);
                // Loading is true only while a RemoteImportTask exists and has not completed; with
                // no task, null == false evaluates to false, so the button shows no spinner.
                builder.AddComponentParameter(653, "Loading", owner.RemoteImportTask?.IsCompleted == false);
                // The callback targets owner so that the outer component re-renders after
                // ImportFromDevice, letting Loading and the design library link refresh.
                builder.AddComponentParameter(654, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(owner, owner.ImportDevice));
                builder.AddComponentParameter(655, "IconStart", (Icon)new FolderZip());
                // Any status other than Online disables the button, so import can start only on an
                // online device.
                builder.AddComponentParameter(656, "Disabled", _data.DeviceStatus != DeviceStatusV2.Online);
                builder.AddComponentParameter(657, "Title", "Retrieve and register active design");
                builder.AddAttribute(658, "ChildContent", labels.designLibraryImportCaptionFragment ??= new RenderFragment(labels.captionSet.DesignLibraryImportCaption));
                builder.CloseComponent();
                // Returning here keeps the anchor from rendering as well; the two branches use
                // separate sequence ranges, so switching between them replaces one component with
                // the other.
                return;
            }

            builder.OpenComponent<FluentAnchor>(660);
            // Reached only when the UUID is non-empty; the link points to the "DesignLibraries"
            // area detail for that collection.
            builder.AddComponentParameter(661, "Href", owner.eliteNavigationService.GetAreaDetails("DesignLibraries", _data.DesignCollectionMiniDTOV2.DesignCollectionUUID ?? string.Empty));
            builder.AddComponentParameter(662, "Appearance", (Appearance?)Appearance.Hypertext);
            builder.AddAttribute(663, "ChildContent", designCollectionNameFragment ??= new RenderFragment(RenderDesignCollectionName));
            builder.CloseComponent();
        }

        /// <summary>
        /// Invoked only as the anchor's child content, which renders only when
        /// DesignCollectionMiniDTOV2 is non-null, so designCollection is safe to dereference here.
        /// </summary>
        internal void RenderDesignCollectionName(RenderTreeBuilder builder)
        {
            var designCollection = _data.DesignCollectionMiniDTOV2;

            builder.AddContent(664, designCollection.DesignCollectionName ?? string.Empty);
            // The code line is optional: a collection named Lobby with code LB1 renders as Lobby,
            // a line break, then LB1, while an empty or null code renders the name alone.
            if (!string.IsNullOrEmpty(designCollection.DesignCollectionCode))
            {
                builder.AddMarkupContent(665, "<br>");
                builder.AddContent(666, designCollection.DesignCollectionCode);
            }
        }

        /// <summary>
        /// Vertical stack holding the device notes, placed after the other panels.
        /// </summary>
        internal void RenderTrailingStack(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(671);
            builder.AddComponentParameter(672, "Orientation", Orientation.Vertical);
            // DeviceNotesTemplate is called once, with the _data value present at first render;
            // later renders reuse that cached fragment instead of calling the template again.
            builder.AddAttribute(673, "ChildContent", deviceNotesFragment ??= owner.DeviceNotesTemplate(_data));
            builder.CloseComponent();
        }
    }
}
