#nullable disable

using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    partial class Initial
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // This snapshot records the model exactly as it stood when this migration was
            // generated, and the tools compare against it when the next migration is added. Hand
            // edits here make the next generated migration disagree with the real database schema.
            // The annotation names the tools version that wrote it.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.7");

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    // SQLite has no date type, so DateTime is kept as TEXT. Comparisons and ORDER
                    // BY on these columns work on the stored text. No DateTimeKind is stored, so
                    // values read back are not marked as UTC even though the names say UTC.
                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This column is nullable and no relation is configured for it, so the
                    // database does not check that it names an existing collection.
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

                    // bool maps to INTEGER holding 0 or 1.
                    b.Property<bool>("DesignCollectionReadonly")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // A complex property has no table or key of its own. Its members are stored as
                    // extra columns on DesignCollections, named after the property and the member,
                    // for example DesignCollectionResolution_Width and
                    // DesignCollectionResolution_Height. IsRequired means the whole value can
                    // never be null; a zero-by-zero resolution is the only way to express "none".
                    b.ComplexProperty<Dictionary<string, object>>("DesignCollectionResolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2.DesignCollectionResolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DesignCollectionUUID");

                    // The null schema reflects that SQLite has no schemas. The table name alone
                    // identifies the table.
                    b.ToTable("DesignCollections", (string)null);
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

                    // ReplacedUTC is a non-nullable DateTime, so every row stores some value here,
                    // even when no replacement time is known.
                    b.Property<DateTime>("ReplacedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ReplacedWithDesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("DesignDevicePublicationLogUUID");

                    // EF creates an index for each foreign key column by convention, which keeps
                    // the lookups from the delete cascades and the join queries from scanning the
                    // whole table.
                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.HasIndex("ReplacedWithDesignCollectionUUID");

                    b.ToTable("DesignDevicePublicationLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    b.Property<string>("DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This column is nullable, and a device may exist without a published
                    // collection.
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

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

                    // This column is nullable, and a device may belong to no subscription.
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // The members of EnetDevice become columns on DisplayDevices, such as
                    // EnetDevice_IPAddress and EnetDevice_Port. Because the complex value is
                    // required, both strings must be non-null on every device row.
                    b.ComplexProperty<Dictionary<string, object>>("EnetDevice", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.EnetDevice#DisplayDeviceENETDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("IPAddress")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // ushort is stored as INTEGER, and values from 0 to 65535 round-trip
                            // unchanged.
                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    // This is the same resolution shape as on collections, flattened into
                    // DisplayDevices as Resolution_Width and Resolution_Height.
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

                    b.ToTable("DisplayDevices", (string)null);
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

                    // Nothing in the schema limits how many groups are marked default. The same
                    // holds for SubscriptionIsDefault.
                    b.Property<bool>("DeviceGroupIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DeviceGroupName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // A group may exist without a subscription.
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DeviceGroups", (string)null);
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

                    b.ToTable("DeviceLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfoDALV2", b =>
                {
                    // The primary key doubles as the foreign key to DisplayDevices, configured
                    // below.
                    b.Property<string>("DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceUUID");

                    b.ToTable("DeviceNetworkInfos", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfo_Interface", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceNetworkInfoDALV2DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Gateways")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("IPAddresses")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // These two interface values are nullable, so an interface can be saved
                    // without a status or speed.
                    b.Property<long?>("OperationalStatus")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PhysicalAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long?>("Speed")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("DeviceNetworkInfoDALV2DeviceUUID");

                    // This table name comes from the CLR type name by convention, not from an
                    // explicit ToTable mapping. Renaming the class would rename the table in the
                    // next migration.
                    b.ToTable("DeviceNetworkInfo_Interface");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.Property<string>("DeviceScreenShotUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // ContentType and ETag may be null; Hash and Length are always stored.
                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

                    // A screenshot may have no collection attached. Deleting the collection falls
                    // under the default optional delete rule, not the device cascade.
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

                    b.Property<long>("Length")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // The screenshot resolution is flattened into DeviceScreenShots in the same
                    // way and is required on every row.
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

                    b.ToTable("DeviceScreenShots", (string)null);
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

                    // When is separate from AddedUTC and UpdatedUTC, and like them it is
                    // non-nullable.
                    b.Property<DateTime>("When")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceUptimeLogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceUptimeLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.NetworkRangeDALV2", b =>
                {
                    b.Property<string>("NetworkRangeUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AutoSenseLocalNetork")
                        .HasColumnType("INTEGER");

                    // Both scan bounds are nullable, and nothing in the schema relates them to
                    // each other or to AutoSenseLocalNetork.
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

                    // ScanPorts is required even though UseDefaultPorts exists, so an empty string
                    // is the only way to store "no explicit ports".
                    b.Property<string>("ScanPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseDefaultPorts")
                        .HasColumnType("INTEGER");

                    b.HasKey("NetworkRangeUUID");

                    b.ToTable("NetworkRanges", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Property<string>("ScanJobUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedUTC")
                        .HasColumnType("TEXT");

                    // Unlike CreatedUTC, this column accepts null.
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

                    b.ToTable("ScanJobs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    b.Property<string>("ScanJobItemUUID")
                        .HasColumnType("TEXT");

                    // Each of these UUID lists is held in a single required TEXT column, not in a
                    // related table. No foreign key checks that the UUIDs exist.
                    b.Property<string>("ExistingDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The three timestamps here differ in nullability. StartedUTC is always
                    // stored, while Step1FinishedUTC and FinishedUTC may be null.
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

                    // RetryCount is a plain INTEGER with no range constraint in the schema.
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

                    b.ToTable("ScanJobItems", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<int>("NewsFeedType")
                        .HasColumnType("INTEGER");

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

                    b.ToTable("Subscriptions", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    // Deleting a collection removes the log rows that name it as the published
                    // collection. Deleting a device removes its log rows as well, through the
                    // DeviceUUID relation below.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignDevicePublicationLogs")
                        .HasForeignKey("DesignCollectionUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    // This relation is NoAction rather than Cascade. The log table already points
                    // at DesignCollections through DesignCollectionUUID with a cascade, and a
                    // second cascading path from the same parent table is the usual reason to turn
                    // one path off. As a result, deleting a collection that some log row names as
                    // its replacement fails at the foreign key check, unless those log rows are
                    // removed or repointed first. The key is required, so every log row must carry
                    // the UUID of an existing collection here.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "ReplacedWithDesignCollection")
                        .WithMany()
                        .HasForeignKey("ReplacedWithDesignCollectionUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.NoAction);

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");

                    b.Navigation("ReplacedWithDesignCollection");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    // This relation is optional and sets no OnDelete, so EF's default for optional
                    // relations applies. On delete, tracked devices get their DesignCollectionUUID
                    // set to null by EF. Rows that are not loaded are left to the database, which
                    // refuses to delete a collection still referenced by a device.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("Devices")
                        .HasForeignKey("DesignCollectionUUID");

                    // This is the head of a cascade chain. Deleting a device group deletes its
                    // devices. Each of those deletes then removes the device's publication logs,
                    // device logs, network info row, screenshots and uptime logs, because all of
                    // those relations are required and set to Cascade.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", "DeviceGroup")
                        .WithMany()
                        .HasForeignKey("DeviceGroupUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    // Subscription is optional on a device and uses the default delete behavior.
                    // Deleting a subscription never removes devices; loaded devices are detached
                    // by nulling the key, and devices that are not loaded block the delete.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("Devices")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("DesignCollection");

                    b.Navigation("DeviceGroup");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    // The same optional rule applies to groups. A subscription delete does not
                    // reach device groups, so it does not reach the devices inside them through
                    // the group cascade either.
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
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Device");
                });

            // The primary key of DeviceNetworkInfos is also the foreign key to the device.
            // WithMany is declared, but the key is unique, so each device can have at most one
            // network info row. Saving a second row for the same device fails as a duplicate key.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfoDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfo_Interface", b =>
                {
                    // No navigation or foreign key property is declared on the interface type. EF
                    // therefore creates the shadow column DeviceNetworkInfoDALV2DeviceUUID by
                    // convention. The column is nullable and no cascade is set, so interface rows
                    // can exist without a parent. Renaming the parent type changes the generated
                    // column name.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfoDALV2", null)
                        .WithMany("NetworkInterfaces")
                        .HasForeignKey("DeviceNetworkInfoDALV2DeviceUUID");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignCollectionScreenShots")
                        .HasForeignKey("DesignCollectionUUID");

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    // The item type has no navigation back to its job; only the job's
                    // ScanReportItems collection reaches it. Deleting a scan job deletes all of
                    // its items.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", null)
                        .WithMany("ScanReportItems")
                        .HasForeignKey("ScanJobUUID")
                        .IsRequired()
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // These blocks declare the collection side of relations configured above. They add no
            // columns; they only let EF fill the navigation collections.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Navigation("DesignCollectionScreenShots");

                    b.Navigation("DesignDevicePublicationLogs");

                    b.Navigation("Devices");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceNetworkInfoDALV2", b =>
                {
                    b.Navigation("NetworkInterfaces");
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
