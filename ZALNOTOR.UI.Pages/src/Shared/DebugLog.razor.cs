/*
 * Keeps a list of log entries in step with a log viewer service. It subscribes to the service's
 * change event when initialized and unsubscribes on disposal. It loads every entry newest-first
 * after the first render, on each change event and on each refresh click. Clearing asks for
 * confirmation in a modal dialog, then removes entries up to the newest loaded timestamp and
 * reloads. ReloadAsync is the one path that replaces the list and clears the loading flag;
 * re-renders are requested through InvokeAsync.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Elite.TotalClient.Abstractions.LoggingV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Utilities;

namespace ZALNOTOR.UI.Pages.Shared
{
    public partial class DebugLog: IAsyncDisposable
    {
        [Inject]
        private ILogViewerServiceV2 _logViewerLocalDatabase { get; set; } = default!;

        [Inject]
        private IEliteNavigationService _eliteNavigationService { get; set; } = default!;

        [Inject] 
        private IDialogService DialogService { get; set; } = default!;

        private IReadOnlyList<LogEntryDTOV2> _debugLogs = [];

        private readonly bool _expanded = true;
        private bool _loading = true;

        protected override async Task OnInitializedAsync()
        {
            _logViewerLocalDatabase.LogEntriesChanged += LogViewer_LogsChanged;

            await base.OnInitializedAsync();
        }

        private async Task buttonClearLogs(MouseEventArgs mouseEventArgs)
        {
            DialogParameters parameters = new()
            {
                Title = "Confirmation",
                PrimaryAction = "OK",
                SecondaryAction = "Cancel",
                TrapFocus = true,
                Modal = true,
                PreventScroll = true
            };
            ConfirmModel confirmModal = new("Are you sure you want to clear the console logs?");
            var dialog = await DialogService.ShowDialogAsync<ConfirmDialog>(confirmModal, parameters);

            DialogResult? result = await dialog.Result;

            // A missing result or a cancelled dialog leaves the logs untouched.
            if (result == null || result.Cancelled)
            {
                return;
            }

            // The cutoff is the newest loaded timestamp; an empty list falls back to
            // DateTime.MinValue, so Max is never called on an empty sequence, which would throw.
            var whenUTC = _debugLogs.Any() ? _debugLogs.Max(x => x.WhenUTC) : DateTime.MinValue;

            await _logViewerLocalDatabase.ClearBeforeAsync(whenUTC, CancellationToken.None);

            await ReloadAsync();
        }

        private async Task buttonRefreshLog(MouseEventArgs mouseEventArgs)
        {
            await ReloadAsync();
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The load is not awaited here, so the continuation requests a render once it
                // finishes; _loading stays true until then.
                ReloadAsync().ContinueWith(x => InvokeAsync(StateHasChanged));
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        private async Task LogViewer_LogsChanged(object sender, ILogEntryChanged[] eventArgs)
        {
            await ReloadAsync();
            InvokeAsync(StateHasChanged);
        }

        private async Task ReloadAsync()
        {
            // Offset 0, a count of int.MaxValue and an always-true filter fetch every entry,
            // newest first.
            var take = await _logViewerLocalDatabase.GetLogsOrderedByWhenDescendingAsync(0, int.MaxValue, x => true, CancellationToken.None);

            _debugLogs = [.. take];
            _loading = false;
        }

        public ValueTask DisposeAsync()
        {
            // Removing the handler keeps the service from calling ReloadAsync on this component
            // after disposal.
            _logViewerLocalDatabase.LogEntriesChanged -= LogViewer_LogsChanged;
            return ValueTask.CompletedTask;
        }
    }
}
