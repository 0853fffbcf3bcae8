using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Throttling;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace ZenroRo.FluentUI.Common
{
    /// <summary>
    /// Blue print for aBlazor Component that is state of the day presentation for a Data Models that at somepoint gets refreshed from somm IO operation
    /// Tries to be smart for what happens both for Data not yet discovered and for Data that got deleted.
    /// Property AutomaticRefreshEvents automatically hooks the data refresh to raising of custom events or object.events
    /// Example of custom event are VDMS events and Platform UI Notifications
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DataFetcherComponent<T> : ComponentBase, IDisposable, IAutomaticRefresh where T : class, System.IEquatable<T>
    {
        private int succefulldatafetches;
        private bool disposedValue;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private readonly CancellationTokenSource lifetimecancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Is Automatic refresh currently active
        /// </summary>
        public bool IsEnableAutomaticRefresh { get; private set; } = true;

        /// <summary>
        /// GetDataAsync is in progress
        /// </summary>
        protected bool IsLoading { get; private set; } = true;

        protected abstract Task<T> GetDataBackgroundAsync(CancellationToken cancellationToken);

        [Inject] private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Function to manipulate the Dataloading options override
        /// </summary>
        protected virtual Task<DataFetcherOptions> SetDataFetcherOptionsAsync(DataFetcherOptions options) => Task.FromResult(options);
        [Inject] private ILogger<DataFetcherComponent<T>> logger { get; set; }

        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly TimeSpan warningHWM = TimeSpan.FromSeconds(5);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // A faulted fetch is awaited here so its exception surfaces through the render
            // pipeline instead of staying unobserved on the background task.
            if (BackgroundDataTask?.IsFaulted ?? false)
            {
                await BackgroundDataTask;
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        private Task<T> BackgroundDataTask { get; set; }

        /// <summary>
        /// Enables or disables automatic refresh
        /// </summary>
        public async Task<bool> SetAutomaticRefreshAsync(bool value)
        {
            IsEnableAutomaticRefresh = value;
            if (IsEnableAutomaticRefresh)
            {
                await ManualRefreshDataAsync();
            }
            return true;
        }

        protected void CancelBackgroundTask()
        {
            cancellationTokenSource.Cancel();
        }
        protected CancellationToken LifetimeCancellationToken => lifetimecancellationTokenSource.Token;

        private T Data { get; set; }
        /// <summary>
        /// Only for Debugging!!!!!!!!!!!!!!!!!!!!!!
        /// </summary>
        /// <returns></returns>
        public T GetDataSnapshot() => Data;

        protected override async Task OnInitializedAsync()
        {
            var startingoptions = new DataFetcherOptions();
            options = await SetDataFetcherOptionsAsync(startingoptions);
            ArgumentNullException.ThrowIfNull(this.options);

            // The throttle collapses bursts of change notifications into at most one refresh per
            // AutomaticRefreshThrottleTimeSpan, five seconds by default.
            throttle = new ThrottleV2(options.AutomaticRefreshThrottleTimeSpan,
                async () =>
                {
                    // Checked again inside the throttled action because refresh may have been
                    // disabled after the event was queued.
                    if (IsEnableAutomaticRefresh)
                    {
                        // The elapsed time since the previous refresh is taken before the restart,
                        // so after the restart the stopwatch measures only this refresh.
                        var delta = stopwatch.Elapsed;
                        stopwatch.Restart();

                        await ManualRefreshDataAsync();
                        datafetchcount++;
                        var taken = stopwatch.Elapsed;
                        // A refresh slower than warningHWM, five seconds, is logged as a warning,
                        // for example "6,200 ms MyPage Automatic refresh took longer than
                        // 00:00:05".
                        if (taken > warningHWM)
                        {
                            logger.LogWarning($"{taken.TotalMilliseconds:N0} ms {this.GetType().Name} Automatic refresh took longer than {warningHWM}");
                        }

                        stopwatch.Restart();
                    }
                }, true);

            //start of automatic refresh events
            foreach (var t in options.AutomaticRefreshEvents)
            {
                // Subscriptions are made only after options are set, and Dispose removes them
                // through the same records.
                t.Subscribe();
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Is called by .Net events
        /// </summary>
        /// <returns></returns>
        public Task AutomaticRefreshThrottled()
        {
            Task task = Task.CompletedTask;
            // While refresh is disabled, events complete at once without touching the throttle.
            if (IsEnableAutomaticRefresh)
            {
                task = throttle.RaiseAsync(CancellationToken.None);
            }
            return task;
        }


        int datafetchcount = 0;
        /// <summary>
        /// Can be called manual, even when Automatic refresh is stopped
        /// </summary>
        /// <returns></returns>
        public Task ManualRefreshDataAsync()
        {
            // Each call cancels the previous fetch and gets a fresh token, so at most one fetch is
            // live per component and a stale result arrives as canceled.
            var d = Data;
            cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();

            //Stop last background task
            BackgroundDataTask = GetDataBackgroundAsync(cancellationTokenSource.Token);

            // The continuation runs off the render thread, so every UI update below goes through
            // InvokeAsync.
            BackgroundDataTask.ContinueWith(x =>
            {
                IsLoading = false;
                if (x.IsFaulted)
                {
                    var allexs = x.Exception.Flatten().InnerExceptions;
                    // Only exceptions assignable to one of the listed types, anywhere in the
                    // flattened aggregate, take the callback and redirect path; all others are
                    // logged.
                    if (options.DataFetchExceptions?.Any(targetex => allexs.Any(z => targetex.IsAssignableFrom(z.GetType()))) == true)
                    {
                        options.OnDataFetchException?.Invoke(x.Exception);

                        //only applies to exceptions in fetchmethod
                        if (options.OnDataFetchExceptionGotoURI != null && (succefulldatafetches > 0 || options.OnDataFetchExceptionGotoURIOnlyAfterFirstSuccessfulyFetch == false))
                        {
                            NavigationManager.NavigateTo(options.OnDataFetchExceptionGotoURI);
                        }
                    }
                    else
                    {
                        logger.Log(options.LogLevel, x.Exception, "DataFetcherComponent");
                        InvokeAsync(this.StateHasChanged);
                    }
                }
                else
                {
                    // A canceled fetch still rerenders because IsLoading was just cleared.
                    if (x.IsCanceled)
                    {
                        InvokeAsync(this.StateHasChanged);
                    }
                    else
                    if (!AreEqual(Data, x.Result))
                    {
                        Data = x.Result;
                        succefulldatafetches++;
                        InvokeAsync(this.StateHasChanged);
                    }
                    else
                    {
                        InvokeAsync(this.StateHasChanged);
                    }
                }
            });

            return BackgroundDataTask;
        }

        /// <summary>
        /// Override to define what determne a differens between 2 data elements
        /// </summary>
        protected virtual bool AreEqual(T LastItem, T CurrentItem)
        {
            if (LastItem == null
                && CurrentItem == null)
            {
                return true;
            }
            if (LastItem != null
                && CurrentItem != null)
            {

                return LastItem.Equals(CurrentItem);
            }
            return false;
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Options may be null if the component is disposed before OnInitializedAsync
                    // finished.
                    if (options != null)
                    {
                        foreach (var t in options.AutomaticRefreshEvents)
                        {
                            t.Unsubscribe();
                        }
                        options.AutomaticRefreshEvents = null;
                        options = null;
                    }
                    // Cancels the current fetch and the token handed out through
                    // LifetimeCancellationToken.
                    cancellationTokenSource.Cancel();
                    lifetimecancellationTokenSource.Cancel();
                }


                disposedValue = true;
            }
        }
        ThrottleV2 throttle;
        DataFetcherOptions options;

        public record DataFetcherRefreshEvent(Action Subscribe, Action Unsubscribe);
        public record DataFetcherOptions
        {
            public Type[] DataFetchExceptions { get; set; }

            /// <summary>
            /// default true
            /// if On start of Component there is no internet, dont redirect to login
            /// </summary>
            public bool OnDataFetchExceptionGotoURIOnlyAfterFirstSuccessfulyFetch { get; set; } = true;

            /// <summary>
            /// Uri excluding BaseUri to the error page, ex: 'Offline'
            /// PageRoute must have: @layout EmtyLayout to not get infinite loop
            /// The DataFetcherComponent stops fetching automaticly on error
            /// When user navigate from page, the component stops refreshing cause of its disposal
            /// No more extra logic needed
            /// </summary>
            public string OnDataFetchExceptionGotoURI { get; set; }
            public Action<Exception> OnDataFetchException { get; set; }
            public TimeSpan AutomaticRefreshThrottleTimeSpan { get; set; } = TimeSpan.FromSeconds(5);

            /// <summary>
            /// Default = default(T)
            /// </summary>
            public T DefaultValue { get; set; }

            /// <summary>
            /// default 'Error'
            /// </summary>
            public LogLevel LogLevel { get; set; } = LogLevel.Error;
            /// <summary>
            /// When used with VDMS, never forget await OptionsDataFetchingGotServerDataAsync()
            /// </summary>
            public DataFetcherRefreshEvent[] AutomaticRefreshEvents { get; set; } = Array.Empty<DataFetcherRefreshEvent>();
        }
        /// <summary>
        /// The local handler is captured once so Unsubscribe removes exactly the delegate that
        /// Subscribe added.
        /// </summary>
        protected DataFetcherRefreshEvent CreateRefreshEvent(ISimpleRefreshEvent resource)
        {
            Task handler(object x, EventArgs y) => AutomaticRefreshThrottled();
            return new DataFetcherRefreshEvent(Subscribe: () =>
            {
                resource.SomethingChanged += handler;
            },
            Unsubscribe: () =>
            {
                resource.SomethingChanged -= handler;
            });
        }
        protected static DataFetcherRefreshEvent CreateCustomRefreshEvent<AEH>(AEH data,
            Action<AEH> addAction,
            Action<AEH> RemoveAction)
        {
            return new DataFetcherRefreshEvent(Subscribe: () =>
            {
                addAction(data);
            },
            Unsubscribe: () =>
            {
                RemoveAction(data);
            }
            );
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);


        }
        /// <summary>
        /// Also when page first is configured. 
        /// When static Iservicecollection in program.cs and new api:uri between when page is opned
        /// </summary>
        protected override Task OnParametersSetAsync()
        {

            // A parameter change restarts the success count, so the redirect guard again waits for
            // a first successful fetch for the new parameters.
            succefulldatafetches = 0;
            IsLoading = true;
            //If navigating from url "link1" to "link2+reload". and Get Data internaly executes NavigationManager.NavigateTo("home");
            // To early:
            //  "link1".Refreshdata
            //  "link1".GetData start executes
            //  "link1".getdata gets canceld
            //  OnParametersSetAsync kaldes 
            //  "link1".null = options.DefaultValue
            //  "link1".Refreshdata in progress
            // "home".GetData executestho data er default
            // "link1".Refreshdata is restarted
            // Execute gets too late

            //If statemement gør at Data kun initialieret 1 gang
            if (Data == null)
            {
                Data = options.DefaultValue;
            }
            //than after
            ManualRefreshDataAsync();
            return base.OnParametersSetAsync();
        }

        /// <summary>
        /// Only if refresh is scheduled please!!!!!
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        protected async Task<SimpleDialogResult<U>> ForegroundUpdateWithAutoRefreshHandledAsync<U>(Func<Func<Task>, Func<Task>, Task<SimpleDialogResult<U>>> func, CancellationToken cancellationToken)
        {
            // Captured before func runs so the resume step restores the earlier state and does not
            // read the value the pause step just set.
            var wasenable = this.IsEnableAutomaticRefresh;

            var result = await func(async () =>
            {
                if (wasenable)
                {
                    await SetAutomaticRefreshAsync(false);
                }
            },
            async () =>
            {
                if (wasenable)
                {
                    await SetAutomaticRefreshAsync(true);
                }
                else
                {
                    // If refresh was already off, a single manual refresh still shows the result
                    // of the foreground update.
                    await ManualRefreshDataAsync();
                }
            });
            return result;
        }
    }
}
