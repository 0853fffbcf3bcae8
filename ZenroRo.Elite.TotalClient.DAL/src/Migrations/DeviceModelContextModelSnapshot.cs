/*
 * Describes the full database model of DeviceModelContext to Entity Framework Core: twelve entity
 * types with their columns, keys, indexes, table names and relationships. When a new migration is
 * added, EF Core compares this description with the current model, and the differences become that
 * migration's schema changes. BuildModel first declares each entity type with its properties,
 * complex properties, key, indexes and table. It then re-opens entity types by name to add
 * relationships, and ends with the collection navigations on the principal side. Device groups,
 * subscriptions and design collections are referenced by devices, and logs, screenshots, uptime
 * records and publication logs depend on a device through cascading deletes.
 */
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
    /// <summary>
    /// The attribute ties this snapshot to DeviceModelContext, which is how EF Core tooling picks
    /// the right snapshot for that context when several contexts exist.
    /// </summary>
    [DbContext(typeof(DeviceModelContext))]
    class DeviceModelContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Entities are addressed by their full type-name strings, not by CLR types, so the
        /// snapshot builds without referencing the entity classes. Calling Entity again with a name
        /// already used adds configuration to that same entity type rather than creating a new one.
        /// The later relationship and navigation blocks depend on this.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records which EF Core version described this model; it is metadata only and produces
            // no table or column.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // A design collection is keyed by a string UUID, and its resolution is stored as two
            // integer columns in its own table. Publication logs, devices and screenshots point at
            // it, as the relationship blocks further down show.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    // This becomes the primary key through HasKey below, so the column is
                    // non-nullable even though IsRequired is not called.
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    // DateTime values are stored in TEXT columns here, as are every other
                    // timestamp in this model.
                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // No IsRequired, so this column accepts null; no relationship in this model
                    // uses it as a foreign key, so it is a plain value column.
                    b.Property<string>("DesignCollectionBasedOnCollectionUUID")
                        .HasColumnType("TEXT");

                    // IsRequired makes the column NOT NULL, so an insert with a null code fails at
                    // the database.
                    b.Property<string>("DesignCollectionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Nullable, unlike the required name, code and notes columns that follow.
                    b.Property<string>("DesignCollectionHash")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // A complex property has no table or key of its own; its Height and Width
                    // become columns of DesignCollections itself. The dictionary type is a
                    // property bag standing in for the CLR type, and the second argument names
                    // that type.
                    b.ComplexProperty<Dictionary<string, object>>("DesignCollectionResolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2.DesignCollectionResolution#ResolutionValueTuple", b1 =>
                        {
                            // The complex value must be present; its two int members map to
                            // non-nullable INTEGER columns.
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    // The bool is stored as INTEGER, which holds 0 or 1.
                    b.Property<bool>("DesignCollectionReadonly")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // Rows are identified by this string UUID alone; no other column takes part in
                    // the key.
                    b.HasKey("DesignCollectionUUID");

                    // The null second argument passes no schema, so the table keeps its bare name.
                    b.ToTable("DesignCollections", (string)null);
                });

            // Each publication log row ties one device to two design collections: the one in
            // DesignCollectionUUID and the one in ReplacedWithDesignCollectionUUID. Both foreign
            // keys are required, so every row must name both.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    b.Property<string>("DesignDevicePublicationLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // This is the foreign key of the cascading relationship to DesignCollections
                    // configured below, and it cannot be null.
                    b.Property<string>("DesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // A non-nullable DateTime, so every row carries a value here, just as it does
                    // for AddedUTC.
                    b.Property<DateTime>("ReplacedUTC")
                        .HasColumnType("TEXT");

                    // Required, so a row cannot be saved without an existing collection to point
                    // at; the foreign key below checks that the UUID exists.
                    b.Property<string>("ReplacedWithDesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("DesignDevicePublicationLogUUID");

                    // Each of the three foreign-key columns gets its own non-unique index, so rows
                    // can be found by collection, by device or by replacement collection.
                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.HasIndex("ReplacedWithDesignCollectionUUID");

                    b.ToTable("DesignDevicePublicationLogs", (string)null);
                });

            // The device entity maps to the DisplayDevices table. It holds three required complex
            // values, each flattened into columns, and three foreign keys: an optional one to
            // design collections, a required one to device groups and an optional one to
            // subscriptions.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    b.Property<string>("DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // Nullable, so a device can exist without a design collection; this is the
                    // foreign key of the optional relationship below.
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Required foreign key; every device must belong to an existing device group,
                    // and deleting that group deletes the device.
                    b.Property<string>("DeviceGroupUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Tags are held in one TEXT column, not in a separate table.
                    b.Property<string>("DeviceTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // EnetDevice is flattened into columns of DisplayDevices. Its two strings are
                    // nullable, but the ushort Port is non-nullable, so the value always carries a
                    // port, which may be 0.
                    b.ComplexProperty<Dictionary<string, object>>("EnetDevice", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.EnetDevice#DisplayDeviceNetworkInfoDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("IPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .HasColumnType("TEXT");

                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    // Nullable, as are ParamConfigFilename, ProgramVersion and TimeZoneID below.
                    b.Property<string>("ExecutablePath")
                        .HasColumnType("TEXT");

                    // LocalNet has the same network fields as EnetDevice plus GatewayIPAddress.
                    // Complex-property columns are named after their owning property by default,
                    // so LocalNet_IPAddress and EnetDevice_IPAddress do not collide.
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

                    // A nullable int, so a device can have no locator code; ENETDevices has a
                    // column of the same name and shape.
                    b.Property<int?>("LastLocatorCode")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ParamConfigFilename")
                        .HasColumnType("TEXT");

                    // This uses the same resolution type as DesignCollectionResolution, but each
                    // owner gets its own Height and Width columns; nothing is shared between the
                    // two tables.
                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.Property<string>("ProgramVersion")
                        .HasColumnType("TEXT");

                    // Nullable foreign key to Subscriptions, so a device may belong to no
                    // subscription.
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("TimeZoneID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // The key is the string UUID; DeviceUUID in the log, screenshot, uptime and
                    // publication tables refers to it.
                    b.HasKey("DeviceUUID");

                    // There is one index per foreign-key column, for looking up devices by
                    // collection, by group or by subscription.
                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    // The table name differs from the entity name, so raw SQL must use
                    // DisplayDevices.
                    b.ToTable("DisplayDevices", (string)null);
                });

            // Device groups are keyed by UUID and may belong to a subscription. Devices require a
            // group, and deleting a group cascades to its devices.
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

                    // A bool stored as 0 or 1 in an INTEGER column.
                    b.Property<bool>("DeviceGroupIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DeviceGroupName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Nullable, so a group can exist without a subscription; it is the foreign key
                    // of the optional relationship configured below.
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DeviceGroups", (string)null);
                });

            // Device log rows have their own UUID key and a required device. Every text field here
            // is NOT NULL, so callers must supply a value even when no exception was recorded.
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

                    // Stored as a plain INTEGER; nothing in this model limits its range.
                    b.Property<int>("LogLevel")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LogMessage")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LogNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // The log's own timestamp; unlike most entities here, this one has no AddedUTC
                    // or UpdatedUTC columns.
                    b.Property<DateTime>("LogWhenUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("StackTrace")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("LogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceLogs", (string)null);
                });

            // A screenshot row must belong to a device and may point at a design collection. Its
            // resolution is flattened into two columns like the others.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.Property<string>("DeviceScreenShotUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // ContentType and ETag are nullable, while Hash below is required.
                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

                    // Nullable, so a screenshot need not be linked to a collection; it is the
                    // foreign key of an optional relationship below.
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

                    // A long stored as INTEGER, which leaves room for sizes beyond the int range.
                    b.Property<long>("Length")
                        .HasColumnType("INTEGER");

                    // A third copy of the resolution shape, stored in DeviceScreenShots.
                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    // The key is a string UUID, matching the pattern of every other entity here.
                    b.HasKey("DeviceScreenShotUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceScreenShots", (string)null);
                });

            // An uptime record belongs to one device and is deleted with it. It stores a Status
            // integer and a When timestamp next to the usual added and updated times.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.Property<string>("DeviceUptimeLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Stored as a plain INTEGER with no constraint in this model.
                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("When")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceUptimeLogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceUptimeLogs", (string)null);
                });

            // ENETDevices has no foreign key to or from any other table in this model. The only
            // column it links through is an IP address, whose values must be distinct.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ENETDALV2", b =>
                {
                    b.Property<string>("ENETUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // Nullable, unlike the other ENET text columns, which are all required.
                    b.Property<string>("ENETAutoPhysicalAddress")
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

                    b.Property<int?>("LastLocatorCode")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ENETUUID");

                    // Unique index: saving a second row with an ENETIPAddress already in the table
                    // fails with a constraint violation, including when it differs only in another
                    // column.
                    b.HasIndex("ENETIPAddress")
                        .IsUnique();

                    b.ToTable("ENETDevices", (string)null);
                });

            // Network ranges stand alone, with no relationships. Their scan bounds are nullable
            // strings, and three flags are stored as INTEGER.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.NetworkRangeDALV2", b =>
                {
                    b.Property<string>("NetworkRangeUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AutoSenseLocalNetork")
                        .HasColumnType("INTEGER");

                    // Both scan bounds are nullable, so a range row can be saved without either
                    // address.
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

                    // The port list is a single required TEXT value, not a child table.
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

            // A scan job owns its items through ScanReportItems, and deleting a job deletes them.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Property<string>("ScanJobUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedUTC")
                        .HasColumnType("TEXT");

                    // FinishedUTC is nullable and CreatedUTC is not, so a job row can exist
                    // without a finish time.
                    b.Property<DateTime?>("FinishedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("InternalNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // Name and Notes are nullable, but InternalNotes above is required.
                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobUUID");

                    b.ToTable("ScanJobs", (string)null);
                });

            // Each scan item belongs to one scan job. Its device UUID lists and port lists are
            // kept as single TEXT columns, with no foreign key to DisplayDevices.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    b.Property<string>("ScanJobItemUUID")
                        .HasColumnType("TEXT");

                    // The device UUIDs here are plain text, so the database does not check that
                    // they exist in DisplayDevices.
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

                    // A non-nullable int, so every item carries a count, which may be 0.
                    b.Property<int>("RetryCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SSHPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // A required foreign key to ScanJobs; the cascading relationship below uses
                    // it.
                    b.Property<string>("ScanJobUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartedUTC")
                        .HasColumnType("TEXT");

                    // Along with FinishedUTC, this is nullable, while StartedUTC must always be
                    // set.
                    b.Property<DateTime?>("Step1FinishedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobItemUUID");

                    b.HasIndex("ScanJobUUID");

                    b.ToTable("ScanJobItems", (string)null);
                });

            // Subscriptions are the optional owners of devices and device groups, reached through
            // the Devices and DeviceGroups collections declared at the end.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    // Stored as a plain INTEGER.
                    b.Property<int>("NewsFeedType")
                        .HasColumnType("INTEGER");

                    // The token is held in a required TEXT column of this table.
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

            // Relationships begin here, once all entity types are declared, by re-opening each
            // dependent entity by name.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    // Deleting a design collection cascades to the log rows whose
                    // DesignCollectionUUID matches it. The inverse collection on the collection
                    // side is DesignDevicePublicationLogs.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignDevicePublicationLogs")
                        .HasForeignKey("DesignCollectionUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // WithMany has no name, so a device has no navigation to its publication logs;
                    // deleting the device still deletes them.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // NoAction means the database does not cascade here. Deleting a collection
                    // that a log still names as its replacement is refused by the foreign key
                    // unless those rows are removed or changed first.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "ReplacedWithDesignCollection")
                        .WithMany()
                        .HasForeignKey("ReplacedWithDesignCollectionUUID")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    // Registers the reference navigations named in the HasOne calls above as
                    // navigations of this entity.
                    b.Navigation("DesignCollection");

                    b.Navigation("Device");

                    b.Navigation("ReplacedWithDesignCollection");
                });

            // A device has an optional link to a design collection and to a subscription, and a
            // required link to a device group.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    // No OnDelete is given, so EF Core's default for an optional relationship
                    // applies, and the database does not cascade a collection delete to its
                    // devices.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("Devices")
                        .HasForeignKey("DesignCollectionUUID");

                    // The cascade chains: deleting one group deletes its devices, and through the
                    // device relationships below, their logs, screenshots, uptime records and
                    // publication logs too.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", "DeviceGroup")
                        .WithMany()
                        .HasForeignKey("DeviceGroupUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional, with no OnDelete, so EF Core's default applies, as with the design
                    // collection link.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("Devices")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("DesignCollection");

                    b.Navigation("DeviceGroup");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    // Optional link from a group to a subscription; its inverse is the
                    // DeviceGroups collection on SubscriptionDALV2.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("DeviceGroups")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceLogDALV2", b =>
                {
                    // A required device with cascade delete: removing a device removes its log
                    // rows.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    // Optional link to a design collection, listed on the collection's
                    // DesignCollectionScreenShots; no delete behavior is set here.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignCollectionScreenShots")
                        .HasForeignKey("DesignCollectionUUID");

                    // Required, cascading device link; a device's screenshots are deleted with it.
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
                    // Required, cascading device link; a device's uptime records are deleted with
                    // it.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    // The null navigation name gives the item no reference to its job. Only the
                    // job's ScanReportItems collection links the two, and deleting a job deletes
                    // its items.
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", null)
                        .WithMany("ScanReportItems")
                        .HasForeignKey("ScanJobUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // These are the inverse collections named in the WithMany calls on publication logs,
            // devices and screenshots.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Navigation("DesignCollectionScreenShots");

                    b.Navigation("DesignDevicePublicationLogs");

                    b.Navigation("Devices");
                });

            // The inverse of the ScanJobItem relationship above; items are reachable only from
            // here.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Navigation("ScanReportItems");
                });

            // The inverse collections of the optional subscription links on devices and device
            // groups.
            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Navigation("DeviceGroups");

                    b.Navigation("Devices");
                });
#pragma warning restore 612, 618
        }
    }
}
