/*
 * Shows live background job counts as a list. It takes a snapshot from the injected stats service
 * during initialization, then subscribes to the service's change event and replaces the whole
 * model each time the event fires. Rendering reads only the current model, so each event redraws
 * all five counters. Disposal removes the subscription added during initialization.
 */
using ZenroRo.Elite.Jobs.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZALNOTOR.UI.Components.Components;

public class BackgroundJobStats : ComponentBase, IDisposable
{
    /// <summary>
    /// Non-null from construction, so BuildRenderTree always has an object to read its counters
    /// from.
    /// </summary>
    private BackgroundJobStatsDTO Model = new();

    [Inject] public IBackgroundJobStatsService BackgroundJobStatsService { get; set; } = null!;

    protected override Task OnInitializedAsync()
    {
        // The null! initializer only silences nullability warnings, so this check fails fast if
        // injection left the service unset.
        ArgumentNullException.ThrowIfNull(this.BackgroundJobStatsService, nameof(this.BackgroundJobStatsService));

        this.Model = this.BackgroundJobStatsService.GetBackgroundJobStats();
        // The snapshot is taken first and then kept current by this event; the event holds a
        // reference to this component until Dispose removes the handler.
        this.BackgroundJobStatsService.BackgroundJobStatsChanged += this.BackgroundJobStatsChanged;

        return base.OnInitializedAsync();
    }

    private async Task BackgroundJobStatsChanged(object o,
        BackgroundJobMonitoringChangedEventArgs backgroundJobMonitoringChangedEventArgs)
    {
        this.Model = backgroundJobMonitoringChangedEventArgs.BackgroundJobStatsDTO;

        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, since the event may be
        // raised from another thread.
        await this.InvokeAsync(this.StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, "<p>Background job statistics:</p>\r\n    ");
        builder.OpenElement(2, "ul");
        // RenderStat uses three numbers per item, so the calls step by four: the call at 3 uses 3,
        // 4 and 5, the markup takes 6, and the next item starts at 7.
        RenderStat(builder, 3, "Enqueued: ", this.Model.Enqueued);
        builder.AddMarkupContent(6, "\r\n        ");
        RenderStat(builder, 7, "Processing: ", this.Model.Processing);
        builder.AddMarkupContent(10, "\r\n        ");
        RenderStat(builder, 11, "Succeeded: ", this.Model.Succeeded);
        builder.AddMarkupContent(14, "\r\n        ");
        RenderStat(builder, 15, "Failed: ", this.Model.Failed);
        builder.AddMarkupContent(18, "\r\n        ");
        RenderStat(builder, 19, "Recurring: ", this.Model.Recurring);
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderStat(RenderTreeBuilder builder, int sequence, string label, object value)
    {
        builder.OpenElement(sequence, "li");
        builder.AddContent(sequence + 1, label);
        builder.AddContent(sequence + 2, value);
        builder.CloseElement();
    }

    #region IDesposable Support

    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        // The flag ensures repeated Dispose calls unsubscribe only once.
        if (!this.disposedValue)
        {
            if (disposing)
                this.BackgroundJobStatsService.BackgroundJobStatsChanged -= this.BackgroundJobStatsChanged;

            this.disposedValue = true;
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion IDesposable Support
}
