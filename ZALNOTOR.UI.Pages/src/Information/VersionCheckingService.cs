/*
 * Rates the running app version, or a given one, by matching it against version ranges downloaded
 * as JSON from a configured URL. The download runs lazily on the first enabled check. Its outcome,
 * either a parsed list or a failure, is reused by every later check on the same instance. A failed
 * download sets an offline flag and message that turn each check into an Ok response titled
 * Offline. Otherwise the first range containing the version supplies the result, title and
 * message.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using ZALNOTOR.UI.Components.Information;
using ZenroRo.Core.Tools.Abstractions.Versions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace ZALNOTOR.UI.Pages.Information;

public class VersionCheckingService : IVersionCheckingService
{
    /// <summary>
    /// Set by Fetchdatasync and read by CheckVersionAsync only after the fetch task completes;
    /// offlineMessage carries the exception text of the failed download.
    /// </summary>
    private bool isoffline;
    private readonly IAppVersionService _appVersionService;
    private readonly ILogger<VersionCheckingService> logger;
    private readonly IHttpClientFactory httpClientFactory;

    private readonly Options options;
    private string? offlineMessage;

    /// <summary>
    /// Akzeptiert Schemata:
    ///	“versionMin”: 1.0.0.100,
    ///	“versionMax”: 1.0.0.120,
    ///		“message”: “Ihr Version ist zu niedrig bitte Upgraden”,
    ///     “visionCheckResult”:”Critical”
    /// </summary>
    private readonly Lazy<Task<VersionWhiteBlackListItem[]>> versionWhiteBlackListItemsTask;

    public VersionCheckingService(IAppVersionService appVersionService, ILogger<VersionCheckingService> logger, IHttpClientFactory httpClientFactory, IOptions<Options> options)
    {
        // The Lazy defers the HTTP request until the first enabled check.
        versionWhiteBlackListItemsTask = new(Fetchdatasync);
        _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        this.options = options.Value ?? throw new ArgumentNullException(nameof(options));
    }


    private async Task<VersionWhiteBlackListItem[]> Fetchdatasync()
    {
        try
        {
            var client = httpClientFactory.CreateClient();
            var response = await client.GetAsync(options.Url);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();

            // A JSON body of null is treated as an empty list, which is not an offline state:
            // every check then ends in the not-found branch.
            VersionWhiteBlackListItemJson[] versionWhiteBlackListItemsJson = JsonSerializer.Deserialize<VersionWhiteBlackListItemJson[]>(content) ?? Array.Empty<VersionWhiteBlackListItemJson>();
            isoffline = false;

            var list = new List<VersionWhiteBlackListItem>();
            foreach (var item in versionWhiteBlackListItemsJson)
            {
                try
                {
                    // Bounds go through their string form. An unparsable version or an unknown
                    // enum name throws and is caught below, so only that entry is skipped and
                    // logged.
                    var max = Version.Parse(item.VersionMax.ToString()!);
                    var min = Version.Parse(item.VersionMin.ToString()!);
                    var message = item.Message;
                    var title = item.Title;
                    var versionCheckResult = Enum.Parse<IVersionCheckingService.VersionCheckResult>(item.VersionCheckResult);
                    var result = new VersionWhiteBlackListItem { Message = message, Title = title, VersionCheckResult = versionCheckResult, VersionMax = max, VersionMin = min };
                    list.Add(result);
                }
                catch (Exception ex)
                {
                    logger.LogInformation(ex, $"Parsing VersionWhiteBlackListItem {item}");
                }
            }
            return list.ToArray();
        }
        catch (Exception ex)
        {
            // Any failure in the request, the status check or deserialization ends here and is
            // cached with the task, so this instance does not fetch the list again.
            logger.LogError(ex, "Fetching the version list failed");
            offlineMessage = ex.Message;
            isoffline = true;
        }
        return Array.Empty<VersionWhiteBlackListItem>();
    }

    public Task<IVersionCheckingService.VersionCheckingServiceResponse> CheckVersionAsync()
    {
        return CheckVersionAsync(_appVersionService.GetVersion());
    }

    public async Task<IVersionCheckingService.VersionCheckingServiceResponse> CheckVersionAsync(Version version)
    {
        // A disabled feature returns NotEvaluated without touching the network.
        if (!options.Enabled)
            return new IVersionCheckingService.VersionCheckingServiceResponse(IVersionCheckingService.VersionCheckResult.NotEvaluated, "", "", "Feaure not enabled");
        var items = await versionWhiteBlackListItemsTask.Value;
        if (isoffline)
        {
            return new IVersionCheckingService.VersionCheckingServiceResponse(IVersionCheckingService.VersionCheckResult.Ok, "Offline", "The updates available service is offline.  Please periodically check for newer versions with our support team and web site.", offlineMessage);
        }

        var searchresult = items.Where(x =>
                x.VersionMin.CompareTo(version) <= 0 &&
                x.VersionMax.CompareTo(version) >= 0)
            .ToArray();

        if (!searchresult.Any())
        {
            // The detail text lists every parsed range to show what was searched.
            var message = $"Version {version} is not found. Available versions: {string.Join(",\n", items.Select(x => x.ToString()))}";
            return new IVersionCheckingService.VersionCheckingServiceResponse(IVersionCheckingService.VersionCheckResult.Error1, $"Version {version} is not found.", "unkown", message);
        }

        var all = $"Version {version} was found. Taking first one {string.Join(",\n", searchresult.Select(x => x.ToString()))}";
        // When ranges overlap, the first one in the downloaded order wins, and the detail text
        // still names all matches.
        var item = searchresult.First();
        return new IVersionCheckingService.VersionCheckingServiceResponse(item.VersionCheckResult, item.Title, item.Message, all);
    }
    public record Options
    {
        public string Url { get; set; }

        public bool Enabled { get; set; }
    }
}
