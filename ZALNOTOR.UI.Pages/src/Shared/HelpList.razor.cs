/*
 * Shows help links for the current page, read from a PageSettings.json static asset keyed by page
 * name. The JSON is fetched and parsed once, lazily, on first use. The list is rebuilt on every
 * parameter set and every global-state change event. Each rebuild joins the page's exact entry
 * with the entries whose key ends in "*" and prefixes the page. The handler is subscribed in
 * OnInitialized and removed in Dispose.
 */
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Components.Information;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using System.Text.Json;

namespace ZALNOTOR.UI.Pages.Shared
{
    public partial class HelpList : IDisposable
    {
        /// <summary>
        /// Caching the task in a Lazy means the asset is fetched at most once per component, and
        /// every later caller awaits the same result.
        /// </summary>
        private Lazy<Task<Dictionary<string, HelpDataJson?>>> HelpDataLazy;

        [Inject]
        private IStaticAssetService StaticAssetService { get; set; } = null!;

        [Inject]
        private CEGlobalState CEGlobalState { get; set; } = null!;

        private record DocumentWrapper(string Href, string Label, string? Target = null);
        private record TopicJson(string Href, string Label, string? Target = null);
        private record HelpDataJson(TopicJson[] Topics);

        protected override void OnInitialized()
        {
            CEGlobalState.SomethingChanged += CEGlobalState_SomethingChanged;
            base.OnInitialized();

            // Assigned here so it exists before OnParametersSetAsync first calls
            // UpdateHelpListAsync.
            HelpDataLazy = new Lazy<Task<Dictionary<string, HelpDataJson?>>>(async () =>
            {
                var path = $"./_content/{Assembly.GetExecutingAssembly().GetName().Name}/PageSettings.json";

                var content = await StaticAssetService.GetAsync(path, true);
                if (string.IsNullOrWhiteSpace(content))
                {
                    return [];
                }

                return JsonSerializer.Deserialize<Dictionary<string, HelpDataJson?>>(content) ?? [];
            });
        }

        private async Task CEGlobalState_SomethingChanged(object sender, EventArgs eventArgs)
        {
            await UpdateHelpListAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            await UpdateHelpListAsync();

            await base.OnParametersSetAsync();
        }

        private DocumentWrapper[] ListOfDocs = [];

        protected async Task UpdateHelpListAsync()
        {
            var page = CEGlobalState.CurrentPage.ToLower();
            ListOfDocs = [];

            var specificPage = new List<DocumentWrapper>();
            var wildcardPages = new List<DocumentWrapper>();

            var jsonData = await HelpDataLazy.Value;

            if (jsonData?.Any() != true)
            {
                ListOfDocs =
                [
                    new("#", "No Help Found")
                ];
            }
            else
            {
                // Keys are lower-cased to match the lower-cased page name; ToDictionary throws if
                // two keys differ only in case.
                var allPageSettings = jsonData.ToDictionary(x => x.Key.ToLower(), x => x.Value);

                if (allPageSettings?.TryGetValue(page, out var specified) ?? false)
                {
                    specificPage = specified?.Topics.Select(x => new DocumentWrapper(x.Href, x.Label, x.Target)).ToList() ?? [];
                }

                wildcardPages = [];

                foreach (var match in allPageSettings!.OrderByDescending(x => x.Key.Length))
                {
                    if (match.Key.EndsWith("*"))
                    {
                        // For example, key "admin*" gives prefix "admin" and matches page
                        // "admin/users", while a lone "*" gives an empty prefix and matches every
                        // page.
                        var prefix = match.Key.Substring(0, match.Key.Length - 1);

                        if (page.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && match.Value != null)
                        {
                            wildcardPages.AddRange(match.Value.Topics.Select(x => new DocumentWrapper(x.Href, x.Label, x.Target)));
                        }
                    }
                }

                // Exact-page topics come first, then wildcard topics not already present, compared
                // by record value equality, so an identical link appears once.
                ListOfDocs = specificPage.Union(wildcardPages.Except(specificPage).Distinct()).ToArray();
            }

            // InvokeAsync runs StateHasChanged on the renderer's synchronization context, so the
            // re-render also works when reached from the event.
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            CEGlobalState.SomethingChanged -= CEGlobalState_SomethingChanged;
        }
    }
}
