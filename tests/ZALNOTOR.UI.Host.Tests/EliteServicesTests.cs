using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The ECM services as the host wires them: display software packages and the ElitePlus live-data
/// feed (the stand-in feed, stubs/ElitePlusFeed, started by test.sh).
/// </summary>
[Collection("ECM host")]
public class EliteServicesTests(EcmHostFactory factory)
{
    [Fact]
    public async Task The_built_in_package_passes_the_signature_check_and_a_changed_copy_fails()
    {
        var versions = factory.Services.GetRequiredService<IDeviceVersionServiceV2>();
        using var package = new MemoryStream();
        await (await versions.GetTargetVersionStreamAsync(default)).CopyToAsync(package);
        using var changed = new MemoryStream(package.ToArray());
        using (var zip = new ZipArchive(changed, ZipArchiveMode.Update, leaveOpen: true))
        {
            var program = zip.Entries.Single(e => !e.Name.EndsWith(".signature"));
            using var stream = program.Open();
            stream.WriteByte((byte)'X');
        }

        package.Position = changed.Position = 0;
        Assert.EndsWith(".cmd", await versions.ValidateEEPStreamAsync(package, default));
        await Assert.ThrowsAsync<CryptographicException>(() => versions.ValidateEEPStreamAsync(changed, default));
    }

    [Fact]
    public async Task The_feed_answers_the_features_a_token_unlocks_and_refuses_the_rest()
    {
        var feed = factory.Services.GetRequiredService<ILiveDataAPI>();

        var weather = await feed.GetWeatherDataAsync("DEMO-WEATHER");
        var news = await feed.GetNewsDataAsync("DEMO-ALL-FEEDS", default);

        Assert.Equal("Berlin", weather.Data["City"]);
        Assert.Equal("Stand-in News", news.FeedSource);
        Assert.Equal(2, news.NewsItems!.Length);
        await Assert.ThrowsAsync<LiveDataInvalidCustomerIdException>(() => feed.GetStockDataAsync("DEMO-WEATHER"));
        await Assert.ThrowsAsync<LiveDataInvalidCustomerIdException>(() => feed.GetWeatherDataAsync("NOT-A-CUSTOMER"));
    }
}
