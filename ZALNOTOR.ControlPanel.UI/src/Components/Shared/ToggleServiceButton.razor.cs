/*
 * Shows start and stop buttons and the current state for one service exposed by IServiceControl.
 * Each parameter update reads the service's status and supported features, and setCanStartStop
 * turns them into the two enable flags. A click asks for confirmation, stores the start or stop
 * task, and attaches a continuation that reads the status again, recomputes the flags and
 * re-renders. Rendering reads the stored tasks to show a loading spinner while they run and an
 * error message if they fault.
 */
using ZALNOTOR.ControlPanel.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace ZALNOTOR.ControlPanel.UI.Components.Shared;

public class ToggleServiceButton : ComponentBase
{
    [Parameter]
    public required string ServiceLabel { get; set; }

    [Inject]
    private IServiceControl serviceControl { get; set; } = default!;

    [Inject]
    private IDialogService dialogService { get; set; } = default!;

    /// <summary>
    /// Both start as completed tasks, so no spinner or error shows before the first click.
    /// </summary>
    private Task StartingServiceTask { get; set; } = Task.CompletedTask;
    private Task StopingServiceTask { get; set; } = Task.CompletedTask;

    private ServiceStatus _serviceState;
    private ServiceFeature _serviceFeature;
    private bool canStart;
    private bool canStop;
    protected override async Task OnParametersSetAsync()
    {
        // Both values must be read before setCanStartStop, which combines them.
        _serviceState = await serviceControl.GetStatusAsync(CancellationToken.None);
        _serviceFeature = await serviceControl.GetFeaturesAsync(CancellationToken.None);
        setCanStartStop();

        await base.OnParametersSetAsync();
    }

    private async Task DoStartService()
    {
        // This repeats the button's Disabled state, so a click that arrives while the flag is
        // false does nothing.
        if (canStart)
        {
            var dialog = await dialogService.ShowConfirmationAsync($"Are you sure you want to start the {ServiceLabel} Service?", "Yes", "No");
            var dialogResult = await dialog.Result;
            if (!dialogResult.Cancelled)
            {
                // Kept in a property so rendering can read IsCompleted for the spinner and Status
                // for the error message.
                StartingServiceTask = serviceControl.StartServiceAsync(CancellationToken.None);
                // The continuation runs however the task ends and is not awaited, so the click's
                // own re-render shows the spinner while the service starts. InvokeAsync then
                // re-renders on the renderer's dispatcher once the status is read again.
                StartingServiceTask.ContinueWith(async (x) =>
                {
                    _serviceState = await serviceControl.GetStatusAsync(CancellationToken.None);
                    setCanStartStop();
                    InvokeAsync(StateHasChanged);
                });
            }
        }
    }

    private async Task DoStopService()
    {
        if (canStop)
        {
            var dialog = await dialogService.ShowConfirmationAsync($"Are you sure you want to stop the {ServiceLabel} Service?", "Yes", "No");
            var dialogResult = await dialog.Result;
            if (!dialogResult.Cancelled)
            {
                StopingServiceTask = serviceControl.StopServiceAsync(CancellationToken.None);
                // Works like the start path: the stored stop task drives the spinner, and the
                // continuation reads the status again and re-renders once it completes.
                StopingServiceTask.ContinueWith(async (x) =>
                {
                    _serviceState = await serviceControl.GetStatusAsync(CancellationToken.None);
                    setCanStartStop();
                    InvokeAsync(StateHasChanged);
                });
            }
        }
    }

    private void setCanStartStop()
    {
        // A button is enabled only if the service supports the action and the state allows it.
        // With Start|Stop and Unknown, both are enabled; with Running, only stop; if Stop is not
        // among the features, canStop stays false in every state.
        canStart = _serviceFeature.HasFlag(ServiceFeature.Start) && (_serviceState == ServiceStatus.Stopped || _serviceState == ServiceStatus.Unknown);
        canStop = _serviceFeature.HasFlag(ServiceFeature.Stop) && (_serviceState == ServiceStatus.Running || _serviceState == ServiceStatus.Unknown);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<FluentButton>(3);
            stack.AddComponentParameter(4, "Disabled", !canStart);
            stack.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoStartService));
            // The spinner is tied to the stored task rather than to a flag, so it clears on its
            // own when the task finishes.
            stack.AddComponentParameter(6, "Loading", !StartingServiceTask.IsCompleted);
            stack.AddAttribute(7, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(8, "Start ");
                button.AddContent(9, ServiceLabel);
            }));
            stack.CloseComponent();
            stack.AddMarkupContent(10, "\r\n");
            stack.OpenComponent<FluentButton>(11);
            stack.AddComponentParameter(12, "Disabled", !canStop);
            stack.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoStopService));
            stack.AddComponentParameter(14, "Loading", !StopingServiceTask.IsCompleted);
            stack.AddAttribute(15, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(16, "Stop ");
                button.AddContent(17, ServiceLabel);
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n<br>\r\n");
        builder.OpenComponent<FluentLabel>(19);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(label =>
        {
            label.AddContent(21, ServiceLabel);
            label.AddContent(22, " Current state: ");
            // An enum's ToString gives the member name, such as Running or Stopped.
            label.AddContent(23, _serviceState.ToString());
        }));
        builder.CloseComponent();

        // A faulted start or stop task has its exception shown here so it surfaces through
        // rendering; without this the failure stays on the task and is never observed.
        if (StartingServiceTask.Status == TaskStatus.Faulted)
        {
            builder.OpenElement(24, "div");
            // GetBaseException unwraps the task's AggregateException so the inner error's message
            // is shown.
            builder.AddContent(25, StartingServiceTask.Exception?.GetBaseException().Message);
            builder.CloseElement();
        }
        if (StopingServiceTask.Status == TaskStatus.Faulted)
        {
            builder.OpenElement(26, "div");
            builder.AddContent(27, StopingServiceTask.Exception?.GetBaseException().Message);
            builder.CloseElement();
        }
    }
}
