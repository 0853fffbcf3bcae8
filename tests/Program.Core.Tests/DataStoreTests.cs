using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZALNOTOR.UI.Components.Information;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Identity.Abstraction;
using ZenroRo.Identity.Concrete;
using ZenroRo.Identity.Concrete.Data;

namespace Program.Core.Tests;

/// <summary>
/// The device-model and identity databases as the ECM creates them on first start.
/// </summary>
public class DataStoreTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("db-test").FullName;

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }

    [Fact]
    public async Task A_new_device_model_migrates_and_keeps_devices_groups_and_enets()
    {
        var options = new DbContextOptionsBuilder<DeviceModelContext>().UseSqlite($"Data Source={Path.Combine(folder, "DeviceModel.db")}").Options;
        await using (var db = new DeviceModelContext(options))
        {
            await db.Database.MigrateAsync();
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());

            var group = new DeviceGroupDALV2 { DeviceGroupUUID = "g1", DeviceGroupName = "Lobby", DeviceGroupCode = "L" };
            db.DeviceGroups.Add(group);
            db.DisplayDevices.Add(new DeviceDALV2
            {
                DeviceUUID = "d1", DeviceName = "Sign 1", DeviceCode = "S1", DeviceNotes = "", DeviceGroup = group,
                EnetDevice = new DisplayDeviceNetworkInfoDALV2 { IPAddress = "192.0.2.10", Port = 5121 },
                LocalNet = new DisplayDeviceNetworkInfoWithGatewayDALV2(),
                Resolution = new ResolutionValueTuple { Width = 1920, Height = 1080 },
                DeviceTags = ["north"],
            });
            db.ENETDevices.Add(new ENETDALV2 { ENETUUID = "e1", ENETIPAddress = "192.0.2.10", ENETOwner = "", ENETName = "ENET 1", ENETCode = "E1" });
            await db.SaveChangesAsync();
        }

        await using (var db = new DeviceModelContext(options))
        {
            var device = await db.DisplayDevices.Include(x => x.DeviceGroup).SingleAsync();
            Assert.Equal("Lobby", device.DeviceGroup!.DeviceGroupName);
            Assert.Equal((ushort)5121, device.EnetDevice!.Port);
            Assert.Equal(1080, device.Resolution!.Height);
            Assert.Equal(["north"], device.DeviceTags);
            Assert.Equal("ENET 1", (await db.ENETDevices.SingleAsync()).ENETName);
        }
    }

    [Fact]
    public async Task Seeding_creates_the_admin_and_every_role_the_policies_name()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddDbContext<ApplicationDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(folder, "Security.db")}"));
        services.AddIdentityCore<ApplicationUser>().AddRoles<IdentityRole>().AddEntityFrameworkStores<ApplicationDbContext>();
        services.AddScoped<IIdentityInformationControlPanelServiceV2, IdentityInformationControlPanelServiceV2>();
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();

        var seeding = scope.ServiceProvider.GetRequiredService<IIdentityInformationControlPanelServiceV2>();
        Assert.True(await seeding.TryAndCreateDefaultAllRolesAndUsersAsync(CancellationToken.None));
        // Seeding again finds everything in place.
        Assert.True(await seeding.TryAndCreateDefaultAllRolesAndUsersAsync(CancellationToken.None));

        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var (email, password, _) = seeding.GetAdminUser();
        var admin = await users.FindByNameAsync(email);
        Assert.NotNull(admin);
        Assert.True(await users.CheckPasswordAsync(admin, password));
        Assert.True(await users.IsInRoleAsync(admin, WellKnownRoles.Admin));
        Assert.True(seeding.IsDefaultUserPassword(email.ToUpperInvariant(), password));

        var policies = new AuthorizationOptions();
        policies.AddCustomPolicies();
        var policyMap = typeof(AuthorizationOptions).GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Select(x => x.GetValue(policies)).OfType<System.Collections.IDictionary>().Single();
        var roleNames = policyMap.Keys.Cast<string>().Where(x => x != "No Access")
            .SelectMany(x => policies.GetPolicy(x)!.Requirements.OfType<RolesAuthorizationRequirement>())
            .SelectMany(x => x.AllowedRoles).Distinct().ToList();
        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
        Assert.NotEmpty(roleNames);
        foreach (var role in roleNames)
        {
            Assert.True(await roles.RoleExistsAsync(role), $"role '{role}' is missing");
        }
    }

    [Fact]
    public void Schedule_periods_convert_to_the_design_file_form()
    {
        var period = new SchedulePeriodDTOV2
        {
            DaysOfWeek = [DayOfWeek.Sunday, DayOfWeek.Saturday],
            Duration = 15,
            StartDate = new DateTime(2025, 3, 1),
            StartTime = DateTime.MinValue.AddHours(8),
            Up = true,
        };

        var designer = period.AsDesignerDTO();

        Assert.Equal(ScheduleDays.Sunday | ScheduleDays.Saturday, designer.Days);
        Assert.Equal(TimeSpan.FromSeconds(15), designer.Duration);
        Assert.Equal(new DateOnly(2025, 3, 1), designer.StartDate);
        Assert.Null(designer.EndDate);
        Assert.Equal(new TimeOnly(8, 0), designer.StartTime);
        Assert.Equal(ValidDirections.Up, designer.ValidDirections);
    }

    [Fact]
    public void A_continuous_schedule_with_no_end_date_runs_its_first_day_to_the_end_of_the_day()
    {
        var schedule = new SimpleScheduleDefinitionMutable
        {
            StartDate = new DateTime(2025, 3, 1),
            StartTime = DateTime.MinValue.AddHours(8),
            EndTime = DateTime.MinValue.AddHours(17),
        };

        var records = schedule.AsDTO();

        Assert.Equal(2, records.Length);
        Assert.Equal(new DateTime(2025, 3, 1), records[0].EndDate);
        Assert.Equal(DateTime.MinValue.AddHours(8), records[0].StartTime);
        Assert.Null(records[0].EndTime);
    }
}
