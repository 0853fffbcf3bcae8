using System.Text.RegularExpressions;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ZALNOTOR.UI.Host.Tests;

/// <summary>
/// The ECM host as Program.cs wires it, with its data folder in a temporary directory.
/// </summary>
public class EcmHostFactory : WebApplicationFactory<Program>
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("ecm-host").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("PersistenceServiceOptions:BasePath", DataFolder);
        // As the README's start command runs it.
        builder.UseEnvironment("Production");
    }

    /// <summary>
    /// Program.cs's app.Run() stops the host itself once its lifetime stops; that stop ends before
    /// the base class stops the host again, so the two never run at once.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        var lifetime = Services.GetRequiredService<IHostApplicationLifetime>();
        var stopped = new TaskCompletionSource();
        using (lifetime.ApplicationStopped.Register(() => stopped.TrySetResult()))
        {
            lifetime.StopApplication();
            await stopped.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }
        await base.DisposeAsync();
    }
}

/// <summary>
/// One ECM host for all tests, as in the program: Hangfire keeps its storage in a process-wide
/// static, which a second host would take over and then dispose.
/// </summary>
[CollectionDefinition("ECM host")]
public class EcmHostCollection : ICollectionFixture<EcmHostFactory>;

/// <summary>
/// Starts the ECM host and checks the page shell and the sign-in.
/// </summary>
[Collection("ECM host")]
public class HostStartTests
{
    private readonly EcmHostFactory factory;

    public HostStartTests(EcmHostFactory factory) => this.factory = factory;

    [Fact]
    public async Task Root_answers_with_the_app_shell()
    {
        using var client = factory.CreateClient();

        var response = await client.GetAsync("/");

        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        var html = await response.Content.ReadAsStringAsync();
        Assert.Contains("_framework/blazor.web.js", html);
        foreach (var script in new[]
        {
            "_framework/blazor.web.js", "lib/Sortable/Sortable.min.js", "favicon.ico",
            "_content/ZALNOTOR.UI.Components/css/site.css", "_content/ZALNOTOR.UI.Pages/css/site.css",
            "_content/ZALNOTOR.UI.Pages/Shared/ECMMainLayout.razor.js", "_content/ZALNOTOR.UI.Pages/js/CacheStorageAccessor.js",
            "_content/ZALNOTOR.UI.Components/Components/Misc/ClipboardService.razor.js",
            "_content/ZALNOTOR.UI.Components/Components/Misc/InitializeTimeZone.razor.js",
            "_content/ZenroRo.FluentUI.Common/ZenroRo.FluentUI.Common.lib.module.js",
        })
        {
            Assert.Equal(System.Net.HttpStatusCode.OK, (await client.GetAsync(script)).StatusCode);
        }
    }

    [Fact]
    public async Task The_paint_tool_page_and_the_module_its_component_imports_are_served()
    {
        using var client = factory.CreateClient();

        var page = await client.GetStringAsync("/_content/ZenroRo.Web.Tools.Paint/paint.html");
        var module = await client.GetStringAsync("/_content/ZenroRo.Web.Tools.Paint/PaintComponent.razor.js");

        Assert.Contains("<canvas", page);
        foreach (var export in new[] { "open_image", "update_image", "save_image", "save_json", "getByteChucks" })
        {
            Assert.Contains("export function " + export, module.Replace("export async function", "export function"));
        }
    }

    [Fact]
    public async Task The_help_topics_and_the_documents_the_help_pages_load_are_served()
    {
        using var client = factory.CreateClient();

        var topics = System.Text.Json.JsonDocument.Parse(await client.GetStringAsync("/_content/ZALNOTOR.UI.Pages/PageSettings.json"));

        Assert.Contains(topics.RootElement.GetProperty("*").GetProperty("Topics").EnumerateArray(), t => t.GetProperty("Href").GetString() == "ECM/Docs/WhatsNew");
        foreach (var document in new[] { "UserGuide", "WhatsNew", "SupportInfo", "ElitePlusInfo" })
        {
            Assert.StartsWith("# ", await client.GetStringAsync($"/_content/ZALNOTOR.UI.Pages/docs/{document}.md"));
        }
    }

    [Fact]
    public async Task The_default_admin_signs_in_and_is_sent_to_change_its_password_and_a_wrong_password_is_refused()
    {
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var wrong = await SignInAsync(client, "Admin@ecm.local", "not-the-password");
        var response = await SignInAsync(client, "Admin@ecm.local", "admin");

        Assert.Equal(System.Net.HttpStatusCode.OK, wrong.StatusCode);
        Assert.Contains("Invalid login attempt", await wrong.Content.ReadAsStringAsync());
        Assert.Equal(System.Net.HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/Account/Manage/ChangePassword", response.Headers.Location!.AbsolutePath);
        Assert.True(File.Exists(Path.Combine(factory.DataFolder, "Security.db")));
    }

    [Fact]
    public async Task The_endpoint_list_names_the_display_endpoints()
    {
        using var client = factory.CreateClient();

        var endpoints = await client.GetStringAsync("/-/info/endpoints");

        foreach (var route in new[] { "/api/display/render/text", "/api/display/device/screenshot/{uuid}", "/api/display/design/media/{mediauuid}" })
        {
            Assert.Contains(route, endpoints);
        }
    }

    [Fact]
    public async Task A_user_is_created_with_a_role_signs_in_and_is_locked_out_and_removed()
    {
        using var scope = factory.Services.CreateScope();
        var users = UsersAsAdmin(scope);
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var user = await users.CreateUserAsync("maintainer@ecm.local", "maintainer@ecm.local", default, "Maint-Passw0rd!");
        await users.AddRoleAsync(user.Id, "Maintenance");
        var withRole = await users.GetIdentityUserOrDefaultAsync(user.Id);
        var renamed = await users.UpdateUserAsyncA(user.Id, u => u.PhoneNumber = "555-0100");
        var signedIn = await SignInAsync(client, "maintainer@ecm.local", "Maint-Passw0rd!");
        await users.ToggleUserLockAsync(user.Id, true);
        var locked = await SignInAsync(client, "maintainer@ecm.local", "Maint-Passw0rd!");
        await users.DeleteUserAsync(user.Id);

        Assert.Equal(["Maintenance"], withRole!.Roles);
        Assert.Equal("555-0100", renamed.PhoneNumber);
        Assert.Equal(System.Net.HttpStatusCode.Redirect, signedIn.StatusCode);
        Assert.DoesNotContain("Login", signedIn.Headers.Location?.OriginalString);
        Assert.Contains("Lockout", locked.Headers.Location?.OriginalString);
        Assert.DoesNotContain(await users.GetIdentityUsersAsync(), u => u.Id == user.Id);
    }

    [Fact]
    public async Task A_user_whose_password_an_admin_reset_is_still_locked_out_by_wrong_passwords()
    {
        using var scope = factory.Services.CreateScope();
        var users = UsersAsAdmin(scope);
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var user = await users.CreateUserAsync("reception@ecm.local", "reception@ecm.local", default, "Recep-Passw0rd!");
        await users.UpdateUserPasswordAsync(user.Id, "Reset-Passw0rd!");
        for (var attempt = 0; attempt < 5; attempt++)
        {
            await SignInAsync(client, "reception@ecm.local", "Wrong-Passw0rd!");
        }
        var afterWrongPasswords = await SignInAsync(client, "reception@ecm.local", "Reset-Passw0rd!");
        await users.DeleteUserAsync(user.Id);

        Assert.Contains("Lockout", afterWrongPasswords.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task The_add_user_dialog_refuses_an_e_mail_that_another_user_has_and_stays_open()
    {
        using var scope = factory.Services.CreateScope();
        var users = UsersAsAdmin(scope);
        var taken = await users.CreateUserAsync("frontdesk", "frontdesk@ecm.local", default, "Front-Passw0rd!");
        using BunitContext context = new();
        // The list's dialogs on bUnit's dialog service, as the host registers the factory.
        context.Services.AddScoped<ZALNOTOR.UI.Components.Components.Users.Dialogs.IUserDialogFactory>(bunit =>
            new ZALNOTOR.UI.Components.Components.Users.Dialogs.UserDialogFactory(users, bunit.GetRequiredService<Microsoft.FluentUI.AspNetCore.Components.IDialogService>()));
        var list = QuickSetupWizardTests.RenderAsAdmin<ZALNOTOR.UI.Components.Components.Users.UserListComponent>(context, scope.ServiceProvider);
        const string Dialog = "fluent-dialog:not([hidden])";

        list.WaitForAssertion(() => list.FindAll("fluent-button").First(b => b.TextContent.Trim() == "Create User").Click(), TimeSpan.FromSeconds(20));
        list.WaitForAssertion(() => Assert.Equal(5, list.FindAll(Dialog + " fluent-text-field").Count), TimeSpan.FromSeconds(10));
        string[] typed = ["frontdesk2", "", "frontdesk@ecm.local", "Front-Passw0rd!", "Front-Passw0rd!"];
        for (var field = 0; field < typed.Length; field++)
            list.FindAll(Dialog + " fluent-text-field")[field].Change(typed[field]);
        list.FindAll(Dialog + " fluent-button").First(b => b.TextContent.Trim() == "Create").Click();

        list.WaitForAssertion(() => Assert.Contains("User with email frontdesk@ecm.local already exists.", list.Find(Dialog).TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("Create User", list.Markup);
        Assert.Equal([taken.Id], (await users.GetIdentityUsersAsync()).Where(u => u.Email == "frontdesk@ecm.local").Select(u => u.Id));
    }

    /// <summary>The users service as on the users screen, where the signed-in admin's circuit supplies the sign-in state.</summary>
    private static ZenroRo.Elite.TotalClient.Abstractions.Identity.IIdentityInformationService UsersAsAdmin(IServiceScope scope)
    {
        var admin = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity([new(System.Security.Claims.ClaimTypes.Role, "Admin")], "test"));
        ((Microsoft.AspNetCore.Components.Authorization.IHostEnvironmentAuthenticationStateProvider)scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>())
            .SetAuthenticationState(Task.FromResult(new Microsoft.AspNetCore.Components.Authorization.AuthenticationState(admin)));
        return scope.ServiceProvider.GetRequiredService<ZenroRo.Elite.TotalClient.Abstractions.Identity.IIdentityInformationService>();
    }

    private static async Task<HttpResponseMessage> SignInAsync(HttpClient client, string email, string password)
    {
        var page = await client.GetStringAsync("/Account/Login");
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]+)\"").Groups[1].Value;
        var formName = Regex.Match(page, "name=\"_handler\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = token,
            ["_handler"] = formName,
            ["Input.Email"] = email,
            ["Input.Password"] = password,
        }));
    }
}
