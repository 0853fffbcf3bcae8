/*
 * Shows one non-dismissable message bar that reflects the state of RemoteTask. A faulted task gets
 * an error bar, a successfully completed task gets a success bar, and every other state gets a
 * "Please wait" bar with a spinner, including running and canceled tasks. Each bar uses the
 * caller's RenderFragment when one is given and default text otherwise. The error and wait bars
 * also embed a ProgressComponent when BackgroundProgressDTOs is set. The component never awaits
 * the task, so it shows the task's state as of each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Common
{
    public class TaskLoadingMessageBar : ComponentBase
    {
        /// <summary>
        /// When null, only an empty div is rendered.
        /// </summary>
        [Parameter]
        public Task? RemoteTask { get; set; }

        [Parameter]
        public RenderFragment? SuccessMessage { get; set; }

        [Parameter]
        public RenderFragment? InfoMessage { get; set; }

        [Parameter]
        public RenderFragment? ErrorMessage { get; set; }

        [Parameter]
        public ZenroRo.Core.Tools.BackgroundProgress.BackgroundProgressDTOs? BackgroundProgressDTOs { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is always emitted, so the component keeps a container even with no
            // task.
            builder.OpenElement(0, "div");

            if (RemoteTask != null)
            {
                // Fault is tested first, so a faulted task never reaches the success or wait
                // branches.
                if (RemoteTask?.IsFaulted ?? false)
                {
                    builder.OpenComponent<FluentMessageBar>(2);
                    builder.AddComponentParameter(3, "Title", "Error");
                    builder.AddComponentParameter(4, "Intent", (MessageIntent?)MessageIntent.Error);
                    builder.AddComponentParameter(5, "Visible", true);
                    builder.AddComponentParameter(6, "AllowDismiss", false);
                    builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                    {
                        if (ErrorMessage == null)
                        {
                            content.AddContent(8, "Error occurred while processing the request: ");
                            // A task's Exception is an AggregateException, so this shows its
                            // combined message text.
                            content.AddContent(9, RemoteTask?.Exception?.Message ?? string.Empty);
                        }
                        else
                        {
                            // A supplied ErrorMessage replaces both default strings.
                            content.AddContent(10, ErrorMessage);
                        }

                        // Step progress sits below the error text, so the user can see which step
                        // was reached before the failure.
                        if (BackgroundProgressDTOs is not null)
                        {
                            // The outer div clips overflow, and the inner one adds a 25px right
                            // margin inside it.
                            content.OpenElement(11, "div");
                            content.AddAttribute(12, "style", "overflow:hidden; width:100%");
                            content.OpenElement(14, "div");
                            content.AddAttribute(15, "style", "overflow:hidden; width:100%; margin-right:25px;");
                            content.OpenComponent<ProgressComponent>(17);
                            content.AddComponentParameter(18, "BackgroundProgressDTOs", BackgroundProgressDTOs);
                            content.CloseComponent();
                            content.CloseElement();
                            content.CloseElement();
                        }
                    }));
                    builder.CloseComponent();
                }
                else if (RemoteTask?.IsCompletedSuccessfully ?? false)
                {
                    builder.OpenComponent<FluentMessageBar>(19);
                    builder.AddComponentParameter(20, "Title", "Success");
                    builder.AddComponentParameter(21, "Intent", (MessageIntent?)MessageIntent.Success);
                    builder.AddComponentParameter(22, "Visible", true);
                    builder.AddComponentParameter(23, "AllowDismiss", false);
                    builder.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
                    {
                        if (SuccessMessage == null)
                        {
                            content.AddContent(25, "Operation completed successfully.");
                        }
                        else
                        {
                            content.AddContent(26, SuccessMessage);
                        }
                    }));
                    builder.CloseComponent();
                }
                else
                {
                    // Reached for tasks still running and for canceled tasks, both of which show
                    // the wait bar.
                    builder.OpenComponent<FluentMessageBar>(27);
                    builder.AddComponentParameter(28, "Title", "Please wait");
                    builder.AddComponentParameter(29, "Intent", (MessageIntent?)MessageIntent.Info);
                    builder.AddComponentParameter(30, "Visible", true);
                    builder.AddComponentParameter(31, "AllowDismiss", false);
                    builder.AddAttribute(32, "ChildContent", (RenderFragment)(content =>
                    {
                        // Lays out a vertical stack with a 2-pixel gap: the first row holds the
                        // spinner and message, the second the optional progress list.
                        content.OpenComponent<FluentStack>(33);
                        content.AddComponentParameter(34, "Orientation", Orientation.Vertical);
                        content.AddComponentParameter(35, "VerticalGap", (int?)2);
                        content.AddAttribute(36, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<FluentStack>(37);
                            stack.AddComponentParameter(38, "Orientation", Orientation.Horizontal);
                            stack.AddComponentParameter(39, "VerticalAlignment", VerticalAlignment.Center);
                            stack.AddAttribute(40, "ChildContent", (RenderFragment)(row =>
                            {
                                // A 10px spinner keeps the ring in line with the message text.
                                row.OpenComponent<FluentProgressRing>(41);
                                row.AddComponentParameter(42, "Style", "width: 10px; height: 10px;");
                                row.CloseComponent();

                                if (InfoMessage == null)
                                {
                                    row.AddContent(43, "Requesting Remote Operation.");
                                }
                                else
                                {
                                    row.AddContent(44, InfoMessage);
                                }
                            }));
                            stack.CloseComponent();

                            // Same progress block as in the error bar, with its own sequence
                            // numbers so the two branches never share frames.
                            if (BackgroundProgressDTOs is not null)
                            {
                                stack.OpenElement(45, "div");
                                stack.AddAttribute(46, "style", "overflow:hidden; width:100%");
                                stack.OpenElement(48, "div");
                                stack.AddAttribute(49, "style", "overflow:hidden; width:100%; margin-right:25px;");
                                stack.OpenComponent<ProgressComponent>(51);
                                stack.AddComponentParameter(52, "BackgroundProgressDTOs", BackgroundProgressDTOs);
                                stack.CloseComponent();
                                stack.CloseElement();
                                stack.CloseElement();
                            }
                        }));
                        content.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        }
    }
}
