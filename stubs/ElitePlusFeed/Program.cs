// Stand-in for the ElitePlus live-data feed server (see ElitePlusFeed.csproj). A customer token
// (qk) unlocks the features feed.json lists for it; fd is w1 (weather), s1 (stocks) or n<type>
// (news). A token that is unknown or lacks the feature gets a plain-text refusal instead of the XML.
using System.Text.Json;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://127.0.0.1:5020");
var app = builder.Build();
var feed = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "feed.json"))).RootElement;

app.MapGet("/liveData", (string? qk, string? fd) =>
{
    var feature = fd switch { "w1" => "Weather", "s1" => "Stock", ['n', ..] => "News", _ => "" };
    var unlocked = qk is not null && feed.GetProperty("Customers").TryGetProperty(qk, out var features)
        && features.EnumerateArray().Any(f => f.GetString() == feature);
    if (!unlocked)
        return Results.Text($"Access denied: customer '{qk}' has no {feature} feed.");

    XElement line = feature switch
    {
        "Weather" => new XElement("Line2", feed.GetProperty("Weather").GetString()),
        "Stock" => new XElement("Line3", feed.GetProperty("Stock").GetString()),
        _ => new XElement("Line1",
            new XElement("news", feed.GetProperty("News").GetProperty("Items").EnumerateArray().Select(item => new XElement("newsitem",
                new XElement("linkid", item.GetProperty("Id").GetString()),
                new XElement("head", item.GetProperty("Head").GetString()),
                new XElement("story", item.GetProperty("Story").GetString()),
                new XElement("pubDate", item.GetProperty("Published").GetString())))),
            $"^{feed.GetProperty("News").GetProperty("Source").GetString()}^1"),
    };
    return Results.Text(new XElement("ElitePILiveData", line).ToString(SaveOptions.DisableFormatting), "text/xml");
});

// The list of ECM versions and what the ECM should tell its users about each.
app.MapGet("/versions.json", () => Results.File(Path.Combine(AppContext.BaseDirectory, "versions.json"), "application/json"));

app.Run();
