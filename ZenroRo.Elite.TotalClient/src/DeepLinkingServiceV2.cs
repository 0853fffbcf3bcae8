using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using System.Text.RegularExpressions;

namespace ZenroRo.Elite.TotalClient;

public class DeepLinkingServiceV2
    : IDeepLinkingServiceV2
{
    private readonly IEliteNavigationService eliteNavigationService;

    public DeepLinkingServiceV2(IEliteNavigationService eliteNavigationService)
    {
        this.eliteNavigationService = eliteNavigationService ?? throw new ArgumentNullException(nameof(eliteNavigationService));
    }


    public string GenerateDeviceLink(string DeviceUUID)
    {
        return $"ECM://Device/{DeviceUUID}";
    }


    public string? DecodeDeviceLinkOrDefault(string uri)
    {
        var pattern = @"ECM:\/\/Device\/(?<DeviceUUID>[\w-]+)";
        var m = Regex.Match(uri, pattern);
        return m.Success ? m.Groups["DeviceUUID"].Value : null;
    }


    public string[] GetUrls(string input)
    {
        List<string> Urls = new();

        // A link runs from the scheme up to the next whitespace.
        const string linkPattern = @"(ECM?:\/\/[^\s]+)";

        var matches = Regex.Matches(input, linkPattern);

        foreach (Match match in matches)
        {
            Urls.Add(match.Value);
        }

        return Urls.ToArray();
    }

    public string GetAsHTML(string input)
    {
        // Encoding first stops markup in the input from reaching the output as HTML; the anchors
        // added below are not encoded.
        input = System.Net.WebUtility.HtmlEncode(input);
        List<string> Urls = new();

        const string linkPattern = @"(ECM?:\/\/[^\s]+)";

        var matches = Regex.Matches(input, linkPattern);

        foreach (Match match in matches)
        {
            Urls.Add(match.Value);
        }

        // Distinct keeps a link from being wrapped twice, since Replace already changes every
        // occurrence.
        var Items = Urls.Distinct().Select(x => new { x, DeviceUUID = DecodeDeviceLinkOrDefault(x) }).ToList();

        foreach (var item in Items)
        {
            input = input.Replace(item.x, $"<a href='{eliteNavigationService.GetAreaDetails("Displays", item.DeviceUUID!)}'>{item.x}</a>");
        }

        return input;
    }
}
