using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.ControlPanel.Abstractions;
using ZALNOTOR.ControlPanel.Concrete;
using ZALNOTOR.ControlPanel.UI.Components;
using ZenroRo.Core.Tools.Abstractions.Versions;
using ZenroRo.Core.Tools.Versions;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete;
using ZenroRo.Identity.Concrete.Data;
using ZenroRo.IPC.Abstractions;
using ZenroRo.IPC.Concrete;

var builder = WebApplication.CreateBuilder(args);
// The wwwroot files and the framework's scripts are served from the build output in every
// environment, not only in Development.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();

builder.Services.AddSingleton<IAppVersionService>(new AppVersionService(typeof(Program).Assembly));
builder.Services.AddControlPanelServices(builder.Configuration);
builder.Services.AddSingleton<IIPCSender, IPCSender>();
builder.Services.AddScoped<IIdentityControl, IdentityControl>();

// The same data folder as the ECM host, so backups, restores and resets work on its files.
builder.Services.Configure<PersistenceServiceOptions>(builder.Configuration.GetSection(nameof(PersistenceServiceOptions)));
builder.Services.AddSingleton<IPersistenceService, PersistenceService>();
builder.Services.AddDbContext<ApplicationDbContext>((sp, options) =>
    options.UseSqlite($"Data Source={sp.GetRequiredService<IPersistenceService>().GetSecurityDBPath()}"));
builder.Services.AddDbContextFactory<DeviceModelContext>((sp, options) =>
    options.UseSqlite($"Data Source={sp.GetRequiredService<IPersistenceService>().GetDeviceModelDBPath()}"));
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>();
builder.Services.AddScoped<IIdentityInformationControlPanelServiceV2, IdentityInformationControlPanelServiceV2>();

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();

/// <summary>
/// The ECM Control Panel program; public so that tests can start it through WebApplicationFactory.
/// </summary>
public partial class Program;
