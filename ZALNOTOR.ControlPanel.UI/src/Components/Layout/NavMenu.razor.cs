/*
 * Renders the side navigation: a checkbox and label that serve as an expand/collapse toggle, and a
 * Fluent nav menu with links to the home, backup and restore, and system reset routes. The
 * component has no parameters or state. The toggle depends only on the checkbox in the browser and
 * the navmenu-icon class, and no C# code handles it. The label's icon is created through a
 * TypeInference helper, which takes the FluentIcon generic argument from the type of the icon
 * object passed in. A style block after the menu adjusts the nav item backgrounds and hover look.
 */
#pragma warning disable 1591

namespace ZALNOTOR.ControlPanel.UI.Components.Layout
{
    public class NavMenu : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "background-color: #d1d3d4;");
            __builder.AddAttribute(2, "class", "navmenu");
            // The input has no Blazor binding, so checking it changes nothing on the C# side. The
            // label below points at its id through for, which makes clicking the icon toggle the
            // checkbox.
            __builder.AddMarkupContent(3, "<input type=\"checkbox\" title=\"Menu expand/collapse toggle\" id=\"navmenu-toggle\" class=\"navmenu-icon\">\r\n    ");
            __builder.OpenElement(4, "label");
            __builder.AddAttribute(5, "for", "navmenu-toggle");
            __builder.AddAttribute(6, "class", "navmenu-icon");
            // Sequence numbers 7, 8 and 9 go to the icon component, its Value and its Color. They
            // are used inside the helper and must not be reused by other frames in this method.
            global::__Blazor.ZALNOTOR.ControlPanel.UI.Components.Layout.NavMenu.TypeInference.CreateFluentIcon_0(__builder, 7, 8, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Navigation(), 9, Microsoft.FluentUI.AspNetCore.Components.Color.Neutral);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n    ");
            __builder.OpenElement(11, "nav");
            __builder.AddAttribute(12, "class", "sitenav");
            // aria-labelledby refers to the FluentNavMenu Id, main-menu, set below, so the two
            // values must change together.
            __builder.AddAttribute(13, "aria-labelledby", "main-menu");
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentNavMenu>(14);
            // Gives the menu a fixed width of 250.
            __builder.AddComponentParameter(15, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavMenu.Width), 250);
            __builder.AddComponentParameter(16, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavMenu.Id), "main-menu");
            __builder.AddComponentParameter(17, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavMenu.Title), "Main menu");
            __builder.AddAttribute(18, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavMenu.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentNavLink>(19);
                __builder2.AddComponentParameter(20, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Href), "/");
                // NavLinkMatch.All makes Home active only when the whole URL matches "/". Without
                // it, the Home link would be highlighted on every page, while the other links keep
                // prefix matching.
                __builder2.AddComponentParameter(21, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Match), Microsoft.AspNetCore.Components.Routing.NavLinkMatch.All);
                __builder2.AddComponentParameter(22, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Icon), new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Home());
                __builder2.AddComponentParameter(23, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.IconColor), Microsoft.FluentUI.AspNetCore.Components.Color.Accent);
                __builder2.AddAttribute(24, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(25, "Home");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(26, "\r\n            ");
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentNavLink>(27);
                // The href has no leading slash, so it resolves against the document's base URI.
                // This keeps it working when the app is hosted under a sub-path.
                __builder2.AddComponentParameter(28, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Href), "backupandrestore");
                __builder2.AddComponentParameter(29, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Icon), new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Circle());
                __builder2.AddComponentParameter(30, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.IconColor), Microsoft.FluentUI.AspNetCore.Components.Color.Accent);
                __builder2.AddAttribute(31, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(32, "Backup and Restore");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(33, "\r\n            ");
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentNavLink>(34);
                __builder2.AddComponentParameter(35, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Href), "systemreset");
                __builder2.AddComponentParameter(36, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.Icon), new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size20.Circle());
                __builder2.AddComponentParameter(37, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.IconColor), Microsoft.FluentUI.AspNetCore.Components.Color.Accent);
                __builder2.AddAttribute(38, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentNavLink.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(39, "System Reset");
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n\r\n");
            // Inline style block rendered with the menu. It makes nav item backgrounds
            // transparent, and on hover over an item with no disabled element it shows a pointer
            // cursor and the neutral secondary fill. !important lets both rules win over other
            // rules for the same properties.
            __builder.AddMarkupContent(41, "<style>\r\n    [b-vs37bumpa7] .fluent-nav-item .positioning-region:hover:not(:has(.disabled)) {\r\n        cursor: pointer;\r\n        background: var(--neutral-fill-secondary-rest) !important;\r\n    }\r\n\r\n    [b-vs37bumpa7] .fluent-nav-item .positioning-region {\r\n        background: transparent !important;\r\n    }\r\n</style>");
        }
    }
}

namespace __Blazor.ZALNOTOR.ControlPanel.UI.Components.Layout.NavMenu
{
    /// <summary>
    /// Lets the FluentIcon&lt;Icon&gt; type argument be inferred from the icon object passed in,
    /// which a direct OpenComponent call cannot do.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens FluentIcon&lt;Icon&gt; at seq, then sets Value at __seq0 and Color at __seq1.
        /// Color is nullable, so a caller can pass null for no colour.
        /// </summary>
        public static void CreateFluentIcon_0<Icon>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, Icon __arg0, int __seq1, global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.Color> __arg1) where Icon : global::Microsoft.FluentUI.AspNetCore.Components.Icon, new()
        {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Icon>.Color), __arg1);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
