using System.IO.Compression;
using System.Text;
using Bunit;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.Collections.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// A design library through the services as the host wires them: imported from a zip, listed,
/// read, edited in a new revision (a scheduled and a floor message) and exported again.
/// </summary>
[Collection("ECM host")]
public class DesignLibraryTests(EcmHostFactory factory)
{
    private const string Clt = """
        [Master]
        BackgroundFileName=~bg.png
        DesignWidth=800
        DesignHeight=600
        FloorNames0=G,1-3
        ValidFloors=1

        [0]
        type=TFMTDisplay
        Location=40,60,400,120,0,0,1,,,,Entrance
        Font=Tahoma,18,$0000FF00,0
        Effects=1,$00FFFFFF,$00000000,0,0,0,0,0,0
        TMessage1-Font=Tahoma,16,$00FFFFFF,0
        TMessage1-Text0="~bg.png"

        """;

    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

    /// <summary>The lobby library as the upload button hands its zip on; another label makes it another design.</summary>
    internal static Task<DesignCollectionDTOV2> ImportLobbyAsync(IDesignCollectionServiceV2 libraries, string label = "Entrance", string moreMessageLines = "")
    {
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("lobby.clt").Open(), Encoding.Latin1))
                writer.Write(Clt.Replace("Entrance", label) + moreMessageLines);
            using var background = archive.CreateEntry("bg.png").Open();
            background.Write(Convert.FromBase64String(Png));
        }
        zip.Position = 0;
        return libraries.CreateDesignCollectionFromZipAsync(zip, "lobby.zip", _ => { });
    }

    [Fact]
    public async Task A_library_published_to_the_stand_in_display_becomes_its_design_and_imports_back()
    {
        var libraries = factory.Services.GetRequiredService<IDesignCollectionServiceV2>();
        var remote = factory.Services.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2.IRemoteServiceV2>();
        var imported = await ImportLobbyAsync(libraries);
        var (device, _) = await DisplayDeviceTests.RegisterStandInAsync(factory.Services);

        // As the publish results screen runs it for each chosen display.
        await remote.PublishDesignCollectionToDevicesAsync2(device, imported.DesignCollectionUUID, _ => Task.CompletedTask, TimeSpan.FromSeconds(60));
        var shown = await factory.Services.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.DeviceV2.IDeviceServiceV2>().GetDeviceAsync(device);
        using var download = await remote.DownloadCollectionAsync(device, _ => Task.CompletedTask, TimeSpan.FromSeconds(60));
        using var fromDevice = new ZipArchive(download.Stream);

        Assert.Equal(imported.DesignCollectionUUID, shown.DesignCollectionUUID);
        Assert.Contains(fromDevice.Entries, e => e.Name == "bg.png");
        Assert.Contains("Entrance", new StreamReader(fromDevice.Entries.Single(e => e.Name.EndsWith(".clt")).Open(), Encoding.Latin1).ReadToEnd());
    }

    [Fact]
    public async Task An_imported_library_is_listed_edited_in_a_new_revision_and_exported_with_the_edits()
    {
        var libraries = factory.Services.GetRequiredService<IDesignCollectionServiceV2>();
        var editor = factory.Services.GetRequiredService<IDesignCollectionEditorServiceV2>();
        var imported = await ImportLobbyAsync(libraries);
        var revision = await libraries.CopyDesignAsync(imported);
        var design = await editor.GetDesignAsync(revision.DesignCollectionUUID);
        var messages = design.Controls.Single(c => c.ControlType == ControlTypesV2.Message);
        await editor.AppendScheduledMessageAsync(messages, m => { m.DisplayElementType = DisplayElementTypes.Text; m.Text = ["Welcome"]; });
        // As the floor message dialog appends a text message and a picture message.
        await editor.AppendFloorMessageAsync(await editor.FastForwardDesignKeyContentAsync(messages, default), m => { m.FloorOrdinal = 2; m.Text = ["First floor"]; });
        var latest = await editor.AppendFloorMessageAsync(await editor.FastForwardDesignKeyContentAsync(messages, default), m => { m.FloorOrdinal = 1; m.DisplayElementType = DisplayElementTypes.Media; m.Media = new() { Placeholder = "~bg.png" }; });
        var scheduled = await editor.GetScheduledMessagesAsync(latest);
        var floor = (await editor.GetFloorMessagesAsync(latest)).Single(f => f.FloorOrdinal == 2);
        var exported = await libraries.DownloadDesignCollectionAsZipAsync(revision.DesignCollectionUUID);
        // The editor's text preview, drawn with the library's fonts.
        using var client = factory.CreateClient();
        var preview = await client.GetByteArrayAsync($"/api/display/render/text?DesignCollectionUUID={revision.DesignCollectionUUID}&FontFamily=Tahoma&Text=Welcome&FontSize=16&Width=200&Height=40&NormalColor=FFFFFFFF&HighlightColor=00000000&ShadowColor=80000000&ShadowTextEffectStyle=1&ShadowOffsetX=2&ShadowOffsetY=2");

        Assert.Contains(await libraries.GetDesignCollectionsAsync(), c => c.DesignCollectionUUID == imported.DesignCollectionUUID);
        Assert.Equal(["~bg.png", "Welcome"], scheduled.Select(m => m.Media?.MediaPath ?? m.Text.Single()));
        Assert.Equal((2, "First floor"), (floor.FloorOrdinal, floor.Text.Single()));
        using var export = new ZipArchive(exported.Stream);
        var clt = new StreamReader(export.Entries.Single(e => e.Name.EndsWith(".clt")).Open(), Encoding.Latin1).ReadToEnd();
        Assert.Contains("\"Welcome\"", clt);
        Assert.Contains("FMessage2-Text0=\"First floor\"", clt);
        Assert.Contains("FMessage1-Text0=\"~bg.png\"", clt);
        Assert.Equal("PNG"u8.ToArray(), preview[1..4]);
        Assert.Equal("PNG"u8.ToArray(), (await client.GetByteArrayAsync($"/api/display/design/media/{scheduled[0].Media!.MediaUUID}"))[1..4]);
        // As the slide editor links the media it paints on.
        var editLink = factory.Services.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IEliteNavigationService>().GetDesignMediaEdit(editor.EncodeDesignKey(latest), scheduled[0].Media!.MediaUUID);
        Assert.Equal("PNG"u8.ToArray(), (await client.GetByteArrayAsync($"{editLink}.png"))[1..4]);
    }

    [Fact]
    public async Task An_uploaded_library_is_listed_opened_edited_and_given_a_scheduled_message_through_its_dialog()
    {
        using var scope = factory.Services.CreateScope();
        var libraries = scope.ServiceProvider.GetRequiredService<IDesignCollectionServiceV2>();
        var editor = scope.ServiceProvider.GetRequiredService<IDesignCollectionEditorServiceV2>();
        // As the upload button hands the zip on.
        var imported = await ImportLobbyAsync(libraries);
        using BunitContext listContext = new(), detailContext = new(), editContext = new(), slidesContext = new();

        var list = QuickSetupWizardTests.RenderAsAdmin<CollectionsList>(listContext, scope.ServiceProvider);
        list.WaitForAssertion(() => Assert.Contains($"/ECM/DesignLibraries/Details/{imported.DesignCollectionUUID}", list.Markup), TimeSpan.FromSeconds(20));
        detailContext.Services.AddScoped<ICollectionEditDialogFactory>(bunit => new CollectionEditDialogFactory(bunit.GetRequiredService<IDialogService>(), libraries,
            scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.Navigation.IEliteNavigationService>(), editor, bunit.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>()));
        var detail = QuickSetupWizardTests.RenderAsAdmin<CollectionDetail>(detailContext, scope.ServiceProvider, p => p.Add(c => c.DesignCollectionUUID, imported.DesignCollectionUUID));
        // An imported library is kept as it came; its edits go to a new revision, which the
        // details page then shows.
        detail.WaitForAssertion(() => detail.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Make New Revision").Click(), TimeSpan.FromSeconds(20));
        detail.WaitForAssertion(() => detail.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "Save").Click(), TimeSpan.FromSeconds(10));
        var navigation = detailContext.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        detail.WaitForAssertion(() => Assert.Matches("/ECM/DesignLibraries/Details/(?!" + imported.DesignCollectionUUID + ")", navigation.Uri), TimeSpan.FromSeconds(20));
        var revision = navigation.Uri.Split('/').Last();
        var edit = QuickSetupWizardTests.RenderAsAdmin<CollectionEdit>(editContext, scope.ServiceProvider, p => p.Add(c => c.DesignCollectionUUID, revision));
        // The message display is offered for editing by name.
        edit.WaitForAssertion(() => Assert.Contains("Entrance", edit.Markup), TimeSpan.FromSeconds(20));
        // The pages are left before the message is added, as a person moving on would.
        listContext.Dispose(); detailContext.Dispose(); editContext.Dispose();

        var design = await editor.GetDesignAsync(revision);
        var messages = design.Controls.Single(c => c.ControlType == ControlTypesV2.Slides);
        // The slide list's dialogs on bUnit's dialog service, as the host registers the factory.
        slidesContext.Services.AddScoped<IMessageDialogFactory>(bunit => new MessageDialogFactory(
            scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.ENETv2.IENETServiceV2>(), bunit.GetRequiredService<IDialogService>(), editor));
        var slides = QuickSetupWizardTests.RenderAsAdmin<CollectionSlides>(slidesContext, scope.ServiceProvider, p => p
            .Add(c => c.Design, design).Add(c => c.DesignControlCompositeKey, messages).Add(c => c.ShowScheduledMessages, true));
        slides.WaitForAssertion(() => slides.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Add New Scheduled Message").Click(), TimeSpan.FromSeconds(20));
        slides.WaitForAssertion(() => slides.Find("fluent-dialog:not([hidden]) fluent-switch").TriggerEvent("onswitchcheckedchange", new CheckboxChangeEventArgs { Checked = true }), TimeSpan.FromSeconds(10));
        slides.WaitForAssertion(() => slides.FindAll("fluent-dialog:not([hidden]) fluent-text-field").Single().Change("Welcome"), TimeSpan.FromSeconds(10));
        slides.FindAll("fluent-dialog:not([hidden]) fluent-button").First(b => b.TextContent.Trim() == "Ok").Click();

        // The dialog closes once the message is appended and its picture uploaded to it.
        slides.WaitForAssertion(() => Assert.Empty(slides.FindAll("fluent-dialog:not([hidden])")), TimeSpan.FromSeconds(20));
        var added = await editor.GetScheduledMessagesAsync((await editor.GetDesignAsync(revision)).Controls.Single(c => c.ControlType == ControlTypesV2.Slides));
        Assert.Equal(2, added.Length);
        // The solid colour slide keeps its picture.
        Assert.Equal("~Welcome.png", added[1].Media?.MediaPath);
    }

    [Fact]
    public async Task Renamed_media_moves_its_file_and_every_reference_follows_it()
    {
        var libraries = factory.Services.GetRequiredService<IDesignCollectionServiceV2>();
        var editor = factory.Services.GetRequiredService<IDesignCollectionEditorServiceV2>();
        var revision = await libraries.CopyDesignAsync(await ImportLobbyAsync(libraries));
        var messages = (await editor.GetDesignAsync(revision.DesignCollectionUUID)).Controls.Single(c => c.ControlType == ControlTypesV2.Message);

        // As the rename dialog and the paint tool's save rename a picture.
        var (_, count) = await editor.RenameContentAsync(messages, "~bg.png", "~lobby.png");

        using var export = new ZipArchive((await libraries.DownloadDesignCollectionAsZipAsync(revision.DesignCollectionUUID)).Stream);
        var clt = new StreamReader(export.Entries.Single(e => e.Name.EndsWith(".clt")).Open(), Encoding.Latin1).ReadToEnd();
        Assert.Equal(2, count);
        Assert.Contains(export.Entries, e => e.Name == "lobby.png");
        Assert.DoesNotContain(export.Entries, e => e.Name == "bg.png");
        Assert.Contains("BackgroundFileName=~lobby.png", clt);
        Assert.Contains("TMessage1-Text0=\"~lobby.png\"", clt);
    }

    [Fact]
    public async Task A_library_with_a_stream_message_imports_and_its_stream_address_is_changed()
    {
        var libraries = factory.Services.GetRequiredService<IDesignCollectionServiceV2>();
        var editor = factory.Services.GetRequiredService<IDesignCollectionEditorServiceV2>();
        var imported = await ImportLobbyAsync(libraries, "Camera", """
            TMessage2-Font=Tahoma,16,$00FFFFFF,0
            TMessage2-Text0="~StreamingVideo"
            TMessage2-Text1="rtsp://lobby-camera/live"

            """);
        var revision = await libraries.CopyDesignAsync(imported);
        var messages = (await editor.GetDesignAsync(revision.DesignCollectionUUID)).Controls.Single(c => c.ControlType == ControlTypesV2.Message);
        // As the slide list and the stream's details page read it.
        var listed = (await editor.GetScheduledMessagesAsync(messages)).Single(m => m.DisplayElementType == DisplayElementTypes.Stream);
        var stream = await editor.GetScheduledMessageAsync(listed);

        // As the Edit Stream dialog saves a new address.
        var edited = await editor.UpdateScheduledMessageAsync(stream, m => m.Media = new() { Placeholder = stream.Media!.MediaPath, Parameters = ["rtmp://lobby-camera/live2"] });

        Assert.Equal(["rtsp://lobby-camera/live"], stream.Media!.MediaParameters);
        Assert.Equal(["rtmp://lobby-camera/live2"], (await editor.GetScheduledMessagesAsync(edited)).Single(m => m.DisplayElementType == DisplayElementTypes.Stream).Media!.MediaParameters);
    }
}
