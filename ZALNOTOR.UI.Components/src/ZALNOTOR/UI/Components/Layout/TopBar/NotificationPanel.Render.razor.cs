/*
 * Builds the notification panel's markup by hand: a top row where a spacer pushes an underlined
 * "Dismiss all" button to the right, then one bordered card for each notification not yet
 * dismissed. Each card's border colour comes from the notification type, its message is inserted
 * as raw markup, and its own button dismisses just that notification. The handlers are DismissAll
 * and Dismiss from the other half of this partial class, and both reload ListOfNotifs after
 * clearing.
 */
using System.Linq;
using ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Layout.TopBar
{
    public partial class NotificationPanel
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<FluentStack>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenComponent<FluentSpacer>(2);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(3, "\r\n    ");
                __builder2.OpenComponent<FluentButton>(4);
                __builder2.AddComponentParameter(5, "Appearance", (Appearance?)Appearance.Stealth);
                __builder2.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissAll));
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(8, "<u>Dismiss all</u>");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\r\n\r\n<br>");

            // The IsDismissed filter is applied at render time, so a reloaded list that still
            // holds cleared items leaves them out. An empty list renders only the top row and the
            // line break.
            foreach (var mesg in ListOfNotifs.Where(m => !m.IsDismissed))
            {
                // This is the base card style. A single border-color declaration is appended
                // below, and it needs no separator because the base string already ends with a
                // semicolon.
                var colour = "height:auto; border:solid 10px; border-top: 20px solid; border-radius:3px;";

                switch (mesg.NotificationType)
                {
                    case MessageTypes.Warning:
                        colour += "border-color: var(--warning)";
                        break;
                    case MessageTypes.Error:
                        colour += "border-color: var(--error)";
                        break;
                    case MessageTypes.Success:
                        colour += "border-color: var(--success)";
                        break;
                    // Any type other than Warning, Error or Success falls back to the info colour.
                    default:
                        colour += "border-color: var(--info)";
                        break;
                }

                // Every card reuses the same sequence numbers, and no key is set, so the renderer
                // matches cards by their position in the loop.
                __builder.OpenComponent<FluentCard>(10);
                __builder.AddComponentParameter(11, "Style", (string)colour);
                __builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<FluentStack>(13);
                    __builder2.AddComponentParameter(14, "Orientation", Orientation.Horizontal);
                    __builder2.AddAttribute(15, "ChildContent", (RenderFragment)((__builder3) => {
                        // MarkupString inserts NotificationMessage as HTML without encoding, so
                        // any tags in the message are rendered as elements.
                        __builder3.AddContent(16, new MarkupString(mesg.NotificationMessage));
                        __builder3.AddMarkupContent(17, "\r\n            ");
                        __builder3.OpenComponent<FluentSpacer>(18);
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(19, "\r\n            ");
                        __builder3.OpenComponent<FluentButton>(20);
                        __builder3.AddComponentParameter(21, "IconEnd", (Icon)(new Icons.Regular.Size24.DismissCircle()));
                        // The lambda captures this iteration's mesg, so each button dismisses its
                        // own notification and not the last one in the loop.
                        __builder3.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dismiss(mesg)));
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(23, "\r\n    <br>\r\n    <br>\r\n    <hr>");
            }
        }
    }
}
