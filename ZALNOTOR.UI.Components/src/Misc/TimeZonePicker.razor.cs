/*
 * Lets the user choose a time zone in a dialog and reports the choice to the parent component. On
 * initialization it loads the time zones from the device service into a dictionary keyed by Id.
 * OnParametersSet copies InitialValue into SelectedValue only when the parent passes a different
 * value than before. OnOpen shows the dialog. SaveAsync hides it and raises TZChanged with the
 * selection. CancelAsync, or a dismissal, hides it without reporting anything.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOTOR.UI.Components.Components.Misc
{
    public partial class TimeZonePicker : ComponentBase, IDisposable
    {
        /// <summary>
        /// Last InitialValue seen, so that a repeated parameter can be told apart from a new one.
        /// </summary>
        private string? oldInitial = null;

        private bool Hidden { get; set; } = true;
        private readonly List<DeviceGroupDTOV2> validGroups = [];

        private Dictionary<string,TimeZoneDTO> _timeZones = new();
        private readonly string[] defaultTZs = [ "Eastern Standard Time", "Central Standard Time", "Mountain Standard Time", "Pacific Standard Time"
        , "Alaskan Standard Time","Hawaiian Standard Time"];

         private FluentDialog? _myFluentDialog;
        [Inject] private IDeviceServiceV2 deviceServiceV2 { get; set; } = null!;
        [Inject] private IDesignCollectionEditorServiceV2 designService { get; set; } = null!;
        [Inject] public required IEliteNavigationService eliteNavigationService { get; set; } = null!;
        [Inject] private IBrowserTimeProvider BrowserTimeProvider { get; set; } = null!;
        [Parameter] public EventCallback<string> TZChanged { get; set; }

        [Parameter] public string? InitialValue { get; set; } = null;
        [Parameter] public string? Label { get; set; }
        [Parameter] public Appearance? Appearance { get; set; }
        [Parameter] public string? Policy { get; set; }

        private string? SelectedValue = null;

        protected override async Task OnInitializedAsync()
        {
            var tzs = await deviceServiceV2.GetEliteTimeZonesAsync(CancellationToken.None);
            // ToDictionary throws if two time zones share the same Id.
            _timeZones = tzs.ToList().ToDictionary(x => x.Id, x => x);
            await base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {
            // For example, after the user picks "B", a re-render that still passes InitialValue
            // "A" finds the values equal and leaves SelectedValue as "B".
            if (oldInitial != InitialValue)
            {
                SelectedValue = InitialValue;
                oldInitial = InitialValue;
            }
            base.OnParametersSet();
        }

        public void Dispose()
        {
        }

        private Task SaveAsync()
        {
            // Without a bound dialog reference, nothing is hidden and no change is reported.
            if (_myFluentDialog != null)
            {
                _myFluentDialog.Hide();
                // The callback is started but not awaited before SaveAsync returns.
                TZChanged.InvokeAsync(SelectedValue!);
            }
            return Task.CompletedTask;
        }

        private Task CancelAsync()
        {
            _myFluentDialog?.Hide();
            return Task.CompletedTask;
        }


        private void OnOpen()
        {
            // Relies on the dialog reference having been bound before the open action runs.
            _myFluentDialog!.Show();

            return;
        }

        private void OnDismiss(DialogEventArgs args)
        {
            if (args is not null && args.Reason is not null)
            {
                // Only the "dismiss" reason hides the dialog. Any other reason leaves it as it is.
                if (args.Reason == "dismiss")
                {
                    _myFluentDialog!.Hide();
                }
            }
        }

        /// <summary>
        /// Returns placeholder text when the entry's value or its display name is null.
        /// </summary>
        private string DisplayOptionText(KeyValuePair<string, TimeZoneDTO> kvp)
        {
            if (kvp.Value == null)
            {
                return "kvp value null";
            }
            if (kvp.Value.DisplayName == null)
            {
                return "Name null";
            }

            return kvp.Value.DisplayName ?? "";
        }
    }
}
