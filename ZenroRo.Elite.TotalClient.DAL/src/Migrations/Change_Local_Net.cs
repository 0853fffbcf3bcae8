/*
 * Replaces the DeviceNetworkInfos and DeviceNetworkInfo_Interface tables with four LocalNet_*
 * columns on DisplayDevices, and makes the EnetDevice address columns nullable. Up drops the two
 * tables, loosens the EnetDevice columns and then adds the new columns. Down undoes these steps in
 * reverse order and recreates the two tables empty. No rows are copied in either direction, so
 * values in whichever side is removed are lost. BuildTargetModel describes every entity as it
 * stands after Up. Each entity is declared first with its columns, key, indexes and table, then
 * again with its relationships, and finally with its principal-side navigations.
 */
using System;
using System.Collections.Generic;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace ZenroRo.Elite.TotalClient.DAL.Migrations;

/// <inheritdoc />
[DbContext(typeof(DeviceModelContext))]
[Migration("20240719152712_Change_Local_Net")]
public class Change_Local_Net : Migration
{
  /// <inheritdoc />
  protected override void Up(MigrationBuilder migrationBuilder)
  {
    // The interface table is dropped first because its foreign key points at DeviceNetworkInfos.
    // While that reference exists, the parent table can't be removed.
    migrationBuilder.DropTable(
        name: "DeviceNetworkInfo_Interface");

    // Once its only dependent table is gone, the parent can be dropped. Its rows, keyed by device,
    // are discarded and not carried into the new LocalNet columns.
    migrationBuilder.DropTable(
        name: "DeviceNetworkInfos");

    // EnetDevice_PhysicalAddress is the PhysicalAddress member of the EnetDevice complex property,
    // stored on DisplayDevices under a ComplexProperty_Member column name. It becomes nullable
    // here, which matches the snapshot entry that has no IsRequired. oldClrType and oldType
    // describe the column as it was, so it can be rebuilt from its previous shape.
    migrationBuilder.AlterColumn<string>(
        name: "EnetDevice_PhysicalAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: true,
        oldClrType: typeof(string),
        oldType: "TEXT");

    // The same change for the EnetDevice IPAddress member. After Up, both EnetDevice string
    // columns accept NULL, while EnetDevice_Port is left as it was.
    migrationBuilder.AlterColumn<string>(
        name: "EnetDevice_IPAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: true,
        oldClrType: typeof(string),
        oldType: "TEXT");

    // The three LocalNet string columns are nullable, so rows already in DisplayDevices simply get
    // NULL and need no default value.
    migrationBuilder.AddColumn<string>(
        name: "LocalNet_GatewayIPAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: true);

    // This column holds the LocalNet complex property's IPAddress member. The prefix plus member
    // naming is the same one used for the EnetDevice columns.
    migrationBuilder.AddColumn<string>(
        name: "LocalNet_IPAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: true);

    // This column holds the LocalNet PhysicalAddress member. Like the other LocalNet strings, it
    // has no IsRequired in the snapshot.
    migrationBuilder.AddColumn<string>(
        name: "LocalNet_PhysicalAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: true);

    // Port is a non-null ushort stored as INTEGER. Because existing rows need a value for a NOT
    // NULL column, each device already present gets 0. The full ushort range, 0 to 65535, fits the
    // column.
    migrationBuilder.AddColumn<ushort>(
        name: "LocalNet_Port",
        table: "DisplayDevices",
        type: "INTEGER",
        nullable: false,
        defaultValue: (ushort)0);
  }

  /// <inheritdoc />
  protected override void Down(MigrationBuilder migrationBuilder)
  {
    // Down removes the LocalNet columns before anything else. Whatever they hold is dropped, not
    // moved back into the recreated tables.
    migrationBuilder.DropColumn(
        name: "LocalNet_GatewayIPAddress",
        table: "DisplayDevices");

    // The order among these four drops is free, because none of the columns is referenced by a key
    // or an index.
    migrationBuilder.DropColumn(
        name: "LocalNet_IPAddress",
        table: "DisplayDevices");

    migrationBuilder.DropColumn(
        name: "LocalNet_PhysicalAddress",
        table: "DisplayDevices");

    // Dropping LocalNet_Port removes the 0 default that Up gave existing rows, along with any real
    // port values stored since.
    migrationBuilder.DropColumn(
        name: "LocalNet_Port",
        table: "DisplayDevices");

    // Down makes the column NOT NULL again and supplies a default value for it. oldNullable: true
    // records that Up had left it nullable.
    migrationBuilder.AlterColumn<string>(
        name: "EnetDevice_PhysicalAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: false,
        defaultValue: "",
        oldClrType: typeof(string),
        oldType: "TEXT",
        oldNullable: true);

    // Down applies the same required, defaulted form to EnetDevice_IPAddress, so both EnetDevice
    // strings return to their shape before Up.
    migrationBuilder.AlterColumn<string>(
        name: "EnetDevice_IPAddress",
        table: "DisplayDevices",
        type: "TEXT",
        nullable: false,
        defaultValue: "",
        oldClrType: typeof(string),
        oldType: "TEXT",
        oldNullable: true);

    // DeviceNetworkInfos is recreated before DeviceNetworkInfo_Interface, because the interface
    // table's foreign key needs its principal table to exist. Both tables come back with no rows.
    migrationBuilder.CreateTable(
        name: "DeviceNetworkInfos",
        columns: table => new
        {
          DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
          AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
          UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false)
        },
        constraints: table =>
        {
          // DeviceUUID is both the primary key and the foreign key to DisplayDevices. As a result,
          // each display device has at most one row here, and deleting the device deletes that
          // row.
          table.PrimaryKey("PK_DeviceNetworkInfos", x => x.DeviceUUID);
          table.ForeignKey(
                        name: "FK_DeviceNetworkInfos_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
        });

    // Rx and Tx are the only nullable numeric columns in this table. Gateway is the only nullable
    // string besides those.
    migrationBuilder.CreateTable(
        name: "DeviceNetworkInfo_Interface",
        columns: table => new
        {
          Id = table.Column<string>(type: "TEXT", nullable: false),
          DeviceNetworkInfoDALV2DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
          Gateway = table.Column<string>(type: "TEXT", nullable: true),
          IPAddress = table.Column<string>(type: "TEXT", nullable: false),
          InterfaceId = table.Column<string>(type: "TEXT", nullable: false),
          PhysicalAddress = table.Column<string>(type: "TEXT", nullable: false),
          Rx = table.Column<long>(type: "INTEGER", nullable: true),
          Subnet = table.Column<string>(type: "TEXT", nullable: false),
          Tx = table.Column<long>(type: "INTEGER", nullable: true)
        },
        constraints: table =>
        {
          table.PrimaryKey("PK_DeviceNetworkInfo_Interface", x => x.Id);
          // No onDelete is given, so the migration builder's default of no action applies. The
          // database does not delete interface rows when their DeviceNetworkInfos row is removed.
          table.ForeignKey(
                        name: "FK_DeviceNetworkInfo_Interface_DeviceNetworkInfos_DeviceNetworkInfoDALV2DeviceUUID",
                        column: x => x.DeviceNetworkInfoDALV2DeviceUUID,
                        principalTable: "DeviceNetworkInfos",
                        principalColumn: "DeviceUUID");
        });

    // The index on the foreign key column is created last, since the table it belongs to must
    // already exist.
    migrationBuilder.CreateIndex(
        name: "IX_DeviceNetworkInfo_Interface_DeviceNetworkInfoDALV2DeviceUUID",
        table: "DeviceNetworkInfo_Interface",
        column: "DeviceNetworkInfoDALV2DeviceUUID");
  }

  /// <inheritdoc />
  protected override void BuildTargetModel(ModelBuilder modelBuilder)
  {
    // BuildTargetModel gives EF Core the full model this migration leads to. The annotation
    // records the product version attached to that model.
    modelBuilder
        .HasAnnotation("ProductVersion", "8.0.7");

    // Design collections are keyed by DesignCollectionUUID. Their code, name and notes are
    // required, while the based-on UUID and the hash may be null.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
    {
      b.Property<string>("DesignCollectionUUID")
                    .HasColumnType("TEXT");

      b.Property<DateTime>("AddedUTC")
                    .HasColumnType("TEXT");

      b.Property<string>("DesignCollectionBasedOnCollectionUUID")
                .HasColumnType("TEXT");

      b.Property<string>("DesignCollectionCode")
                    .IsRequired()
                    .HasColumnType("TEXT");

      b.Property<string>("DesignCollectionHash")
                    .HasColumnType("TEXT");

      // This complex property has no table of its own; its members are stored in DesignCollections
      // using the same naming that produces LocalNet_Port. IsRequired applies to the resolution
      // object as a whole, and Height and Width are non-null ints.
      b.ComplexProperty<Dictionary<string, object>>("DesignCollectionResolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2.DesignCollectionResolution#ResolutionValueTuple", b1 =>
      {
        b1.IsRequired();

        b1.Property<int>("Height")
                    .HasColumnType("INTEGER");

        b1.Property<int>("Width")
                    .HasColumnType("INTEGER");
      });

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

      b.HasKey("DesignCollectionUUID");

      // The second argument is the schema. Passing null leaves the table in the default schema.
      b.ToTable("DesignCollections", (string)null);
    });

    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
    {
      // Each publication log row refers to a device and to two design collections. All three keys
      // are required.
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

      b.Property<DateTime>("ReplacedUTC")
                    .HasColumnType("TEXT");

      b.Property<string>("ReplacedWithDesignCollectionUUID")
                    .IsRequired()
                    .HasColumnType("TEXT");

      // The three indexes cover the foreign key columns that the relationship block further down
      // binds to DesignCollections and DisplayDevices.
      b.HasKey("DesignDevicePublicationLogUUID");

      b.HasIndex("DesignCollectionUUID");

      b.HasIndex("DeviceUUID");

      b.HasIndex("ReplacedWithDesignCollectionUUID");

      b.ToTable("DesignDevicePublicationLogs", (string)null);
    });

    // DeviceDALV2 maps to DisplayDevices, the table whose columns Up alters and extends.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
    {
      b.Property<string>("DeviceUUID")
                    .HasColumnType("TEXT");

      b.Property<DateTime>("AddedUTC")
                    .HasColumnType("TEXT");

      // DesignCollectionUUID and SubscriptionUUID are the only nullable foreign keys on a device,
      // so those links are optional. DeviceGroupUUID, by contrast, is required.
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

      // The EnetDevice strings have no IsRequired, which agrees with the nullable columns that Up
      // produces. Port stays a non-null ushort.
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

      // LocalNet describes the four columns added in Up. GatewayIPAddress is the one member that
      // EnetDevice lacks.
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

      // The device resolution is stored as two non-null INTEGER columns prefixed with Resolution,
      // following the same rule as the other complex properties.
      b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.Resolution#ResolutionValueTuple", b1 =>
      {
        b1.IsRequired();

        b1.Property<int>("Height")
                    .HasColumnType("INTEGER");

        b1.Property<int>("Width")
                    .HasColumnType("INTEGER");
      });

      b.Property<string>("SubscriptionUUID")
                    .HasColumnType("TEXT");

      b.Property<DateTime>("UpdatedUTC")
                    .HasColumnType("TEXT");

      // Devices have three secondary indexes, one for each foreign key column.
      b.HasKey("DeviceUUID");

      b.HasIndex("DesignCollectionUUID");

      b.HasIndex("DeviceGroupUUID");

      b.HasIndex("SubscriptionUUID");

      b.ToTable("DisplayDevices", (string)null);
    });

    // Device groups may belong to a subscription through the nullable SubscriptionUUID.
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

      b.ToTable("DeviceGroups", (string)null);
    });

    // Device logs are keyed by LogUUID and indexed on the required DeviceUUID. LogLevel is stored
    // as INTEGER, and every text field is required.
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

      // Length is a non-null long stored as INTEGER. ContentType and ETag may be null, while Hash
      // may not.
      b.Property<long>("Length")
                    .HasColumnType("INTEGER");

      // Screenshot resolution uses the same two-column complex property layout as devices and
      // design collections.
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

      // When and UpdatedUTC are both DateTime values stored as TEXT, and neither is nullable.
      b.Property<DateTime>("When")
                    .HasColumnType("TEXT");

      b.HasKey("DeviceUptimeLogUUID");

      b.HasIndex("DeviceUUID");

      b.ToTable("DeviceUptimeLogs", (string)null);
    });

    // NetworkRanges has a key but no indexes and no relationships anywhere in this model.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.NetworkRangeDALV2", b =>
    {
      b.Property<string>("NetworkRangeUUID")
                    .HasColumnType("TEXT");

      b.Property<DateTime>("AddedUTC")
                    .HasColumnType("TEXT");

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

      // FinishedUTC is nullable, unlike CreatedUTC, so a job row can exist before it has a finish
      // time.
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

    // Each scan job item needs a ScanJobUUID. The UUID lists and the port lists are each a single
    // required TEXT column.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
    {
      b.Property<string>("ScanJobItemUUID")
                    .HasColumnType("TEXT");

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

      // Step1FinishedUTC and FinishedUTC are nullable, while StartedUTC is not.
      b.Property<DateTime?>("Step1FinishedUTC")
                    .HasColumnType("TEXT");

      b.HasKey("ScanJobItemUUID");

      b.HasIndex("ScanJobUUID");

      b.ToTable("ScanJobItems", (string)null);
    });

    // Subscriptions have a key and no indexes. NewsFeedType is stored as INTEGER, and the two
    // flags are stored as INTEGER too.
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

    // Relationships are declared only after every entity's columns and keys have been set above,
    // since each one names both entities.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
    {
      // Deleting a design collection cascades to the publication logs whose DesignCollectionUUID
      // points at it.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                    .WithMany("DesignDevicePublicationLogs")
                    .HasForeignKey("DesignCollectionUUID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

      // WithMany() has no collection name, so DeviceDALV2 has no navigation back to these logs.
      // The link exists only from the log side.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                    .WithMany()
                    .HasForeignKey("DeviceUUID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

      // The second link to DesignCollections is not cascaded. Deleting a collection does not
      // remove logs that name it only as ReplacedWithDesignCollectionUUID.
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
      // This link is optional, because no IsRequired is given and DesignCollectionUUID is
      // nullable.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                    .WithMany("Devices")
                    .HasForeignKey("DesignCollectionUUID");

      // Deleting a device group deletes its devices. Each device's publication logs, device logs,
      // screenshots and uptime logs then follow, through their own cascading DeviceUUID keys
      // below.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", "DeviceGroup")
                    .WithMany()
                    .HasForeignKey("DeviceGroupUUID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

      // The subscription link is optional and is paired with the Devices collection on
      // SubscriptionDALV2.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                    .WithMany("Devices")
                    .HasForeignKey("SubscriptionUUID");

      b.Navigation("DesignCollection");

      b.Navigation("DeviceGroup");

      b.Navigation("Subscription");
    });

    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
    {
      // A device group's subscription is optional in the same way as a device's.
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

      // The device link is required and cascades, whereas the design collection link just above is
      // optional.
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
      // The null navigation name means a scan job item has no reference to its job. Only
      // ScanJobDALV2.ScanReportItems connects the two, and deleting a job cascades to its items.
      b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", null)
                    .WithMany("ScanReportItems")
                    .HasForeignKey("ScanJobUUID")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
    });

    // Principal-side collections are listed last, once the relationships they belong to have been
    // declared above.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
    {
      b.Navigation("DesignCollectionScreenShots");

      b.Navigation("DesignDevicePublicationLogs");

      b.Navigation("Devices");
    });

    // ScanReportItems is the collection the ScanJobItemDALV2 relationship was bound to through
    // WithMany.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
    {
      b.Navigation("ScanReportItems");
    });

    // A subscription exposes both its device groups and its devices, matching the two WithMany
    // calls that name these collections.
    modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
    {
      b.Navigation("DeviceGroups");

      b.Navigation("Devices");
    });
#pragma warning restore 612, 618
  }
}
