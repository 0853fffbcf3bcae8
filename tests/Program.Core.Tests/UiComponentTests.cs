using System.Security.Claims;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components.Information;
using ZenroRo.FluentUI.Common;
using ZenroRo.FluentUI.Common.Concrete;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.FluentUI.Common.LocalStorage.Abstractions;

namespace Program.Core.Tests;

/// <summary>
/// The shared Fluent parts with the services the host registers: the secure button under the ECM's
/// policies, and grid column layouts kept in the browser's local storage.
/// </summary>
public class UiComponentTests : IDisposable
{
    private readonly BunitContext context = new();

    public UiComponentTests()
    {
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddFluentUIComponents();
        context.Services.AddAuthorizationCore(options => options.AddCustomPolicies());
        // In place of bUnit's placeholders: the framework's own policy check, as the host has it.
        context.Services.AddSingleton<IAuthorizationPolicyProvider, DefaultAuthorizationPolicyProvider>();
        context.Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        context.Services.AddBlazoredLocalStorage();
        context.Services.AddScoped<ILocalStorageServiceV2, LocalStorageServerProvider>();
        context.Services.AddScoped<IColumnLayoutManagerFactory, ColumnLayoutManagerFactory>();
    }

    public void Dispose() => context.Dispose();

    [Fact]
    public void A_secure_button_is_locked_for_a_user_without_its_policy_and_open_to_one_with_it()
    {
        bool IsLocked(string role)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "someone"), new Claim(ClaimTypes.Role, role)], "test"));
            var button = context.Render<CascadingValue<Task<AuthenticationState>>>(cascade => cascade
                .Add(c => c.Value, Task.FromResult(new AuthenticationState(user)))
                .AddChildContent<FluentSecureButton>(b => b.Add(x => x.Policy, "Admin").AddChildContent("Reboot")));
            return button.Find("fluent-button").HasAttribute("disabled");
        }

        Assert.True(IsLocked("Maintenance"));
        Assert.False(IsLocked("Admin"));
    }

    [Fact]
    public void The_main_menu_shows_an_entry_only_to_a_user_whose_role_meets_its_policy()
    {
        string[] MenuFor(string role)
        {
            var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "someone"), new Claim(ClaimTypes.Role, role)], "test"));
            var menu = new ZALNOTOR.UI.Pages.Shared.ECMNavProvider(new ZALNOTOR.UI.Pages.Pages.EliteNavigationServiceProviderFromPages());
            var items = context.Render<CascadingValue<Task<AuthenticationState>>>(cascade => cascade
                .Add(c => c.Value, Task.FromResult(new AuthenticationState(user)))
                .AddChildContent<FluentNavMenu>(m => m.AddChildContent(b =>
                {
                    foreach (var item in menu.NavMenuItems)
                    {
                        b.OpenComponent<ZALNOTOR.UI.Pages.Shared.ECMNavMenuItem>(0);
                        b.AddComponentParameter(1, "Value", item);
                        b.CloseComponent();
                    }
                })));
            return items.FindAll(".positioning-region").Select(e => e.TextContent.Trim()).ToArray();
        }

        var maintenance = MenuFor("Maintenance");
        var admin = MenuFor("Admin");

        Assert.Contains("Update Hardware", maintenance);
        Assert.DoesNotContain("Users", maintenance);
        Assert.Contains("Users", admin);
    }

    [Fact]
    public async Task A_saved_column_layout_is_read_back_by_the_next_grid()
    {
        string? stored = null;
        context.JSInterop.SetupVoid("localStorage.setItem", call => { stored = (string)call.Arguments[1]!; return true; }).SetVoidResult();
        var factory = context.Services.GetRequiredService<IColumnLayoutManagerFactory>();
        ColumnDTO[] columns = [new() { ColumnName = "Name", Visible = true }, new() { ColumnName = "Address", Visible = true }];

        var first = factory.Create("devices", columns);
        await first.LoadStateAsync(default);
        first.UpdateColumnOrder([new() { ColumnName = "Address", Visible = false }, new() { ColumnName = "Name", Visible = true }]);
        await first.SaveStateAsync(default);
        context.JSInterop.Setup<string>("localStorage.getItem", _ => true).SetResult(stored!);
        var next = factory.Create("devices", columns);
        await next.LoadStateAsync(default);

        Assert.Equal([("Address", false), ("Name", true)], next.GetColumns().Select(c => (c.ColumnName, c.Visible)));
    }
}
