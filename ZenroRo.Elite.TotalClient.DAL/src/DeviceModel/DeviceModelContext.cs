/*
 * Defines the Entity Framework model for the device, design, scan and subscription data, with
 * seeding and backup helpers for the SQLite store it runs on. OnModelCreating maps each entity to
 * its table, key and relationships, and the DbSet properties expose those tables to callers.
 * SeedDatabaseAsync runs once the model exists: it first creates and saves the default device
 * groups, then queues the default subscriptions and network range. BackupDatabaseAsync copies the
 * live database, through a fresh connection built from this context's connection string, into a
 * separate file.
 */
using ZenroRo.Elite.TotalClient.Abstractions.SubscriptionsV2;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// All keys are string UUID columns, so rows are looked up and related by text values such as
    /// "highrise" as well as by Guid strings.
    /// </summary>
    public class DeviceModelContext : DbContext
    {
        public DbSet<DesignCollectionDALV2> DesignCollections { get; set; }
        public DbSet<DeviceGroupDALV2> DeviceGroups { get; set; }
        public DbSet<DeviceLogDALV2> DeviceLogs { get; set; }
        public DbSet<DeviceUptimeLogDALV2> DeviceUptimeLogs { get; set; }
        public DbSet<NetworkRangeDALV2> NetworkRanges { get; set; }
        public DbSet<DeviceScreenShotDALV2> DeviceScreenShots { get; set; }
        public DbSet<DeviceDALV2> DisplayDevices { get; set; }
        public DbSet<ScanJobItemDALV2> ScanJobItems { get; set; }
        public DbSet<ScanJobDALV2> ScanJobs { get; set; }
        public DbSet<SubscriptionDALV2> Subscriptions { get; set; }
        public DbSet<ENETDALV2> ENETDevices { get; set; }
        public DbSet<DesignDevicePublicationLogDALV2> DesignDevicePublicationLogs { get; set; }




        /// <summary>
        /// Used when options, including the SQLite provider and connection string, are supplied
        /// from outside, as through dependency injection.
        /// </summary>
        public DeviceModelContext(DbContextOptions<DeviceModelContext> options)
            : base(options)
        {
        }
        /// <summary>
        /// OnConfiguring only calls the base method, so a context built this way has no provider
        /// set by this class.
        /// </summary>
        public DeviceModelContext()
        {

        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);

        }
        /// <summary>
        /// Returns true when at least one subscription or network range row was queued. Only the
        /// device groups are saved here; the subscription and network range rows are only tracked,
        /// so the caller must call SaveChanges afterwards for them to persist.
        /// </summary>
        public async Task<bool> SeedDatabaseAsync(IServiceProvider serviceProvider)
        {
            var ret = false;

            var logger = serviceProvider.GetRequiredService<ILogger<DeviceModelContext>>();
            // Runs first and calls SaveChangesAsync itself, so only the group rows are in that
            // save; the rows added below stay pending.
            await SeedDefaultGroupsAsync(logger);

            var dummycustomerid = "DEMO_ACCESS_TOKEN_PLACEHOLDER"; //used for demo purposes only
            // The check reads the database, not tracked entities, so two calls before a save would
            // each queue a demo subscription.
            if (!Subscriptions.Where(x => x.SubscriptionAccessToken == dummycustomerid).Any())
            {
                logger.LogWarning("Seeding Subscriptions with Demo Elite VIP membership data");
                Subscriptions.Add(new SubscriptionDALV2()
                {
                    SubscriptionUUID = Guid.NewGuid().ToString(),
                    SubscriptionName = "Elite+ VIP Demo Data",
                    SubscriptionCode = "🎗️DEMO",
                    SubscriptionAccessToken = dummycustomerid,
                    SubscriptionNotes = "Used to demostrate the power of Elite VIP membership",
                    AddedUTC = DateTime.UtcNow,
                    UpdatedUTC = DateTime.UtcNow,
                    SubscriptionIsDefault = false,
                    SubscriptionFeatures = new List<string>()
                    {
                        SubscriptionFeatures.Weather,
                        SubscriptionFeatures.News,
                        SubscriptionFeatures.Stocks
                    }
                });
                ret = true;
            }
            // The all-zero Guid string marks the built-in subscription, which is disabled, has an
            // empty access token and is the only one seeded with SubscriptionIsDefault set.
            var not_live_sub = Guid.Empty.ToString();
            if (!Subscriptions.Where(x => x.SubscriptionUUID == not_live_sub).Any())
            {
                logger.LogWarning("Seeding Subscriptions with default data");
                Subscriptions.Add(new SubscriptionDALV2()
                {
                    SubscriptionUUID = not_live_sub,
                    SubscriptionName = "No Internet Updates",
                    SubscriptionCode = "🚫 No Data",
                    SubscriptionAccessToken = string.Empty,
                    SubscriptionNotes = "Do not update these devices from the internet",
                    AddedUTC = DateTime.UtcNow,
                    UpdatedUTC = DateTime.UtcNow,
                    SubscriptionIsDisabled = true,
                    SubscriptionIsDefault = true,
                });

                ret = true;
            }
            // A network range is seeded only when the table is completely empty, whatever its
            // existing rows contain.
            if (!NetworkRanges.Any())
            {
                logger.LogWarning("Seeding NetworkRanges with default data");
                // Empty start and end addresses plus AutoSenseLocalNetork set to true and an empty
                // port list with UseDefaultPorts set to true make this range rely on sensed local
                // settings rather than stored values.
                NetworkRanges.Add(
                    new NetworkRangeDALV2()
                    {
                        AutoSenseLocalNetork = true,
                        ScanPorts = new List<ushort>(),
                        NetworkRangeNotes = "Local Network",
                        NetworkRangeUUID = Guid.NewGuid().ToString(),
                        NetworkRangeCode = "Local",
                        AddedUTC = DateTime.UtcNow,
                        UpdatedUTC = DateTime.UtcNow,
                        IncludedInAutoScanning = true,
                        IPAddressEndScan = "",
                        IPAddressStartScan = "",
                        NetworkRangeName = "Local Network",
                        UseDefaultPorts = true
                    }
                );
                ret = true;
            }
            return ret;
        }
        /// <summary>
        /// Seeds four fixed groups keyed by the literal UUIDs "highrise", "midrise", "lowrise" and
        /// "service", each with its own code and colour.
        /// </summary>
        private async Task SeedDefaultGroupsAsync(ILogger<DeviceModelContext> logger)
        {
            //we need to set some default groups if this is first time use
            if (!DeviceGroups.Where(x => x.DeviceGroupUUID != Guid.Empty.ToString()).Any())
            {
                // Each default UUID is checked on its own below, so a group that already exists is
                // not added a second time.
                logger.LogDebug("Creating default device groups, because none was found.");
                var defaultgrouphigh = await DeviceGroups.FirstOrDefaultAsync(x => x.DeviceGroupUUID == "highrise");
                var defaultgroupmid = await DeviceGroups.FirstOrDefaultAsync(x => x.DeviceGroupUUID == "midrise");
                var defaultgrouplow = await DeviceGroups.FirstOrDefaultAsync(x => x.DeviceGroupUUID == "lowrise");
                var defaultgroupservice = await DeviceGroups.FirstOrDefaultAsync(x => x.DeviceGroupUUID == "service");

                if (defaultgrouphigh == null)
                {
                    DeviceGroups.Add(new DeviceGroupDALV2()
                    {
                        DeviceGroupUUID = "highrise",
                        DeviceGroupName = "High-Rise",
                        DeviceGroupCode = "HR",
                        AddedUTC = DateTime.UtcNow,
                        UpdatedUTC = DateTime.UtcNow,
                        DeviceGroupNotes = "Default Group HR",
                        DeviceGroupColor = "#ff0000",
                        DeviceGroupIsDefault = false
                    });
                }
                if (defaultgroupmid == null)
                {
                    DeviceGroups.Add(new DeviceGroupDALV2()
                    {
                        DeviceGroupUUID = "midrise",
                        DeviceGroupName = "Mid-Rise",
                        DeviceGroupCode = "MR",
                        AddedUTC = DateTime.UtcNow,
                        UpdatedUTC = DateTime.UtcNow,
                        DeviceGroupNotes = "Default Group MR",
                        DeviceGroupColor = "#0000FF",
                        DeviceGroupIsDefault = false
                    });
                }
                if (defaultgrouplow == null)
                {
                    DeviceGroups.Add(new DeviceGroupDALV2()
                    {
                        DeviceGroupUUID = "lowrise",
                        DeviceGroupName = "Low-Rise",
                        DeviceGroupCode = "LR",
                        AddedUTC = DateTime.UtcNow,
                        UpdatedUTC = DateTime.UtcNow,
                        DeviceGroupNotes = "Default Group LR",
                        DeviceGroupColor = "#008000",
                        DeviceGroupIsDefault = false
                    });
                }
                if (defaultgroupservice == null)
                {
                    DeviceGroups.Add(new DeviceGroupDALV2()
                    {
                        DeviceGroupUUID = "service",
                        DeviceGroupName = "Service",
                        DeviceGroupCode = "SRVC",
                        AddedUTC = DateTime.UtcNow,
                        UpdatedUTC = DateTime.UtcNow,
                        DeviceGroupNotes = "Default Group SRVC",
                        DeviceGroupColor = "#D3D3D3",
                        DeviceGroupIsDefault = false
                    });
                }
                // Saves the groups here so they exist before any device that requires a group is
                // saved.
                await SaveChangesAsync();
            }
        }

        /// <summary>
        /// Any existing file at destinationPath is deleted first, so the backup always starts from
        /// an empty file.
        /// </summary>
        public async Task BackupDatabaseAsync(string destinationPath)
        {
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            // This connection string holds only the data source, so the backup file is created
            // with the provider's default settings.
            using (var backup = new SqliteConnection($"Data Source={destinationPath}"))
            {
                // A separate connection is opened from the context's connection string so the copy
                // does not use the context's own connection.
                using (var connection = new SqliteConnection(Database.GetConnectionString()))
                {
                    await connection.OpenAsync();
                    // Copies the whole source database into the destination connection's file.
                    connection.BackupDatabase(backup);
                    // Clears the pool for the backup connection so no pooled handle keeps the new
                    // file open once the method returns.
                    SqliteConnection.ClearPool(backup);

                    // If the file is missing after the copy, a FileNotFoundException is thrown and
                    // the pools are not cleared at the end.
                    if (!File.Exists(destinationPath))
                    {
                        throw new FileNotFoundException($"couldnt find {destinationPath} - backup failed");
                    }
                    await connection.CloseAsync();
                }
            }
            // Releases every pooled SQLite connection, including the source one, after a
            // successful backup.
            SqliteConnection.ClearAllPools();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var deviceGroup = modelBuilder.Entity<DeviceGroupDALV2>();
            deviceGroup.ToTable("DeviceGroups");
            deviceGroup.HasKey(x => x.DeviceGroupUUID);

            var publicationLog = modelBuilder.Entity<DesignDevicePublicationLogDALV2>();
            publicationLog.ToTable("DesignDevicePublicationLogs");
            publicationLog.HasKey(x => x.DesignDevicePublicationLogUUID);
            // A log links to its device without a collection navigation on the device side.
            publicationLog.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceUUID);

            publicationLog.HasOne(x => x.DesignCollection)
                 .WithMany(x => x.DesignDevicePublicationLogs)
                 .HasForeignKey(x => x.DesignCollectionUUID);

            // NoAction means deleting the collection named as the replacement does not cascade to
            // the logs that point to it.
            publicationLog.HasOne(x => x.ReplacedWithDesignCollection)
                 .WithMany()
                 .HasForeignKey(x => x.ReplacedWithDesignCollectionUUID)
                 .OnDelete(DeleteBehavior.NoAction);

            var deviceLog = modelBuilder.Entity<DeviceLogDALV2>();
            deviceLog.ToTable("DeviceLogs");
            deviceLog.HasKey(x => x.LogUUID);
            deviceLog.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceUUID);

            var uptimeLog = modelBuilder.Entity<DeviceUptimeLogDALV2>();
            uptimeLog.ToTable("DeviceUptimeLogs");
            uptimeLog.HasKey(x => x.DeviceUptimeLogUUID);
            uptimeLog.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceUUID);

            var networkRange = modelBuilder.Entity<NetworkRangeDALV2>();
            networkRange.ToTable("NetworkRanges");
            networkRange.HasKey(x => x.NetworkRangeUUID);

            var screenShot = modelBuilder.Entity<DeviceScreenShotDALV2>();
            screenShot.ToTable("DeviceScreenShots");
            screenShot.HasKey(x => x.DeviceScreenShotUUID);
            // Resolution is mapped as a complex property, so its values are stored as columns of
            // the screenshot row and not in a table of their own.
            screenShot.ComplexProperty(x => x.Resolution);
            screenShot.HasOne(x => x.Device).WithMany().HasForeignKey(x => x.DeviceUUID);
            // A screenshot's design collection is optional, so screenshots can exist without one.
            screenShot.HasOne<DesignCollectionDALV2>(x => x.DesignCollection)
                .WithMany()
                .HasForeignKey(x => x.DesignCollectionUUID)
                .IsRequired(false);


            var device = modelBuilder.Entity<DeviceDALV2>();
            device.ToTable("DisplayDevices");
            device.HasKey(x => x.DeviceUUID);
            // The three complex properties are required and stored in the DisplayDevices row, so a
            // device needs all three values to be saved.
            device.ComplexProperty(x => x.EnetDevice).IsRequired();
            device.ComplexProperty(x => x.LocalNet).IsRequired();
            device.ComplexProperty(x => x.Resolution).IsRequired();

            // Every device must belong to a group, which is why default groups are seeded before
            // devices appear.
            device.HasOne<DeviceGroupDALV2>(x => x.DeviceGroup)
                .WithMany()
                .HasForeignKey(x => x.DeviceGroupUUID)
                .IsRequired(true);


            // A design collection is optional for a device; the Devices navigation on the
            // collection lists the devices that use it.
            device.HasOne<DesignCollectionDALV2>(x => x.DesignCollection)
                .WithMany(x => x.Devices)
                .HasForeignKey(x => x.DesignCollectionUUID)
                .IsRequired(false);

            var enetdevice = modelBuilder.Entity<ENETDALV2>();
            enetdevice.ToTable("ENETDevices");
            enetdevice.HasKey(x => x.ENETUUID);
            // The unique index makes a save fail when two ENET rows share the same IP address.
            enetdevice.HasIndex(x => x.ENETIPAddress).IsUnique();
            
           

            var designCollection = modelBuilder.Entity<DesignCollectionDALV2>();

            designCollection.ToTable("DesignCollections");
            designCollection.HasKey(x => x.DesignCollectionUUID);
            // The collection's resolution is likewise stored as columns of the collection row.
            designCollection.ComplexProperty(x => x.DesignCollectionResolution);

            // This names both navigations for the screenshot to collection link configured from
            // the screenshot side above, so DesignCollectionScreenShots lists the screenshots of a
            // collection.
            designCollection.HasMany(x => x.DesignCollectionScreenShots)
                .WithOne(x => x.DesignCollection)
                .HasForeignKey(x => x.DesignCollectionUUID);


            var scanJobItem = modelBuilder.Entity<ScanJobItemDALV2>();
            scanJobItem.ToTable("ScanJobItems");
            scanJobItem.HasKey(x => x.ScanJobItemUUID);

            var scanJob = modelBuilder.Entity<ScanJobDALV2>();
            scanJob.ToTable("ScanJobs");
            scanJob.HasKey(x => x.ScanJobUUID);
            // Scan job items are reached only from their job; an item has no navigation back to
            // it.
            scanJob.HasMany(x => x.ScanReportItems).WithOne().HasForeignKey(x => x.ScanJobUUID);

            var subscription = modelBuilder.Entity<SubscriptionDALV2>();
            subscription.ToTable("Subscriptions");
            subscription.HasKey(x => x.SubscriptionUUID);
            // Groups and devices may have no subscription, since both links are optional.
            subscription.HasMany(x => x.DeviceGroups)
                .WithOne(x => x.Subscription)
                .HasForeignKey(x => x.SubscriptionUUID)
                .IsRequired(false);

            subscription.HasMany(x => x.Devices)
                .WithOne(x => x.Subscription)
                .HasForeignKey(x => x.SubscriptionUUID)
                .IsRequired(false);
        }
    }

}
