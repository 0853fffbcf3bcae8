/*
 * Renders a progress bar, an optional title line and a scrollable list of step labels from a
 * BackgroundProgressDTOs parameter, and renders nothing when that parameter is null.
 * OnParametersSet works out the percentage and title into private fields, and BuildRenderTree
 * reads them. Each step shows a checkmark or play icon, its message, and either its recorded
 * duration or the time elapsed since it started. A step still running after
 * RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout is drawn in the warning color.
 */
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Common
{
    public class ProgressComponent : ComponentBase
    {
        [Parameter]
        public ZenroRo.Core.Tools.BackgroundProgress.BackgroundProgressDTOs? BackgroundProgressDTOs { get; set; }

        /// <summary>
        /// Stays null when there are no steps, which suppresses the title div.
        /// </summary>
        private string? progressTitle;

        /// <summary>
        /// Passed straight to the bar's Value and stays null when there are no steps.
        /// </summary>
        private int? progressPercent;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (BackgroundProgressDTOs is null)
                return;

            // Sequence numbers are fixed literals, and the loop reuses 11 to 32 for every step, so
            // each step's frames line up with the previous render's.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:100%; text-overflow:ellipsis; font-size:x-small;");

            builder.OpenComponent<FluentProgress>(2);
            builder.AddComponentParameter(3, "Max", (int?)100);
            builder.AddComponentParameter(4, "Min", (int?)0);
            builder.AddComponentParameter(5, "Value", progressPercent);
            builder.CloseComponent();

            if (!string.IsNullOrEmpty(progressTitle))
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "style", "color:var(--neutral-foreground-hint); white-space:nowrap; overflow:hidden; text-overflow:ellipsis;");
                builder.AddContent(8, progressTitle);
                builder.CloseElement();
            }

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "style", "max-height:120px; overflow-y:auto;");

            var steps = BackgroundProgressDTOs.BackgroundProgresses;
            // With an empty step array lastIndex is -1 and the loop body never runs.
            var lastIndex = steps.Length - 1;
            for (var index = 0; index < steps.Length; index++)
            {
                var item = steps[index];

                // Every step before the last one is shown as completed.
                var isCompleted = item.IsCompleted == true || index < lastIndex;
                var color = isCompleted ? Color.Accent : Color.Neutral;
                // Only a step not yet shown as completed can be stalled, and the check uses the
                // current UTC time, so the state only changes when the component re-renders.
                var isStalled = !isCompleted && DateTimeOffset.UtcNow - item.StartedAt > RemoteServiceDefaults.UpdateDeviceSoftwareFromStreamTimeout;

                builder.OpenComponent<FluentLabel>(11);
                builder.AddComponentParameter(12, "Color", (Color?)(isStalled ? Color.Warning : color));
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
                {
                    if (isCompleted)
                    {
                        content.OpenComponent<FluentIcon<Icons.Regular.Size12.Checkmark>>(14);
                        content.AddComponentParameter(15, "Color", (Color?)color);
                        content.AddComponentParameter(16, "Value", new Icons.Regular.Size12.Checkmark());
                        content.CloseComponent();
                    }
                    else
                    {
                        content.OpenComponent<FluentIcon<Icons.Regular.Size12.Play>>(17);
                        content.AddComponentParameter(18, "Color", (Color?)(isStalled ? Color.Warning : color));
                        content.AddComponentParameter(19, "Value", new Icons.Regular.Size12.Play());
                        content.CloseComponent();
                    }

                    content.OpenElement(20, "span");
                    content.AddAttribute(21, "style", "font-size:xx-small;");
                    content.AddContent(22, item.Message);
                    content.CloseElement();

                    // Completed steps show their duration: 42.37 seconds prints "42.4s", and 125
                    // seconds prints "2m 5s". A completed step with zero duration gets no suffix
                    // at all.
                    if (isCompleted && item.Duration != TimeSpan.Zero)
                    {
                        content.OpenElement(23, "span");
                        content.AddAttribute(24, "style", "font-size:xx-small; color:var(--neutral-foreground-hint);");
                        content.AddMarkupContent(25, " &nbsp;(");
                        content.AddContent(26, item.Duration.TotalSeconds < 60
                            ? $"{item.Duration.TotalSeconds:F1}s"
                            : $"{(int)item.Duration.TotalMinutes}m {item.Duration.Seconds}s");
                        content.AddMarkupContent(27, ") ");
                        content.CloseElement();
                    }
                    else if (!isCompleted)
                    {
                        content.OpenElement(28, "span");
                        content.AddAttribute(29, "style", "font-size:xx-small; color:var(--neutral-foreground-hint);");
                        content.AddMarkupContent(30, " &nbsp;(");
                        content.AddContent(31, FormatElapsedStep(item.StartedAt));
                        content.AddMarkupContent(32, " elapsed) ");
                        content.CloseElement();
                    }
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            progressPercent = null;
            progressTitle = null;

            // Empty or null progress leaves both fields null from the reset above.
            if (BackgroundProgressDTOs is not null && (BackgroundProgressDTOs?.BackgroundProgresses.Any() == true))
            {
                var steps = BackgroundProgressDTOs!.BackgroundProgresses;
                // This counts only steps flagged IsCompleted, whereas the rendered list also
                // treats every step before the last as completed.
                var completedSteps = steps.Count(x => x.IsCompleted == true);
                // A positive TotalSteps overrides the number of reported steps. For example, 3
                // completed out of TotalSteps 8 gives 300 / 8 = 37 by integer division. Math.Min
                // caps the result at 100 when more steps are complete than the total.
                var totalSteps = BackgroundProgressDTOs.TotalSteps is > 0 ? BackgroundProgressDTOs.TotalSteps.Value : steps.Length;
                if (totalSteps > 0)
                {
                    progressPercent = Math.Min(100, completedSteps * 100 / totalSteps);
                }

                // Show the in-progress step as title, or the last completed one if all done
                var current = steps.FirstOrDefault(x => x.IsCompleted != true);
                // Used only when every step is completed, so the title falls back to the latest
                // finished message.
                var recent = steps.LastOrDefault(x => x.IsCompleted == true);
                progressTitle = current?.Message ?? recent?.Message;
            }
            base.OnParametersSet();
        }

        /// <summary>
        /// Rounds below one minute: 45.6 seconds gives "46s". Otherwise it prints whole minutes
        /// plus the seconds component, so 185 seconds gives "3m 5s".
        /// </summary>
        private static string FormatElapsedStep(DateTimeOffset startedAt)
        {
            var elapsed = DateTimeOffset.UtcNow - startedAt;
            if (elapsed.TotalSeconds < 60)
                return $"{elapsed.TotalSeconds:F0}s";
            return $"{(int)elapsed.TotalMinutes}m {elapsed.Seconds}s";
        }
    }
}
