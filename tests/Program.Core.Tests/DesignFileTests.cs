using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Common;
using ZenroRo.ElitePI.DesignerV2.StorageProviders.Compressed;

namespace Program.Core.Tests;

/// <summary>
/// Reads and writes an Elite design (.clt INI file, media and tocindex.json) through the zip store
/// and DesignHelpers, as the design library jobs do.
/// </summary>
public class DesignFileTests : IDisposable
{
    private const string Clt = """
        [Master]
        BackgroundFileName=~bg.png
        DesignWidth=800
        DesignHeight=600
        FloorNames0=B|G,1-3
        ValidFloors=1
        ValidMessages=1

        [0]
        type=TFMTDisplay
        Location=10,20,300,100,0,0,1,,,,Lobby messages
        Font=Arial,24,$00FF0000,1
        Effects=0,$00000000,$00000000,0,0,0,0,0,0
        TMessage1-Font=Arial,20,$000000FF,0
        TMessage1-Text0="Hello lobby"
        TPeriods4=01/01/2024,08:00,12/31/2030,17:30,62,10,1,3
        Custom=kept as is
        """;

    private readonly string folder = Directory.CreateTempSubdirectory("design-test").FullName;
    private readonly ILoggerFactory loggerFactory = NullLoggerFactory.Instance;

    public void Dispose() => Directory.Delete(folder, recursive: true);

    private static MemoryStream MakeDesignZip()
    {
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            using (var writer = new StreamWriter(zip.CreateEntry("lobby.clt").Open(), Encoding.Latin1))
            {
                writer.Write(Clt);
            }
            using var image = zip.CreateEntry("bg.png").Open();
            image.Write([0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4]);
        }
        stream.Position = 0;
        return stream;
    }

    private static IServiceProvider Services() =>
        new ServiceCollection().AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance).BuildServiceProvider();

    [Fact]
    public async Task A_design_changed_and_saved_reloads_with_the_change_and_a_matching_toc()
    {
        using var source = ZipArchiveFileSystemProvider.Create(MakeDesignZip(), Services());
        var design = await DesignHelpers.LoadAsync(loggerFactory, source);

        var messages = design.Controls.OfType<MessageControl>().Single();
        Assert.Equal("Hello lobby", messages.ScheduledMessages.Single().Text.Single());
        messages.ScheduledMessages[0].Text[0] = "Welcome";

        var savedPath = Path.Combine(folder, "saved.zip");
        using (var target = new ZipArchiveFileSystemProvider(savedPath, loggerFactory, ZipArchiveStreamMode.Create))
        {
            await DesignHelpers.SaveCopyAsync(design, target);
        }

        using var saved = new ZipArchiveFileSystemProvider(savedPath, loggerFactory, ZipArchiveStreamMode.Read);
        var reloaded = await DesignHelpers.LoadAsync(loggerFactory, saved);
        var reloadedMessage = reloaded.Controls.OfType<MessageControl>().Single().ScheduledMessages.Single();
        Assert.Equal("Welcome", reloadedMessage.Text.Single());
        Assert.Equal("~bg.png", reloaded.Background.Placeholder);

        var toc = await DesignHelpers.ReadTOCAsync(saved, CancellationToken.None);
        foreach (var entry in toc)
        {
            using var content = await saved.GetReadOnlyStreamAsync(entry.ElitePath!, CancellationToken.None);
            Assert.Equal(SHA256.HashData(content), entry.Hash);
        }
        Assert.Contains(toc, x => x.NormalizedPath == "bg.png");
        Assert.Contains(toc, x => x.NormalizedPath == "lobby.clt");
        Assert.Matches("^[0-9a-f]{64}$", await DesignHelpers.GetHashAsync(saved, CancellationToken.None));
    }

    [Fact]
    public async Task Ini_sections_keep_keys_quotes_and_lines_in_file_order()
    {
        var sections = await new IniFileParser(new MemoryStream(Encoding.Latin1.GetBytes(Clt))).ReadSectionsAsync();

        Assert.Equal(["Master", "0"], sections.Select(x => x.SectionName));
        var control = sections[1];
        Assert.Equal("\"Hello lobby\"", control.GetValueAsRawStringSingle("TMessage1-Text0"));
        Assert.Equal("Hello lobby", control.GetValueAsTextSingle("tmessage1-text0"));
        Assert.Null(control.GetValueAsTextSingleOrDefault("Missing", null));
        Assert.Throws<KeyNotFoundException>(() => control.GetValueAsRawStringSingle("Missing"));
        Assert.Equal(["Custom=kept as is"], control.GetSectionLineItems([line => !line.StartsWith("Custom")]));
        Assert.Equal(["~bg.png"], sections[0].GetSectionReferencedFilePaths());
        Assert.Equal(800, sections[0].GetValueAsInt32SingleOrDefault("DesignWidth", 640));
    }

    [Fact]
    public async Task The_floor_acceleration_time_reads_back_in_the_seconds_it_is_written_in()
    {
        var sections = await new IniFileParser(new MemoryStream(Encoding.Latin1.GetBytes("[Master]\r\nFloorAcDcTime=2\r\n"))).ReadSectionsAsync();

        var demo = DemoProperties.Parse(sections[0]);

        Assert.Equal(TimeSpan.FromSeconds(2), demo.FloorAccelerationTime);
        Assert.Contains("FloorAcDcTime=2", demo.ToIni());
    }

    [Fact]
    public void Schedule_periods_and_fonts_read_and_write_the_design_file_format()
    {
        var (period, ordinal) = SchedulePeriod.Parse("01/01/2024,08:00,12/31/2030,17:30,62,10,1,3", new SchedulePeriod());

        Assert.Equal(1, ordinal);
        Assert.Equal(new DateTime(2024, 1, 1), period.StartDate);
        Assert.Equal(new TimeSpan(17, 30, 0), period.EndTime);
        Assert.Equal(ScheduleDays.Monday | ScheduleDays.Tuesday | ScheduleDays.Wednesday | ScheduleDays.Thursday | ScheduleDays.Friday, period.Days);
        Assert.Equal(ValidDirections.Both, period.ValidDirections);
        Assert.Equal("01/01/2024,08:00,12/31/2030,17:30,62,10,1,3", period.ToString(1));

        // Colours are $AABBGGRR with the alpha inverted: $00FF0000 is opaque blue.
        var font = Font.Parse("Arial,24,$00FF0000,1");
        Assert.Equal(255, font.Color.A);
        Assert.Equal(255, font.Color.B);
        Assert.Equal(0, font.Color.R);
        Assert.Equal("Arial,24,$00FF0000,1", font.ToString());
    }

    [Fact]
    public void Location_line_round_trips_bounds_flags_and_name()
    {
        var location = Location.Parse("10,20,300,100,2,1,0,5,,,Name, with comma", new Location());

        Assert.Equal(new Rect { Left = 10, Top = 20, Width = 300, Height = 100 }, location.Bounds);
        Assert.True(location.Locked);
        Assert.False(location.Visible);
        Assert.Equal(5, location.Flags);
        Assert.Null(location.Layer);
        Assert.Equal("Name, with comma", location.ElementName);
        Assert.Equal(["Location=10,20,300,100,2,1,0,5,,,Name, with comma"], location.GetSectionLineItems());
    }
}
