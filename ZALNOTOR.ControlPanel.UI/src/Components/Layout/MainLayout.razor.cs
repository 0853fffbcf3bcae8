/*
 * Draws the frame that every routed page renders inside: a header with the logo and title, a
 * horizontal row with the navigation menu beside the page body, and a footer with the app version
 * and the current year. OnInitialized reads the year and the version once, before the first
 * render. BuildRenderTree then reads those two fields whenever it draws the footer. The routed
 * page arrives through the inherited Body fragment and goes into the content div. After the layout
 * come the Fluent UI hosts for toasts, dialogs, tooltips, message bars and menus, followed by the
 * Blazor error banner.
 */
#pragma warning disable 1591

namespace ZALNOTOR.ControlPanel.UI.Components.Layout
{
    public class MainLayout : Microsoft.AspNetCore.Components.LayoutComponentBase
    {
        /// <summary>
        /// Set only in OnInitialized from the local clock. A layout instance that stays alive
        /// across New Year keeps showing the old year until it is created again.
        /// </summary>
        public int _currentYear;
        /// <summary>
        /// Empty until OnInitialized replaces it with the string returned by AppVersionService.
        /// </summary>
        public string _version = "";

        /// <summary>
        /// Filled by dependency injection before OnInitialized runs, and used there without a null
        /// check. Blazor cannot create the layout unless an IAppVersionService is registered.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] public ZenroRo.Core.Tools.Abstractions.Versions.IAppVersionService AppVersionService { get; set; }

        /// <summary>
        /// Runs once per component instance before its first render, so the year and version stay
        /// fixed for the life of the layout. Later renders reuse the stored values.
        /// </summary>
        protected override void OnInitialized()
        {
            _currentYear = System.DateTime.Now.Year;
            _version = AppVersionService.GetVersionWithGitHash();
        }

        /// <summary>
        /// Each integer passed to Open/Add is a sequence number that Blazor's diff uses to match
        /// frames between renders. When elements are added or moved, these numbers must stay fixed
        /// and increase in source order.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLayout>(0);
            // Each nested lambda is a RenderFragment given to a component as ChildContent. It runs
            // when that component renders its children, not when this method runs.
            __builder.AddAttribute(1, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentLayout.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentHeader>(2);
                __builder2.AddComponentParameter(3, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentHeader.Class), "siteheader");
                __builder2.AddAttribute(4, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentHeader.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(5, "a");
                    __builder3.AddAttribute(6, "href", "/");
                    __builder3.AddAttribute(7, "aria-label", "Back to the homepage");
                    __builder3.AddAttribute(8, "style", "padding-right: 5px");
                    __builder3.OpenElement(9, "div");
                    __builder3.AddAttribute(10, "class", "logo");
                    __builder3.AddAttribute(11, "role", "presentation");
                    __builder3.AddAttribute(12, "aria-hidden", "true");
                    __builder3.AddAttribute(13, "itemprop", "logo");
                    __builder3.AddAttribute(14, "itemscope", "itemscope");
                    __builder3.OpenElement(15, "img");
                    __builder3.AddAttribute(16, "height", "30");
                    // The path follows the _content/<assembly name> layout for static files
                    // shipped with a Razor class library. Renaming the assembly therefore changes
                    // the image URL, and the file must be under images/ in that library.
                    __builder3.AddAttribute(17, "src", "./_content/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "/images/CElogo.png");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(18, "\r\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(19);
                    __builder3.AddComponentParameter(20, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentLabel.Style), "font-size: 25pt; color: #FFFFFF");
                    __builder3.AddAttribute(21, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentLabel.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(22, "ECM Control Panel");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(23, "\r\n        ");
                    // The spacer fills the header width that is left, so it sits after the title
                    // and takes up the trailing space.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSpacer>(24);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(25, "\r\n\r\n    ");
                // A full-width horizontal stack places NavMenu on the left and the body content
                // beside it.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(26);
                __builder2.AddComponentParameter(27, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.Class), "main");
                __builder2.AddComponentParameter(28, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.Orientation), Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder2.AddComponentParameter(29, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.Width), "100%");
                __builder2.AddAttribute(30, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentStack.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<ZALNOTOR.ControlPanel.UI.Components.Layout.NavMenu>(31);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(32, "\r\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentBodyContent>(33);
                    __builder3.AddComponentParameter(34, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentBodyContent.Class), "body-content");
                    __builder3.AddAttribute(35, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentBodyContent.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenElement(36, "div");
                        __builder4.AddAttribute(37, "class", "content");
                        // Body is the page content supplied by the RouteView or LayoutView in
                        // UIApp, wrapped here in the content div.
                        __builder4.AddContent(38, Body);
                        __builder4.CloseElement();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(39, "\r\n    ");
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentFooter>(40);
                __builder2.AddComponentParameter(41, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentFooter.Style), "height: 40px; color: white; font-size: var(--type-ramp-minus-1-font-size); line-height: var(--type-ramp-base-line-height);");
                __builder2.AddAttribute(42, nameof(Microsoft.FluentUI.AspNetCore.Components.FluentFooter.ChildContent), (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenElement(43, "div");
                    __builder3.AddAttribute(44, "class", "version");
                    __builder3.AddMarkupContent(45, "\r\n            Version: ");
                    // AddContent HTML-encodes the version string, unlike the surrounding
                    // AddMarkupContent calls, which insert raw markup.
                    __builder3.AddContent(46, _version);
                    __builder3.AddMarkupContent(47, "\r\n            &nbsp;-&nbsp;\r\n            ");
                    __builder3.AddMarkupContent(48, "<a href=\"https://contoso.example\">Powering your Elite PI</a>");
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(49, "\r\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentSpacer>(50);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(51, "\r\n        ");
                    __builder3.OpenElement(52, "div");
                    __builder3.AddAttribute(53, "class", "copy");
                    __builder3.AddMarkupContent(54, "\r\n            Contoso Systems, Inc. © ");
                    // The stored integer year is written as text, so the line reads with whatever
                    // year OnInitialized captured.
                    __builder3.AddContent(55, _currentYear);
                    __builder3.AddMarkupContent(56, ". All rights reserved.\r\n        ");
                    __builder3.CloseElement();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(57, "\r\n\r\n");
            // The providers are rendered once per layout instance, outside FluentLayout. Every
            // page that uses MainLayout therefore has a host for toasts, dialogs, tooltips,
            // message bars and menus opened through the Fluent UI services.
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentToastProvider>(58);
            __builder.CloseComponent();
            __builder.AddMarkupContent(59, "\r\n");
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDialogProvider>(60);
            __builder.CloseComponent();
            __builder.AddMarkupContent(61, "\r\n");
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentTooltipProvider>(62);
            __builder.CloseComponent();
            __builder.AddMarkupContent(63, "\r\n");
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentMessageBarProvider>(64);
            __builder.CloseComponent();
            __builder.AddMarkupContent(65, "\r\n");
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentMenuProvider>(66);
            __builder.CloseComponent();
            __builder.AddMarkupContent(67, "\r\n\r\n");
            // Blazor's client script shows this blazor-error-ui element when an unhandled error
            // occurs. That script handles the reload and dismiss links; this component does not.
            __builder.AddMarkupContent(68, "<div id=\"blazor-error-ui\">\r\n    An unhandled error has occurred.\r\n    <a href class=\"reload\">Reload</a>\r\n    <a class=\"dismiss\">🗙</a></div>");
        }
    }
}
#pragma warning restore 1591
