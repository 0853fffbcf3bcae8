using System;
using System.Collections.Generic;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    [DbContext(typeof(DeviceModelContext))]
    [Migration("20240910130456_Enet_Discovery_ext")]
    partial class Enet_Discovery_ext
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This records the EF Core version that produced the model. The snapshot is compared
            // against the current model to compute the next migration, so hand edits here change
            // what later migrations generate.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.7");

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    // The keys are string UUIDs stored as TEXT with no generator configured, so
                    // the application must assign them before insert.
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    // SQLite has no date type. DateTime values are stored as TEXT, so ordering and
                    // comparison rely on the text format EF writes.
                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This column is nullable and has no relationship configured, so nothing
                    // checks that the referenced collection exists.
                    b.Property<string>("DesignCollectionBasedOnCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionHash")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("DesignCollectionReadonly")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // A complex property is stored as columns inside the DesignCollections table,
                    // not as a separate table. IsRequired means the whole resolution value may
                    // never be null.
                    b.ComplexProperty<Dictionary<string, object>>("DesignCollectionResolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2.DesignCollectionResolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DesignCollectionUUID");

                    b.ToTable("DesignCollections");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    b.Property<string>("DesignDevicePublicationLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // This is non-nullable, so an entry that has not been replaced still carries a
                    // placeholder date rather than null.
                    b.Property<DateTime>("ReplacedUTC")
                        .HasColumnType("TEXT");

                    // This column is required even though a log entry may not have been replaced
                    // yet. Callers must supply some value, and it must match an existing
                    // collection because of the foreign key below.
                    b.Property<string>("ReplacedWithDesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("DesignDevicePublicationLogUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.HasIndex("ReplacedWithDesignCollectionUUID");

                    b.ToTable("DesignDevicePublicationLogs");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    b.Property<string>("DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This is a nullable foreign key. A device may have no design collection; the
                    // relationship below sets no delete action.
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // This is required and cascades: deleting a group deletes its devices and,
                    // through them, their logs, screenshots and publication logs.
                    b.Property<string>("DeviceGroupUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExecutablePath")
                        .HasColumnType("TEXT");

                    b.Property<string>("ParamConfigFilename")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProgramVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // EnetDevice and LocalNet are flattened into DisplayDevices columns. Their
                    // inner strings are nullable even though the complex property itself is
                    // required.
                    b.ComplexProperty<Dictionary<string, object>>("EnetDevice", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.EnetDevice#DisplayDeviceNetworkInfoDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("IPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .HasColumnType("TEXT");

                            // A ushort fits the 0 to 65535 port range and is stored as an SQLite
                            // INTEGER.
                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("LocalNet", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.LocalNet#DisplayDeviceNetworkInfoWithGatewayDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("GatewayIPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("IPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .HasColumnType("TEXT");

                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DeviceUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DisplayDevices");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    b.Property<string>("DeviceGroupUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupColor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("DeviceGroupIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DeviceGroupName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DeviceGroups");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceLogDALV2", b =>
                {
                    b.Property<string>("LogUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExceptionMessages")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExceptionNames")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The enum or int level is stored as an integer. Renumbering the enum values
                    // changes the meaning of rows already stored.
                    b.Property<int>("LogLevel")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LogMessage")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LogNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("LogWhenUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("StackTrace")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("LogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceLogs");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.Property<string>("DeviceScreenShotUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ETag")
                        .HasColumnType("TEXT");

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The length is a 64-bit count, so values above 2 GB fit.
                    b.Property<long>("Length")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DeviceScreenShotUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceScreenShots");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.Property<string>("DeviceUptimeLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("When")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceUptimeLogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceUptimeLogs");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ENETDALV2", b =>
                {
                    b.Property<string>("ENETUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This matches the migration: it is required and defaults to an empty string
                    // for rows that existed before.
                    b.Property<string>("ENETAutoPhysicalAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETColor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETIPAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETOwner")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ENETUUID");

                    // A unique index means two adapter records can never share an IP address,
                    // including two empty strings.
                    b.HasIndex("ENETIPAddress")
                        .IsUnique();

                    b.ToTable("ENETDevices");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.NetworkRangeDALV2", b =>
                {
                    b.Property<string>("NetworkRangeUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // The name is spelled this way in the column. Renaming the property would
                    // generate a column rename in a later migration.
                    b.Property<bool>("AutoSenseLocalNetork")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IPAddressEndScan")
                        .HasColumnType("TEXT");

                    b.Property<string>("IPAddressStartScan")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IncludedInAutoScanning")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NetworkRangeCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NetworkRangeName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NetworkRangeNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Port lists are kept as a single TEXT value. Their format is decided by the
                    // code that reads and writes them, not by the schema.
                    b.Property<string>("ScanPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseDefaultPorts")
                        .HasColumnType("INTEGER");

                    b.HasKey("NetworkRangeUUID");

                    b.ToTable("NetworkRanges");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Property<string>("ScanJobUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedUTC")
                        .HasColumnType("TEXT");

                    // Null here means the job has not finished. The same applies to FinishedUTC
                    // and Step1FinishedUTC on the items.
                    b.Property<DateTime?>("FinishedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("InternalNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobUUID");

                    b.ToTable("ScanJobs");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    b.Property<string>("ScanJobItemUUID")
                        .HasColumnType("TEXT");

                    // The UUID lists are single TEXT columns with no foreign keys, so deleting a
                    // device leaves stale IDs in them.
                    b.Property<string>("ExistingDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FinishedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("IPAddressOrHostName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MissingDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NewDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Ports")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("RetryCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SSHPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ScanJobUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("Step1FinishedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobItemUUID");

                    b.HasIndex("ScanJobUUID");

                    b.ToTable("ScanJobItems");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<int>("NewsFeedType")
                        .HasColumnType("INTEGER");

                    // The access token is stored as plain TEXT in the database file.
                    b.Property<string>("SubscriptionAccessToken")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionFeatures")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("SubscriptionIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("SubscriptionIsDisabled")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SubscriptionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("SubscriptionUUID");

                    b.ToTable("Subscriptions");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    // Deleting a design collection cascades to the publication logs that reference
                    // it as DesignCollection.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignDevicePublicationLogs")
                        .HasForeignKey("DesignCollectionUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // NoAction keeps this second path to DesignCollections from also cascading.
                    // Deleting a collection that is still referenced as a replacement fails
                    // instead.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "ReplacedWithDesignCollection")
                        .WithMany()
                        .HasForeignKey("ReplacedWithDesignCollectionUUID")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");

                    b.Navigation("ReplacedWithDesignCollection");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    // No OnDelete is given on an optional key. EF by convention sets dependents'
                    // keys to null only for tracked entities, and the database gets no cascade.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("Devices")
                        .HasForeignKey("DesignCollectionUUID");

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", "DeviceGroup")
                        .WithMany()
                        .HasForeignKey("DeviceGroupUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Subscription links are optional on both devices and groups, so deleting a
                    // subscription does not remove its devices through the database.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("Devices")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("DesignCollection");

                    b.Navigation("DeviceGroup");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("DeviceGroups")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignCollectionScreenShots")
                        .HasForeignKey("DesignCollectionUUID");

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    // There is no navigation back from the item (null). Deleting a scan job
                    // deletes all of its items.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", null)
                        .WithMany("ScanReportItems")
                        .HasForeignKey("ScanJobUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Navigation("DesignCollectionScreenShots");

                    b.Navigation("DesignDevicePublicationLogs");

                    b.Navigation("Devices");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Navigation("ScanReportItems");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Navigation("DeviceGroups");

                    b.Navigation("Devices");
                });
#pragma warning restore 612, 618
        }
    }
}
