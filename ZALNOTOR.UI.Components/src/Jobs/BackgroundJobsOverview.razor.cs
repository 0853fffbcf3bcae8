/*
 * Shows background job counts as five colored widgets in a grid, plus a link to the full job list.
 * The DataFetcherComponent base drives it: GetDataBackgroundAsync turns the stats service's DTO
 * into a Model, SetDataFetcherOptionsAsync registers refresh events on the global state and the
 * stats service, and BuildRenderTree draws the current snapshot. Every widget and the link point
 * at the "Jobs" area list URL from the navigation service; each widget adds a jobstatus filter.
 * The link is live only for users who pass the "Read Background Jobs" policy.
 */
using ZALNOTOR.UI.Components.Components.Misc;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Jobs;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.FluentUI.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Threading.Tasks;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace ZALNOTOR.UI.Components.Components.Jobs
{
    public class BackgroundJobsOverview : DataFetcherComponent<BackgroundJobsOverview.Model>, IDisposable
    {
        [Inject] private IEliteNavigationService navigationService { get; set; }
        [Inject] public IBackgroundJobStatsService backgroundJobStatsService { get; set; }
        [Inject] private CEGlobalState CEGlobalState { get; set; }

        /// <summary>
        /// The stats call is synchronous, and the cancellation token is not passed on.
        /// Task.FromResult wraps the five counts, copied into a Model.
        /// </summary>
        protected override Task<Model> GetDataBackgroundAsync(System.Threading.CancellationToken cancellationToken)
        {
            BackgroundJobStatsDTO response = backgroundJobStatsService.GetBackgroundJobStats();

            return Task.FromResult(new Model()
            {
                Enqueued = response.Enqueued,
                Processing = response.Processing,
                Succeeded = response.Succeeded,
                Failed = response.Failed,
                Recurring = response.Recurring,
            });
        }

        protected override Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options)
        {
            // A null default is the case that the data != null check in BuildRenderTree covers.
            options.DefaultValue = null;
            // Refresh events are created from both sources, so the counts can be re-fetched when
            // either the global state or the stats service signals.
            options.AutomaticRefreshEvents = new[]
            {
                CreateRefreshEvent(CEGlobalState),
                CreateRefreshEvent(backgroundJobStatsService)
            };

            return base.SetDataFetcherOptionsAsync(options);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            Model data = GetDataSnapshot();
            if (data != null)
            {
                builder.OpenComponent<FluentGrid>(0);
                builder.AddComponentParameter(1, "Style", "max-width: 70em;");
                // AddOverviewItem uses two sequence numbers per item (sequence and sequence + 1),
                // so the items start at odd numbers. For example, Enqueued takes 3 and 4, and
                // Recurring takes 11 and 12, which leaves 13 free for the markup below.
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    AddOverviewItem(gridBuilder, 3, Color.Neutral, data.Enqueued, "Enqueued", JobStatuses.Enqueued);
                    AddOverviewItem(gridBuilder, 5, Color.Warning, data.Processing, "Processing", JobStatuses.Processing);
                    AddOverviewItem(gridBuilder, 7, Color.Success, data.Succeeded, "Succeeded", JobStatuses.Succeeded);
                    AddOverviewItem(gridBuilder, 9, Color.Error, data.Failed, "Failed", JobStatuses.Failed);
                    AddOverviewItem(gridBuilder, 11, Color.Accent, data.Recurring, "Recurring", JobStatuses.Recurring);
                }));
                builder.CloseComponent();

                builder.AddMarkupContent(13, "\r\n    <br>\r\n    ");

                // AuthorizeView evaluates the named policy and renders either the Authorized or
                // the NotAuthorized fragment. Both show the same text, so only the icon,
                // appearance and target differ.
                builder.OpenComponent<AuthorizeView>(14);
                builder.AddComponentParameter(15, "Policy", "Read Background Jobs");
                builder.AddAttribute(16, "Authorized", (RenderFragment<AuthenticationState>)(context => anchorBuilder =>
                {
                    // Each fragment has its own builder, so its sequence numbers restart at 0.
                    anchorBuilder.OpenComponent<FluentAnchor>(0);
                    anchorBuilder.AddComponentParameter(1, "IconStart", new Icons.Regular.Size20.DataArea().WithColor(Color.Lightweight));
                    anchorBuilder.AddComponentParameter(2, "Href", navigationService.GetAreaList("Jobs"));
                    anchorBuilder.AddComponentParameter(3, "Appearance", (Appearance?)Appearance.Accent);
                    anchorBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Complete Overview")));
                    anchorBuilder.CloseComponent();
                }));
                builder.AddAttribute(17, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => anchorBuilder =>
                {
                    anchorBuilder.OpenComponent<FluentAnchor>(0);
                    anchorBuilder.AddComponentParameter(1, "IconStart", new Icons.Regular.Size20.LockClosed().WithColor(Color.FillInverse));
                    // Unauthorized users see a locked, neutral anchor whose "#" href goes nowhere.
                    anchorBuilder.AddComponentParameter(2, "Href", "#");
                    anchorBuilder.AddComponentParameter(3, "Appearance", (Appearance?)Appearance.Neutral);
                    anchorBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Complete Overview")));
                    anchorBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            // This check is separate from the data check. During a refresh that already has a
            // snapshot, the old widgets and the progress bar render together.
            if (IsLoading)
            {
                builder.OpenComponent<FluentProgress>(18);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Emits one FluentGridItem wrapping an OverviewWidget, and consumes the given sequence and
        /// the one after it.
        /// </summary>
        private void AddOverviewItem(RenderTreeBuilder builder, int sequence, Color color, long statistic, string description, JobStatuses status)
        {
            builder.OpenComponent<FluentGridItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<OverviewWidget>(0);
                itemBuilder.AddComponentParameter(1, "OverviewWidgetColor", color);
                // "N0" gives a whole number with the current culture's group separators; for
                // example, 1234567 becomes "1,234,567" under en-US.
                itemBuilder.AddComponentParameter(2, "OverviewWidgetStatistic", statistic.ToString("N0"));
                itemBuilder.AddComponentParameter(3, "OverviewWidgetDescription", description);
                itemBuilder.AddComponentParameter(4, "OverviewWidgetIcon", (Icon)new Icons.Regular.Size24.Calendar());
                // AddQueryString appends the enum name as the jobstatus parameter. It uses "?" or
                // "&" depending on whether the area URL already has a query, so the Failed widget
                // links to the list with jobstatus=Failed.
                itemBuilder.AddComponentParameter(5, "OverviewWidgetDestination", QueryHelpers.AddQueryString(navigationService.GetAreaList("Jobs"), "jobstatus", status.ToString()));
                itemBuilder.AddComponentParameter(6, "OverviewWidgetWidth", "175px");
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Holds init-only job counts. Because it is a record, two snapshots with equal counts
        /// compare equal.
        /// </summary>
        public record Model
        {
            public long Enqueued { get; init; }
            public long Processing { get; init; }
            public long Succeeded { get; init; }
            public long Failed { get; init; }
            public long Recurring { get; init; }
        }
    }
}
