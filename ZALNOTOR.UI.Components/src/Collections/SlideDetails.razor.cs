using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using ZALNOTOR.UI.Components.Components.Common;
using ZALNOTOR.UI.Components.Components.Tasks;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.NetworkDiscovery.Abstractions;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace ZALNOTOR.UI.Components.Components.Collections
{
    public partial class SlideDetails
    {
        [Parameter]
        public required DesignControlMessageCompositeKeyDTOV2 DesignControlMessageKey { get; set; }

        [Inject]
        public IDialogService DialogService { get; set; } = null!;

        [Inject]
        public IDesignCollectionEditorServiceV2 designCollectionEditorService { get; set; } = null!;

        [Inject]
        public IEliteNavigationService eliteNavigationService { get; set; } = null!;

        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = null!;

        [Inject]
        private IDialogService dialogService { get; set; } = null!;

        [Inject]
        private IScheduleDialogFactory scheduleDialogFactory { get; set; } = null!;

        [Inject]
        private IMessageDialogFactory messageDialogFactory { get; set; } = null!;

        [Inject]
        private IDrawingServiceV2 drawingService { get; set; } = null!;

        [Inject]
        private NavigationManager navigation { get; set; } = null!;

        [Inject]
        private IEditTextOverlayDialogFactory DisplayElementDialogFactory { get; set; } = null!;

        /// <summary>
        /// Cancellation token source.
        /// </summary>
        private readonly CancellationTokenSource s_cts = new();

        private DownloadHidden _downloadhiddencontrol { get; set; } = null!;

        [Inject]
        private ILogger<SlideDetails> logger { get; set; } = null!;

        private bool loaded;

        DesignKeyDTO designkeyconcurrency;

        public record SlideDetailDTO(
            DesignDTOV2 Design,
            ControlDTOV2 Control,
            ScheduledMessageDTOV2 MessageDTOV2) { }

        private DesignControlMessageCompositeKeyDTOV2? previousDesignControlMessageKey { get; set; } = null;

        /// <summary>
        /// Marks the component as loaded after its first render.
        /// </summary>
        /// <returns>A task that represents the asynchronous render handling of the component.</returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                loaded = true;
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Executes logic when component parameters are set or changed, remembering the last received key.
        /// </summary>
        /// <remarks>Override this method to perform custom logic when parameters are assigned to a
        /// component. Ensure that the base implementation is called to maintain correct component behavior in derived
        /// classes.</remarks>
        /// <returns>A task that represents the asynchronous operation of setting component parameters.</returns>
        protected override async Task OnParametersSetAsync()
        {
            // Keeps only the last key that was received. The fetch itself reads
            // DesignControlMessageKey directly.
            if (previousDesignControlMessageKey != DesignControlMessageKey)
            {
                previousDesignControlMessageKey = DesignControlMessageKey;
            }

            await base.OnParametersSetAsync();
        }


        /// <summary>
        /// Configures options for fetching data, specifying automatic refresh events and default value settings.
        /// </summary>
        /// <remarks>Override this method to customize data fetching behavior for your component. Typical
        /// scenarios include enabling automatic refresh for specific events or setting a custom default value when no
        /// data is available. This method is initiated by the data fetcher infrastructure and should only be
        /// overridden to adjust refresh settings or set initial values, not to perform data access
        /// directly.</remarks>
        /// <param name="options">An existing set of data fetcher options to be augmented or modified for the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation, containing the configured data fetcher options.</returns>
        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(
            DataFetcherOptions options)
        {
            // A null default lets the markup show "Slide not found!" until data arrives or when
            // none is found.
            options.DefaultValue = null;
            // Refetches whenever the editor service or the global state raises a refresh event.
            // The media dialogs turn this off while they are open.
            options.AutomaticRefreshEvents =
            [
                CreateRefreshEvent(designCollectionEditorService),
                CreateRefreshEvent(CEGlobalState)
            ];

            return base.SetDataFetcherOptionsAsync(options);
        }

        /// <summary>
        /// Asynchronously retrieves the scheduled message together with its design and control for UI consumption.
        /// </summary>
        /// <remarks>This method fast-forwards the key to the latest content, fetches the scheduled message
        /// and its design, then locates the corresponding control using the fast-forwarded key. The result is a composite
        /// data transfer object suitable for display or further processing in the client
        /// interface.</remarks>
        /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a combined object of design,
        /// control and scheduled message information.</returns>
        protected override async Task<SlideDetailDTO> GetDataBackgroundAsync(CancellationToken cancellationToken)
        {
            var designkey = DesignControlMessageKey;
            // The incoming key may point at older content, so it is fast-forwarded first. The
            // message, design and control below are all looked up with the fast-forwarded key
            // rather than the parameter.
            var ffdata = await designCollectionEditorService.FastForwardDesignKeyContentAsync(designkey, cancellationToken);
            var ffhash = ffdata;
            var smtemp = await designCollectionEditorService.GetScheduledMessageAsync(ffhash, CancellationToken.None);

            // The selected dates are set as a side effect of fetching, so they follow each
            // refresh.
            SelectedRange = ScheduleToCal(smtemp.RunningSchedule);
            // Stores the design key of the fetched message. The replace, rename and stream dialogs
            // copy the message with this key, so they act on the version that was last loaded.
            designkeyconcurrency = smtemp.DesignKey;
            var design = await designCollectionEditorService.GetDesignAsync(smtemp.DesignKey.DesignCollectionUUID, CancellationToken.None);
            // First() throws when the design has no control with the fast-forwarded control key,
            // so the fetch fails instead of returning a partial result.
            var control = design.Controls.Where(x => x.ControlKey == ffhash.ControlKey).First();
            return new SlideDetailDTO(design, control, smtemp);
        }

        private IEnumerable<DateTime> SelectedRange = [];

        private DateTime[] ScheduleToCal(ScheduleAggregateDTO schedule)
        {
            return schedule.GetFilteredDateRange();
        }

        /// <summary>
        /// Pairs the target date with each schedule period that runs on it, for the hover read-out
        /// under the calendars. Example: a Monday-to-Friday period from 1 to 31 March yields one
        /// entry for Tuesday 12 March and the null entry for Saturday 16 March.
        /// </summary>
        public static (DateOnly today, SchedulePeriodDTOV2 schedule)[] BuildUIRenderFragments(DateOnly targetDate, SchedulePeriodDTOV2[] schedules)
        {
            // Keeps only periods whose dates cover the target day and whose weekdays include it. A
            // missing StartDate counts as unbounded in the past and a missing EndDate as unbounded
            // in the future, so a period with neither date matches on any listed weekday.
            var daySchedules = schedules
                .Where(x => DateOnly.FromDateTime(x.StartDate ?? DateTime.MinValue) <= targetDate)
                .Where(x => DateOnly.FromDateTime(x.EndDate ?? DateTime.MaxValue) >= targetDate)
                .Where(x => x.DaysOfWeek.Contains(targetDate.DayOfWeek))
                .ToArray();

            // Always returns at least one entry. When no period covers the day, the single
            // (targetDate, null) entry still gives the hover list a row for that date, with a null
            // schedule.
            return daySchedules.Length != 0
                ? daySchedules.Select(x => (targetDate, x)).ToArray()
                : [(targetDate, null)];
        }

        private readonly string HoverDateRunningMessage = "...";

        // index = 0 is used as current or main calendar
        private readonly DateTime[] MonthPickerForEachCalendar = [DateTime.Today, DateTime.Today.AddMonths(1), DateTime.Today.AddMonths(2)];

        private (DateOnly today, SchedulePeriodDTOV2? schedule)[] schedulesOnHoverDate = [];

        /// <summary>
        /// Called by the calendars as the pointer moves over a date. It rebuilds the running-time
        /// list for that day and returns only that date as the hover selection. The re-render is
        /// queued through InvokeAsync and is not awaited.
        /// </summary>
        private IEnumerable<DateTime> OnDateHover(DateTime date)
        {
            var item = GetDataSnapshot();
            // Throws when no data has been loaded, and also when the message is missing.
            ArgumentNullException.ThrowIfNull(item, nameof(item));
            ArgumentNullException.ThrowIfNull(item.MessageDTOV2, nameof(item.MessageDTOV2));

            schedulesOnHoverDate = BuildUIRenderFragments(DateOnly.FromDateTime(date), item.MessageDTOV2.RunningSchedule.SchedulePeriods);
            InvokeAsync(StateHasChanged);
            return [date];
        }

        private async Task EditSchedule()
        {
            var _data = GetDataSnapshot();
            if (_data is not null)
            {
                try
                {
                    // The dialog edits the current schedule periods. The message is updated only
                    // when the dialog returns data and was not cancelled.
                    var reult = await scheduleDialogFactory.OpenEditDialogAsync(_data.MessageDTOV2.RunningSchedule.SchedulePeriods, LifetimeCancellationToken);
                    if (reult.Data is not null && reult.Cancelled is false)
                    {
                        var dates = reult.Data;
                        var res = await designCollectionEditorService.UpdateScheduledMessageAsync(_data.MessageDTOV2, x =>
                        {
                            x.Periods = dates.Select(p => p.AsDesignerDTO()).ToArray();
                        });
                        // A full reload with the key of the updated message brings the page to the
                        // saved version, because the update can change the key.
                        navigation.NavigateTo(eliteNavigationService.GetAreaDetails("Slides", designCollectionEditorService.EncodeDesignControlMessageKey(res)), forceLoad: true);

                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }

        private async Task DownloadVideo()
        {
            try
            {
                var _data = GetDataSnapshot()?.MessageDTOV2;
                ArgumentNullException.ThrowIfNull(_data, nameof(_data));
                ArgumentNullException.ThrowIfNull(_data.Media, nameof(_data.Media));
                if (_data != null && _data.Media != null)
                {
                    var x = await designCollectionEditorService.GetMediaAsync(_data.Media.MediaUUID, LifetimeCancellationToken);
                    await _downloadhiddencontrol.Download(x.Stream, x.Media.MediaPath);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "DownloadVideo");
            }
        }

        private async Task ReplaceMedia()
        {
            var _data = GetDataSnapshot()?.MessageDTOV2;
            // The copy takes its DesignKey from the last fetch, so the dialog writes against the
            // loaded version. It is made before the null check, so a missing snapshot fails at the
            // with expression.
            var tempkey = _data with
            {
                DesignKey = designkeyconcurrency
            };
            if (_data is not null)
            {
                // necessary for slow connections, to prevent fast forward from changing the result in the middle of editting
                await SetAutomaticRefreshAsync(false);

                var r = await messageDialogFactory.OpenReplaceDialog(_data.Media, tempkey, LifetimeCancellationToken);
                if (r.Data is not null && r.Cancelled is false)
                {
                    // A full reload after a successful replace, using the key of the message as it
                    // was before the edit.
                    navigation.NavigateTo(eliteNavigationService.GetAreaDetails("Slides", designCollectionEditorService.EncodeDesignControlMessageKey((_data))), forceLoad: true);
                }
                // Automatic refresh is turned back on only after the dialog closes. An exception
                // from the dialog skips this step.
                await SetAutomaticRefreshAsync(true);

            }

        }

        private async Task RenameMedia()
        {
            var _data = GetDataSnapshot()?.MessageDTOV2;
            var tempkey = _data with
            {
                DesignKey = designkeyconcurrency
            };
            if (_data is not null)
            {
                // Pauses automatic refresh for the same reason as in ReplaceMedia: a fast-forward
                // must not swap the data while the dialog is open.
                await SetAutomaticRefreshAsync(false);

                var r = await messageDialogFactory.OpenRenameDialog(tempkey, _data.Media.MediaPath,  LifetimeCancellationToken);
                if (r.Data is not null && r.Cancelled is false)
                {
                    navigation.NavigateTo(eliteNavigationService.GetAreaDetails("Slides", designCollectionEditorService.EncodeDesignControlMessageKey((_data))), forceLoad: true);
                }

                await SetAutomaticRefreshAsync(true);
            }
        }

        private async Task EditStream()
        {
            var _data = GetDataSnapshot()?.MessageDTOV2;
            var tempkey = _data with
            {
                DesignKey = designkeyconcurrency
            };
            if (_data is not null)
            {
                // Pauses automatic refresh while the stream dialog is open.
                await SetAutomaticRefreshAsync(false);
                var r = await messageDialogFactory.OpenStreamEditDialog(tempkey, _data.Media, LifetimeCancellationToken);

                if (r.Data is not null && r.Cancelled is false)
                {
                    navigation.NavigateTo(eliteNavigationService.GetAreaDetails("Slides", designCollectionEditorService.EncodeDesignControlMessageKey((_data))), forceLoad: true);
                }
                await SetAutomaticRefreshAsync(true);
            }
        }

        /// <summary>
        /// Open warning dialog
        /// </summary>
        public async Task OpenReplaceLegacyTextDialog()
        {
            var item = GetDataSnapshot();
            ArgumentNullException.ThrowIfNull(item, nameof(item));

            // find texts that contain a string
            var query_string = string.Join(", ", item.MessageDTOV2.Text.Where(x => string.IsNullOrWhiteSpace(x) is false));
            var message = $"Selecting 'Continue' will replace the legacy text of overlay containing \"{query_string}\" and direct you to the EVTELIO Paint editor. Take note of the current text before continuing, because it will be erased.";

            var r = await (await DialogService.ShowConfirmationAsync(message, "Continue", "Cancel", "Use new text editor feature")).Result;
            if (r.Cancelled == false)
            {
                if (item is not null)
                {
                    // Clears all legacy text on the message before moving to the paint editor.
                    // This happens only when the user confirms.
                    await designCollectionEditorService.UpdateDisplayElementMessageAsync(item.MessageDTOV2, x =>
                    {
                        x.Text = [];
                    }, LifetimeCancellationToken);
                }
                // Navigates with the original parameter key, not the key of the updated message,
                // and without a full reload.
                navigation.NavigateTo(eliteNavigationService.GetControlScheduleMessageEditCEPaint(designCollectionEditorService.EncodeDesignControlMessageKey(DesignControlMessageKey)), forceLoad: false);
            }
        }

        public async Task OnScheduledMessageEditClicked()
        {
            var item = GetDataSnapshot();
            // The dialog DTO is built from the snapshot before the null check, so a null snapshot
            // throws here.
            var message = new DisplayElementDialogDTO()
            {
                MessageDTOV2 = item.MessageDTOV2,
                DesignUUID = DesignControlMessageKey.DesignKey.DesignCollectionUUID
            };
            if (item is not null)
            {
                var res = await DisplayElementDialogFactory.OpenEditDialogAsync(message, LifetimeCancellationToken);

                if (res.Cancelled is false && res.Data is not null)
                {
                    // Records the key of the edited message. The next fetch still reads the
                    // DesignControlMessageKey parameter.
                    previousDesignControlMessageKey = DesignControlMessageCompositeKeyDTOV2.CreateFrom(res.Data);
                    // The refresh is started without being awaited.
                    base.ManualRefreshDataAsync();
                }
            }
        }

        public string getTitle()
        {
            var data = GetDataSnapshot();

            ArgumentNullException.ThrowIfNull(data, nameof(data));
            if (data.MessageDTOV2.Media is not null)
            {
                // Builds the title from the media path. A leading '~' and the extension are
                // removed. Example: "~/media/intro.mp4" becomes "/media/intro".
                var filename = data.MessageDTOV2.Media.MediaPath.TrimStart('~');
                var extension = Path.GetExtension(filename);
                filename = filename.Substring(0, filename.LastIndexOf(extension)).TrimEnd('.');
                return filename;
            }
            // Slides without media use the display element type as their title.
            return data.MessageDTOV2.DisplayElementType.ToString();
        }
    }
}
