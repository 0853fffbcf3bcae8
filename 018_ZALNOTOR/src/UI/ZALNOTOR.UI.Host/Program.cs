using Microsoft.FluentUI.AspNetCore.Components;
using ZALNOTOR.UI.Host;
using ZALNOTOR.UI.Host.Components;
using ZenroRo.Core.Tools.Abstractions.Versions;
using ZenroRo.Core.Tools.Versions;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<TelemetryOptions>(builder.Configuration.GetSection(nameof(TelemetryOptions)));
builder.Services.AddSingleton<IAppVersionService>(new AppVersionService(typeof(Program).Assembly));

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();
builder.Services.AddControllersWithViews();

var app = builder.Build();

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error", createScopeForErrors: true);
}

app.UseStaticFiles();
app.UseAntiforgery();

app.MapControllers();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(ZALNOTOR.UI.Pages.Components.UIApp).Assembly);

app.Run();

/// <summary>
/// The ECM host program; public so that tests can start it through WebApplicationFactory.
/// </summary>
public partial class Program;
