/*
 * Shows a UTC timestamp as a label whose text is the browser-local time in Humanizer's relative
 * wording, with the full local date and time as a hover title. Each parameter set rebuilds the
 * content. Unless AutomaticUpdateInterval is zero, a ThrottleV2 callback started after the first
 * render keeps raising itself again, so the relative text is refreshed until the component is
 * disposed.
 */
using ZenroRo.Core.Tools;
using ZenroRo.Core.Tools.Abstractions;
using ZenroRo.Core.Tools.Throttling;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;


namespace ZenroRo.FluentUI.Common
{
    public class FluentLabelDateTimeUTC : FluentLabel, IDisposable
    {
        /// <summary>
        /// The delay continuation reads this flag on a thread-pool thread, so the flag that ends
        /// the refresh chain is volatile.
        /// </summary>
        private volatile bool disposed;

        public void Dispose()
        {
            disposed = true;
        }

        [Inject] private IBrowserTimeProvider BrowserTimeProvider { get; set; }

        [Parameter] public DateTime? DateTimeUTC { get; set; }
        [Parameter] public DateTime Version { get; set; }

        (string?, string?) _content = (null, null);

        ThrottleV2? throttleV2;
        [Parameter] public TimeSpan AutomaticUpdateInterval { get; set; } = TimeSpan.FromSeconds(10);
        protected override Task OnParametersSetAsync()
        {
            UpdateContentIfNeeded();

            return base.OnParametersSetAsync();
        }


        protected override async Task OnInitializedAsync()
        {
            if (AutomaticUpdateInterval != TimeSpan.Zero)
            {
                throttleV2 = new ThrottleV2(AutomaticUpdateInterval, () =>
                {

                    // Each run schedules the next raise one second later before updating, so the
                    // callback keeps itself going. The disposed check is its only exit.
                    Task.Delay(1000).ContinueWith(x =>
                    {
                        if (disposed)
                        {
                            return;
                        }
                        throttleV2.RaiseAsync(CancellationToken.None);
                    });
                    UpdateContentIfNeeded();
                    return Task.CompletedTask;
                }, false);
            }
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// We need to call it after prerender, to get renderered elements in there own thung.
        /// We fill loose because we ar now invalid
        /// Therefor we immediatly after starts the chain reaction
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Starting here, after the first render, means the loop begins once. throttleV2 stays
            // null when the interval is zero.
            if (firstRender
                && throttleV2 != null)
            {
                throttleV2.RaiseAsync(CancellationToken.None);
            }


            await base.OnAfterRenderAsync(firstRender);
        }

        private void UpdateContentIfNeeded()
        {
            DateTime? LocalTimeDateTime = DateTimeUTC == null ? null : this.BrowserTimeProvider.UTCToLocalDateTime(DateTimeUTC.Value);
            var text = LocalTimeDateTime?.Humanize() ?? string.Empty;
            var title = LocalTimeDateTime?.ToString() ?? string.Empty;

            var newContent = (text, title);
            // The initial pair is (null, null), so even a null DateTimeUTC produces one update, to
            // an empty span. After that, unchanged text and title skip re-rendering.
            if (newContent.text != _content.Item1 ||
                newContent.title != _content.Item2)
            {
                _content = newContent;

                base.ChildContent = builder =>
                {


                    builder.OpenElement(1, "span");
                    builder.AddAttribute(1, "title", title);
                    builder.AddContent(0, text);
                    builder.CloseElement();
                };
                // Marshals the re-render onto the renderer's context, since this method also runs
                // from the throttle callback.
                InvokeAsync(StateHasChanged);
            }
        }
    }
}
