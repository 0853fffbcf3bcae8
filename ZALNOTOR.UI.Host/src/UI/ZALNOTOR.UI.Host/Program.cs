using Blazored.LocalStorage;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Components;
using ZALNOTOR.UI.Components.Information;
using ZALNOTOR.UI.Pages.Information;
using ZALNOTOR.UI.Pages.Pages;
using ZALNOTOR.UI.Pages.Shared;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZALNOTOR.UI.Host;
using ZALNOTOR.UI.Host.Components;
using ZALNOTOR.UI.Host.Components.Account;
using ZALNOTOR.UI.Host.Data;
using ZenroRo.Core.Tools.Abstractions.Versions;
using ZenroRo.Core.Tools.Versions;
using ZenroRo.Elite.Jobs;
using ZenroRo.Elite.Jobs.NetworkJobs;
using ZenroRo.Elite.Jobs.Service;
using ZenroRo.Elite.TotalClient;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Elite.TotalClient.Abstractions.Identity;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.FluentUI.Common.DataGrid.ColumnLayouts;
using ZenroRo.FluentUI.Common.LocalStorage.Abstractions;
using ZenroRo.FluentUI.Common.Concrete;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete;
using ZenroRo.Identity.Concrete.Data;
using ZenroRo.IPC.Abstractions;
using ZenroRo.IPC.Concrete;

var builder = WebApplication.CreateBuilder(args);
// The parts' wwwroot files and the framework's scripts are served from the build output in every
// environment, not only in Development.
builder.WebHost.UseStaticWebAssets();

builder.Logging.AddECMMemoryLogger();
builder.AddECMUISettings();
builder.Services.Configure<TelemetryOptions>(builder.Configuration.GetSection(nameof(TelemetryOptions)));
builder.Services.AddSingleton<IAppVersionService>(new AppVersionService(typeof(Program).Assembly));

// The ECM's services: device model (in the data folder shared with the control panel), devices,
// design libraries, discovery and the rest.
builder.Services.AddHttpClient();
builder.Services.AddEliteServicesV2(builder.Configuration);

// Background jobs; the activator creates each job class from the services.
builder.Services.AddEliteBackgroundJobService(builder.Configuration);
builder.Services.AddTransient<Weather>();
builder.Services.AddTransient<Stocks>();
builder.Services.AddTransient<News>();
builder.Services.AddTransient<ScreenShots>();
builder.Services.AddTransient<UpdatePingPongJobs>();
builder.Services.AddTransient<UpdateDateTimeJobs>();
builder.Services.AddTransient<RestartHardwareJobs>();
builder.Services.AddTransient<RestartSoftwareJobs>();
builder.Services.AddTransient<ImportDesignCollectionsFromDevicesJobs>();
builder.Services.AddTransient<ScanJobBackgoundTask>();

// The pages' services: dialog factories, version check, global state, navigation, static assets.
builder.Services.AddECMServerServices(builder.Configuration);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();
builder.Services.AddControllersWithViews();
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddScoped<ILocalStorageServiceV2, LocalStorageServerProvider>();
builder.Services.AddScoped<IColumnLayoutManagerFactory, ColumnLayoutManagerFactory>();

// Sign-in: ASP.NET Identity over the security database, with cookies.
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddScoped<IdentityUserAccessor>();
builder.Services.AddScoped<IdentityRedirectManager>();
builder.Services.AddAuthentication(IdentityConstants.ApplicationScheme)
    .AddIdentityCookies();
builder.Services.ConfigureApplicationCookie(options =>
{
    options.LoginPath = "/Account/Login";
    options.AccessDeniedPath = "/Account/AccessDenied";
});
builder.Services.AddDbContext<ApplicationDbContext>((sp, options) =>
    options.UseSqlite($"Data Source={sp.GetRequiredService<IPersistenceService>().GetSecurityDBPath()}"));
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddSignInManager()
    .AddDefaultTokenProviders();
builder.Services.AddAuthorization(options => options.AddCustomPolicies());
builder.Services.AddSingleton<IdentityEventsService>();
builder.Services.AddSingleton<IIdentityEventsService>(sp => sp.GetRequiredService<IdentityEventsService>());
builder.Services.AddScoped<IIdentityInformationService, IdentityInformationService>();
builder.Services.AddScoped<IIdentityInformationControlPanelServiceV2, IdentityInformationControlPanelServiceV2>();

// The control panel asks the host to shut down through this pipe.
builder.Services.AddSingleton<IIPCListener, IPCListener>();

var app = builder.Build();

app.Services.GetRequiredService<IPersistenceService>().InitializeDirectories();
using (var deviceModel = app.Services.GetRequiredService<IDbContextFactory<DeviceModelContext>>().CreateDbContext())
{
    deviceModel.Database.Migrate();
    // The default groups, subscriptions and network range of a new database.
    await deviceModel.SeedDatabaseAsync(app.Services);
    await deviceModel.SaveChangesAsync();
}
using (var scope = app.Services.CreateScope())
{
    await scope.ServiceProvider.GetRequiredService<IIdentityInformationControlPanelServiceV2>()
        .TryAndCreateDefaultAllRolesAndUsersAsync(CancellationToken.None);
}
_ = app.Services.GetRequiredService<IIPCListener>().StartListeningAsync(PipeNames.ShutdownPipeName);
app.Services.AddEliteBackgroundJobActivator();
app.Lifetime.AddEliteBackgroundJobLifetimeEvents(app.Services);

app.UseStaticFiles();
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

// Hangfire dashboards: /backgroundjobadmin for administrators, /backgroundjobmonitor to read.
app.UseEliteBackgroundJobDashboard(app.Services, options => options with
{
    RolesWrite = [WellKnownRoles.Admin],
    RolesRead = [],
});

app.MapControllers();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(ZALNOTOR.UI.Pages.Components.UIApp).Assembly);

// The user profile's sign-out form posts here.
app.MapPost("/Account/Logout", async (SignInManager<ApplicationUser> signInManager, [FromForm] string? returnUrl) =>
{
    await signInManager.SignOutAsync();
    return TypedResults.LocalRedirect($"~/{returnUrl?.TrimStart('/')}");
});

app.Run();

/// <summary>
/// The ECM host program; public so that tests can start it through WebApplicationFactory.
/// </summary>
public partial class Program;
