using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using ZALNOTOR.ControlPanel.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete.Data;
using ZenroRo.IPC.Abstractions;
using ZenroRo.IPC.Concrete;

namespace ZALNOTOR.ControlPanel.Tests;

/// <summary>
/// The control panel program over its own ECM data folder.
/// </summary>
public class ControlPanelFactory : WebApplicationFactory<Program>
{
    public string DataFolder { get; } = Directory.CreateTempSubdirectory("ecm-control-panel").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("PersistenceServiceOptions:BasePath", DataFolder);
}

/// <summary>
/// Backup, restore and the resets through the control panel's services, on databases and staging
/// folders as the ECM host leaves them; and the host's shutdown pipe.
/// </summary>
public class ControlPanelTests
{
    private const string Staged = "lobby.zip";

    /// <summary>Both databases migrated and the default admin seeded, as the ECM host does at start.</summary>
    private static async Task<IServiceScope> StartEcmDataAsync(ControlPanelFactory factory)
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.Migrate();
        await using (var devices = await scope.ServiceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>().CreateDbContextAsync())
            devices.Database.Migrate();
        await scope.ServiceProvider.GetRequiredService<IIdentityInformationControlPanelServiceV2>().TryAndCreateDefaultAllRolesAndUsersAsync(default);
        var staging = Directory.CreateDirectory(scope.ServiceProvider.GetRequiredService<IPersistenceService>().GetCollectionStagingPath());
        await File.WriteAllTextAsync(Path.Combine(staging.FullName, Staged), "design");
        return scope;
    }

    private static async Task AddNetworkRangeAsync(IServiceProvider services, string name)
    {
        await using var devices = await services.GetRequiredService<IDbContextFactory<DeviceModelContext>>().CreateDbContextAsync();
        devices.NetworkRanges.Add(new NetworkRangeDALV2 { NetworkRangeName = name });
        await devices.SaveChangesAsync();
    }

    private static async Task<string[]> NetworkRangesAsync(IServiceProvider services)
    {
        SqliteConnection.ClearAllPools();
        await using var devices = await services.GetRequiredService<IDbContextFactory<DeviceModelContext>>().CreateDbContextAsync();
        return await devices.NetworkRanges.Select(r => r.NetworkRangeName).ToArrayAsync();
    }

    private static Task<ApplicationUser?> FindUserAsync(IServiceProvider services, string name)
    {
        using var scope = services.CreateScope();
        return scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByNameAsync(name);
    }

    [Fact]
    public async Task A_restored_backup_brings_back_both_databases_and_the_staged_designs()
    {
        using var factory = new ControlPanelFactory();
        using var scope = await StartEcmDataAsync(factory);
        var control = scope.ServiceProvider.GetRequiredService<IIdentityControl>();
        var staged = Path.Combine(scope.ServiceProvider.GetRequiredService<IPersistenceService>().GetCollectionStagingPath(), Staged);
        await AddNetworkRangeAsync(factory.Services, "Before the backup");

        var backup = new MemoryStream();
        using (var download = await control.BackupSystemAsync(default))
            await download.CopyToAsync(backup);
        await AddNetworkRangeAsync(factory.Services, "After the backup");
        await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(new ApplicationUser { UserName = "later@ecm.local", Email = "later@ecm.local" });
        File.Delete(staged);
        // These writes stand for the ECM host's, whose connections are gone once it is stopped.
        SqliteConnection.ClearAllPools();
        backup.Position = 0;
        await control.RestoreFromBackupAsync(backup, default);

        Assert.Equal(["Before the backup"], await NetworkRangesAsync(factory.Services));
        Assert.Null(await FindUserAsync(factory.Services, "later@ecm.local"));
        Assert.Equal("design", await File.ReadAllTextAsync(staged));
        // A file that is not a backup is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => control.RestoreFromBackupAsync(new MemoryStream("not a backup"u8.ToArray()), default));
        Assert.Equal(["Before the backup"], await NetworkRangesAsync(factory.Services));
    }

    [Fact]
    public async Task The_resets_empty_the_content_restore_the_admin_and_rebuild_the_security_database()
    {
        using var factory = new ControlPanelFactory();
        using var scope = await StartEcmDataAsync(factory);
        var control = scope.ServiceProvider.GetRequiredService<IIdentityControl>();
        var (email, password, _) = control.GetAdminInformation();
        var staged = Path.Combine(scope.ServiceProvider.GetRequiredService<IPersistenceService>().GetCollectionStagingPath(), Staged);
        await AddNetworkRangeAsync(factory.Services, "Lobby");
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var admin = (await users.FindByNameAsync(email!))!;
        await users.ChangePasswordAsync(admin, password!, "Chang3d-Passw0rd!");
        await users.CreateAsync(new ApplicationUser { UserName = "other@ecm.local", Email = "other@ecm.local" });

        await control.ResetContentManagerAsync(default);
        var rangesAfterContentReset = await NetworkRangesAsync(factory.Services);
        await control.ResetCreateAdminAsync(default);
        var restoredAdmin = (await FindUserAsync(factory.Services, email!))!;
        await control.ResetAndCreateSecurityDBAsync(default);

        Assert.Empty(rangesAfterContentReset);
        Assert.False(File.Exists(staged));
        using var check = factory.Services.CreateScope();
        Assert.True(await check.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().CheckPasswordAsync(restoredAdmin, password!));
        Assert.Null(await FindUserAsync(factory.Services, "other@ecm.local"));
        Assert.NotNull(await FindUserAsync(factory.Services, email!));
    }

    [Fact]
    public async Task The_shutdown_message_on_the_pipe_stops_a_listening_host()
    {
        var pipe = PipeNames.ShutdownPipeName + "-" + Guid.NewGuid().ToString("N")[..8];
        using var host = Host.CreateDefaultBuilder().ConfigureServices(s => s.AddSingleton<IIPCListener, IPCListener>()).Build();
        await host.StartAsync();
        // As the ECM host does at start, on its own pipe name.
        _ = host.Services.GetRequiredService<IIPCListener>().StartListeningAsync(pipe);

        new IPCSender(NullLogger<IPCSender>.Instance).SendShutdown(pipe);

        await host.WaitForShutdownAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
        Assert.True(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopped.IsCancellationRequested);
    }
}
