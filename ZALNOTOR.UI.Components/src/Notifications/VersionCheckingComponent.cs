/*
 * Shows the outcome of an application version check as a single notification. The component
 * renders a progress indicator on its first pass, asks the injected version-checking service for a
 * result once that first render completes, then re-renders. On the second pass the result's
 * VersionCheckResult picks the intent of a FluentMessageBar and its fallback text. The loading
 * flag and the stored response are the only state shared between the lifecycle hook and the render
 * method.
 */
using ZALNOTOR.UI.Components.Information;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Notifications
{
    /// <summary>
    /// Builds its render tree in code rather than from markup, so every frame carries an explicit
    /// sequence number.
    /// </summary>
    public class VersionCheckingComponent : ComponentBase
    {
        /// <summary>
        /// Supplied by dependency injection before any lifecycle method runs, so OnAfterRenderAsync
        /// can call it without a null check.
        /// </summary>
        [Inject]
        private IVersionCheckingService VersionCheckingService { get; set; }

        /// <summary>
        /// Starts true so the first render always takes the progress branch; it is set to false
        /// only after the service call returns.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Stays null until the first check finishes, and BuildRenderTree reads it only once
        /// IsLoading is false.
        /// </summary>
        private IVersionCheckingService.VersionCheckingServiceResponse versionCheckingServiceResponse = null;
        /// <summary>
        /// Runs the check after the first render rather than during initialization, so the progress
        /// bar is already on screen while the service call is pending.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Later renders also pass through this hook, and this guard keeps them from repeating
            // the check and re-rendering in a loop.
            if (firstRender)
            {
                // If this call throws, the next two lines never run and IsLoading stays true, so
                // the progress bar remains.
                versionCheckingServiceResponse = await VersionCheckingService.CheckVersionAsync();
                IsLoading = false;
                // A component is not re-rendered just because OnAfterRenderAsync finished, so this
                // request is what moves the view from loading to the result.
                InvokeAsync(StateHasChanged); // Trigger a re-render
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// The sequence numbers passed to the builder identify each frame position for diffing and
        /// must stay unique and unchanged per position when branches are edited.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The progress bar is the whole output while loading, and the early return skips the
            // result section.
            if (IsLoading)
            {
                __builder.OpenComponent<FluentProgress>(0);
                __builder.CloseComponent();
                return;
            }
            // A null response after loading renders nothing, not even the hidden debug element.
            if (versionCheckingServiceResponse != null)
            {
                switch (versionCheckingServiceResponse.VersionCheckResult)
                {
                    case IVersionCheckingService.VersionCheckResult.Good:
                        // A Good result is silent unless the service sends text, so a blank or
                        // whitespace message leaves only the hidden debug div.
                        if (!string.IsNullOrWhiteSpace(versionCheckingServiceResponse.Message))
                        {
                            __builder.OpenComponent<FluentMessageBar>(1);
                            __builder.AddComponentParameter(2, "FadeIn", true);
                            __builder.AddComponentParameter(3, "Title", versionCheckingServiceResponse.Title);
                            __builder.AddComponentParameter(4, "Intent", (MessageIntent?)MessageIntent.Success);
                            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                            {
                                __builder2.OpenElement(6, "div");
                                // MarkupString inserts Message as raw HTML, so any tags in the
                                // service text are rendered as elements rather than shown as text.
                                __builder2.AddContent(7, new MarkupString(versionCheckingServiceResponse.Message));
                                __builder2.CloseElement();
                            }));
                            __builder.CloseComponent();
                        }
                        break;
                    // Unlike the other result cases, this one wraps its body in a FluentLabel and
                    // sets no FadeIn parameter.
                    case IVersionCheckingService.VersionCheckResult.UpdateAvailable:
                        __builder.OpenComponent<FluentMessageBar>(8);
                        __builder.AddComponentParameter(9, "Title", versionCheckingServiceResponse.Title);
                        __builder.AddComponentParameter(10, "Intent", (MessageIntent?)MessageIntent.Info);
                        __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            __builder2.OpenComponent<FluentLabel>(12);
                            __builder2.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                            {
                                // The service text takes precedence. The built-in sentence appears
                                // only when Message is null, empty or whitespace.
                                if (!string.IsNullOrWhiteSpace(versionCheckingServiceResponse.Message))
                                {
                                    __builder3.OpenElement(14, "div");
                                    __builder3.AddContent(15, new MarkupString(versionCheckingServiceResponse.Message));
                                    __builder3.CloseElement();
                                }
                                else
                                {
                                    __builder3.AddMarkupContent(16, "<div>\r\n                                An update is available for the application. Please update the application.\r\n                            </div>");
                                }
                                // The Support link is added after either message, so it shows
                                // whichever text was chosen.
                                __builder3.AddMarkupContent(17, "<a href=\"/ECM/Docs/SupportInfo\"> Support</a>");
                            }));
                            __builder2.CloseComponent();
                        }));
                        __builder.CloseComponent();
                        break;
                    // This case and UpdateRequired differ only in intent (Error here, Warning
                    // there) and fallback wording.
                    case IVersionCheckingService.VersionCheckResult.Blacklisted:
                        __builder.OpenComponent<FluentMessageBar>(18);
                        __builder.AddComponentParameter(19, "Title", versionCheckingServiceResponse.Title);
                        __builder.AddComponentParameter(20, "Intent", (MessageIntent?)MessageIntent.Error);
                        __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            if (!string.IsNullOrWhiteSpace(versionCheckingServiceResponse.Message))
                            {
                                __builder2.OpenElement(22, "div");
                                __builder2.AddContent(23, new MarkupString(versionCheckingServiceResponse.Message));
                                __builder2.CloseElement();
                            }
                            else
                            {
                                __builder2.AddMarkupContent(24, "<div>\r\n                            The version of the application is blacklisted. Please contact the administrator.\r\n                        </div>");
                            }
                            __builder2.AddMarkupContent(25, "<a href=\"/ECM/Docs/SupportInfo\"> Support</a>");
                        }));
                        __builder.CloseComponent();
                        break;
                    case IVersionCheckingService.VersionCheckResult.UpdateRequired:
                        __builder.OpenComponent<FluentMessageBar>(26);
                        __builder.AddComponentParameter(27, "Title", versionCheckingServiceResponse.Title);
                        __builder.AddComponentParameter(28, "Intent", (MessageIntent?)MessageIntent.Warning);
                        __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            if (!string.IsNullOrWhiteSpace(versionCheckingServiceResponse.Message))
                            {
                                __builder2.OpenElement(30, "div");
                                __builder2.AddContent(31, new MarkupString(versionCheckingServiceResponse.Message));
                                __builder2.CloseElement();
                            }
                            else
                            {
                                __builder2.AddMarkupContent(32, "<div>\r\n                            An update is required for the application. Please update the application.\r\n                        </div>");
                            }
                            __builder2.AddMarkupContent(33, "<a href=\"/ECM/Docs/SupportInfo\"> Support</a>");
                        }));
                        __builder.CloseComponent();
                        break;
                    // Offline uses the Info intent, the same as UpdateAvailable, so only the title
                    // and text distinguish these two bars.
                    case IVersionCheckingService.VersionCheckResult.Offline:
                        __builder.OpenComponent<FluentMessageBar>(34);
                        __builder.AddComponentParameter(35, "Title", versionCheckingServiceResponse.Title);
                        __builder.AddComponentParameter(36, "Intent", (MessageIntent?)MessageIntent.Info);
                        __builder.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            if (!string.IsNullOrWhiteSpace(versionCheckingServiceResponse.Message))
                            {
                                __builder2.OpenElement(38, "div");
                                __builder2.AddContent(39, new MarkupString(versionCheckingServiceResponse.Message));
                                __builder2.CloseElement();
                            }
                            else
                            {
                                __builder2.AddMarkupContent(40, "<div>\r\n                            The application version checking is offline. Please check your internet connection.\r\n                        </div>");
                            }
                            __builder2.AddMarkupContent(41, "<a href=\"/ECM/Docs/SupportInfo\"> Support</a>");
                        }));
                        __builder.CloseComponent();
                        break;
                    // Any result value not listed above falls here, with a fixed error sentence
                    // followed by the service message.
                    default:
                        __builder.OpenComponent<FluentMessageBar>(42);
                        __builder.AddComponentParameter(43, "Title", versionCheckingServiceResponse.Title);
                        __builder.AddComponentParameter(44, "Intent", (MessageIntent?)MessageIntent.Error);
                        __builder.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                        {
                            __builder2.AddMarkupContent(46, "\r\n                    An error occurred while checking the version of the application.\r\n                    ");
                            __builder2.OpenElement(47, "div");
                            // Here Message is passed as a string rather than a MarkupString, so it
                            // is HTML-encoded and any markup shows as literal text.
                            __builder2.AddContent(48, versionCheckingServiceResponse.Message);
                            __builder2.CloseElement();
                        }));
                        __builder.CloseComponent();
                        break;
                }
                //Add the debug message to the bottom of the page
                __builder.OpenElement(49, "div");
                // The debug text is written to the DOM but hidden by inline style. It can be read
                // in the page source but is not displayed.
                __builder.AddAttribute(50, "style", "display: none;");
                __builder.AddContent(51, versionCheckingServiceResponse?.DebugMessage);
                __builder.CloseElement();
            }
        }

    }
}
