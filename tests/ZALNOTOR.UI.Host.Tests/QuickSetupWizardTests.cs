using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Blazored.LocalStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using ZenroRo.FluentUI.Common.Concrete;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.FluentUI.Common.LocalStorage.Abstractions;
using ZALNOTOR.UI.Components.Components.Collections;
using ZALNOTOR.UI.Components.Components.QuickSetupWizard;
using ZenroRo.Elite.TotalClient.Abstractions.DeviceV2;
using ZenroRo.Elite.TotalClient.Abstractions.ENETv2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.RemoteServicesV2;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The quick setup wizard as an admin walks it, on the ECM host's services: from the discovered
/// stand-in display to a registered display whose design is imported.
/// </summary>
[Collection("ECM host")]
public class QuickSetupWizardTests(EcmHostFactory factory) : IDisposable
{
    private readonly BunitContext context = new();

    public void Dispose() => context.Dispose();

    /// <summary>A component of the host as an admin sees it: the browser-side services on bUnit's renderer, the rest from the host.</summary>
    internal static IRenderedComponent<CascadingValue<Task<AuthenticationState>>> RenderAsAdmin<TComponent>(BunitContext context, IServiceProvider host, Action<ComponentParameterCollectionBuilder<TComponent>>? parameters = null)
        where TComponent : IComponent
    {
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton(host.GetRequiredService<IAuthorizationPolicyProvider>());
        context.Services.AddSingleton(host.GetRequiredService<IAuthorizationService>());
        context.Services.AddFluentUIComponents();
        context.Services.AddBlazoredLocalStorage();
        context.Services.AddScoped<ILocalStorageServiceV2, LocalStorageServerProvider>();
        context.Services.AddScoped<IColumnLayoutManagerFactory, ColumnLayoutManagerFactory>();
        context.Services.AddScoped<ZALNOTOR.UI.Components.CEGlobalState>();
        context.Services.AddFallbackServiceProvider(host);
        var admin = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "Admin@ecm.local"), new Claim(ClaimTypes.Role, "Admin")], "test"));
        return context.Render<CascadingValue<Task<AuthenticationState>>>(cascade => cascade
            .Add(c => c.Value, Task.FromResult(new AuthenticationState(admin)))
            .AddChildContent<FluentMenuProvider>()
            .AddChildContent<FluentDialogProvider>()
            .AddChildContent<TComponent>(parameters));
    }

    [Fact]
    public async Task The_wizard_takes_a_discovered_display_to_a_registered_one_with_its_design()
    {
        using var scope = factory.Services.CreateScope();
        var devices = scope.ServiceProvider.GetRequiredService<IDeviceServiceV2>();
        var enets = scope.ServiceProvider.GetRequiredService<IENETServiceV2>();
        var libraries = scope.ServiceProvider.GetRequiredService<IDesignCollectionServiceV2>();
        // The display shows a design of its own: one published to it, that the ECM then forgets.
        var (standIn, _) = await DisplayDeviceTests.RegisterStandInAsync(scope.ServiceProvider);
        var shown = await DesignLibraryTests.ImportLobbyAsync(libraries, $"Lobby {Guid.NewGuid():N}");
        await scope.ServiceProvider.GetRequiredService<IRemoteServiceV2>().PublishDesignCollectionToDevicesAsync2(standIn, shown.DesignCollectionUUID, _ => Task.CompletedTask, TimeSpan.FromSeconds(60));
        // A first setup: the stand-in display, its ENET and its design are not known yet.
        await devices.RemoveDevicesAsync((await devices.GetDevicesAsync()).Select(d => d.DeviceUUID).ToArray());
        await enets.RemoveENETsAsync((await enets.GetENETsAsync()).Select(e => e.ENETUUID).ToArray());
        await libraries.RemoveDesignCollectionsAsync([shown.DesignCollectionUUID]);
        var wizard = RenderAsAdmin<QuickSetupFluentWizard>(context, scope.ServiceProvider);
        void Next() => wizard.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Next").Click();

        Next();
        wizard.WaitForAssertion(() => Assert.Contains("StandIn", wizard.Markup), TimeSpan.FromSeconds(30));
        wizard.FindAll("tr").First(r => r.TextContent.Contains("StandIn")).QuerySelector("td")!.Click();
        wizard.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Import").Click();
        for (var wait = 0; (await devices.GetDevicesAsync()).Length == 0 && wait < 60; wait++)
            await Task.Delay(500);
        Next();
        Next();
        Next();
        // Start Import acts on the rows loaded so far, so the display's row (its Import button) comes first.
        wizard.WaitForAssertion(() => Assert.Contains(wizard.FindComponent<DesignImportResults>().FindAll("fluent-button"), b => b.TextContent.Trim() == "Import"), TimeSpan.FromSeconds(30));
        wizard.FindAll("fluent-button").Single(b => b.TextContent.Trim() == "Start Import").Click();
        wizard.WaitForAssertion(() => Assert.Contains("Import Successful!", wizard.Markup), TimeSpan.FromSeconds(60));
        Next();

        wizard.WaitForAssertion(() => Assert.Contains("Added 1 new devices", wizard.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Added 1 new designs", wizard.Markup);
    }
}
