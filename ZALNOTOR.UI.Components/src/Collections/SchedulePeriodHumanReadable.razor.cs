/*
 * Turns a slide's schedule for one date into a single sentence with highlighted times and date. A
 * null schedule means "not scheduled". Otherwise a missing or 00:00 start counts as the start of
 * the day, and a missing or 23:59 end counts as the end of the day. This picks one of four
 * wordings: all day, until an end time, from a start time, or between two times.
 */
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.UI.Components.Components.Collections;

public class SchedulePeriodHumanReadable : ComponentBase
{
    [Parameter]
    public required SchedulePeriodDTOV2 Schedule { get; set; }
    [Parameter]

    public required DateOnly TargetDate { get; set; }

    // Helper functions to detect if the date is either null or 0:00 or 23:59 if it's the end.
    private static bool IsMidnightOrNull(DateTime? dateTime)
    {
        if (!dateTime.HasValue)
            return true;
        return dateTime.Value.TimeOfDay == TimeSpan.Zero;
    }

    private static bool IsOneMinuteBeforeMidnightOrNull(DateTime? dateTime)
    {
        if (!dateTime.HasValue)
            return true;
        // Seconds must be zero: 23:59:00 counts as end of day, but 23:59:30 is shown as a real end
        // time.
        return dateTime.Value.TimeOfDay == new TimeSpan(23, 59, 0);
    }

    /// <summary>
    /// Uses three sequence numbers (sequence, +1, +2), which is why callers skip numbers between
    /// highlights.
    /// </summary>
    private static void AddHighlight(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "style", "color: var(--accent-fill-rest);");
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Schedule is null)
        {
            builder.OpenComponent<FluentLabel>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(2, "This slide is ");
                label.AddMarkupContent(3, "<span style=\"color: var(--error); font-weight: bold;\">not</span>  scheduled on ");
                // ToShortDateString formats with the current culture, so the date's form follows
                // the server or circuit culture.
                AddHighlight(label, 4, TargetDate.ToShortDateString());
            }));
            builder.CloseComponent();
            return;
        }

        // Example: start 00:00 and end 23:59 on the same day gives the all-day sentence, as do
        // null start and null end.
        if (IsMidnightOrNull(Schedule.StartTime) && IsOneMinuteBeforeMidnightOrNull(Schedule.EndTime))
        {
            builder.OpenComponent<FluentLabel>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(9, "This slide will be available all day on ");
                AddHighlight(label, 10, TargetDate.ToShortDateString());
            }));
            builder.CloseComponent();
            return;
        }

        // Reached only when the end is neither null nor 23:59, because the check above failed
        // while the start passed this check. That makes EndTime!.Value non-null here; for example,
        // null start and 17:00 end reads "until 17:00".
        if (IsMidnightOrNull(Schedule.StartTime))
        {
            builder.OpenComponent<FluentLabel>(13);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(15, "This slide will be available until  ");
                AddHighlight(label, 16, Schedule.EndTime!.Value.ToShortTimeString());
                label.AddMarkupContent(19, " on ");
                AddHighlight(label, 20, TargetDate.ToShortDateString());
            }));
            builder.CloseComponent();
            return;
        }

        // Reached only when the start is neither null nor midnight, so StartTime has a value. For
        // example, 09:00 start and null end reads "start at 09:00".
        if (IsOneMinuteBeforeMidnightOrNull(Schedule.EndTime))
        {
            builder.OpenComponent<FluentLabel>(23);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(label =>
            {
                label.AddMarkupContent(25, "This slide will start at ");
                AddHighlight(label, 26, Schedule.StartTime!.Value.ToShortTimeString());
                label.AddMarkupContent(29, " on ");
                AddHighlight(label, 30, TargetDate.ToShortDateString());
            }));
            builder.CloseComponent();
            return;
        }

        // Both times are real here, because each earlier check ruled out a null or day-boundary
        // value on one side.
        builder.OpenComponent<FluentLabel>(33);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(label =>
        {
            label.AddMarkupContent(35, "This slide will start at ");
            AddHighlight(label, 36, Schedule.StartTime!.Value.ToShortTimeString());
            label.AddMarkupContent(39, " and continue until ");
            AddHighlight(label, 40, Schedule.EndTime!.Value.ToShortTimeString());
            label.AddMarkupContent(43, " on ");
            AddHighlight(label, 44, TargetDate.ToShortDateString());
        }));
        builder.CloseComponent();
    }
}
