using System;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DeviceModelContext))]
    [Migration("20240701000000_Initial")]
    public partial class Initial : Migration
    {
        /// <summary>
        /// Creates the tables of the model in Initial.Designer.cs's BuildTargetModel; the later migrations
        /// build on them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DesignCollections",
                columns: table => new
                {
                    DesignCollectionUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DesignCollectionBasedOnCollectionUUID = table.Column<string>(type: "TEXT", nullable: true),
                    DesignCollectionCode = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionHash = table.Column<string>(type: "TEXT", nullable: true),
                    DesignCollectionName = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionNotes = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionReadonly = table.Column<bool>(type: "INTEGER", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DesignCollectionResolution_Height = table.Column<int>(type: "INTEGER", nullable: false),
                    DesignCollectionResolution_Width = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DesignCollections", x => x.DesignCollectionUUID);
                });

            migrationBuilder.CreateTable(
                name: "NetworkRanges",
                columns: table => new
                {
                    NetworkRangeUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    AutoSenseLocalNetork = table.Column<bool>(type: "INTEGER", nullable: false),
                    IPAddressEndScan = table.Column<string>(type: "TEXT", nullable: true),
                    IPAddressStartScan = table.Column<string>(type: "TEXT", nullable: true),
                    IncludedInAutoScanning = table.Column<bool>(type: "INTEGER", nullable: false),
                    NetworkRangeCode = table.Column<string>(type: "TEXT", nullable: false),
                    NetworkRangeName = table.Column<string>(type: "TEXT", nullable: false),
                    NetworkRangeNotes = table.Column<string>(type: "TEXT", nullable: false),
                    ScanPorts = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UseDefaultPorts = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NetworkRanges", x => x.NetworkRangeUUID);
                });

            migrationBuilder.CreateTable(
                name: "ScanJobs",
                columns: table => new
                {
                    ScanJobUUID = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FinishedUTC = table.Column<DateTime>(type: "TEXT", nullable: true),
                    InternalNotes = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Notes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScanJobs", x => x.ScanJobUUID);
                });

            migrationBuilder.CreateTable(
                name: "Subscriptions",
                columns: table => new
                {
                    SubscriptionUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NewsFeedType = table.Column<int>(type: "INTEGER", nullable: false),
                    SubscriptionAccessToken = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionCode = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionFeatures = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionIsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    SubscriptionIsDisabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    SubscriptionName = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionNotes = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionTags = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Subscriptions", x => x.SubscriptionUUID);
                });

            migrationBuilder.CreateTable(
                name: "ScanJobItems",
                columns: table => new
                {
                    ScanJobItemUUID = table.Column<string>(type: "TEXT", nullable: false),
                    ExistingDeviceUUIDs = table.Column<string>(type: "TEXT", nullable: false),
                    FinishedUTC = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IPAddressOrHostName = table.Column<string>(type: "TEXT", nullable: false),
                    MissingDeviceUUIDs = table.Column<string>(type: "TEXT", nullable: false),
                    NewDeviceUUIDs = table.Column<string>(type: "TEXT", nullable: false),
                    Ports = table.Column<string>(type: "TEXT", nullable: false),
                    RetryCount = table.Column<int>(type: "INTEGER", nullable: false),
                    SSHPorts = table.Column<string>(type: "TEXT", nullable: false),
                    ScanJobUUID = table.Column<string>(type: "TEXT", nullable: false),
                    StartedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Step1FinishedUTC = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScanJobItems", x => x.ScanJobItemUUID);
                    table.ForeignKey(
                        name: "FK_ScanJobItems_ScanJobs_ScanJobUUID",
                        column: x => x.ScanJobUUID,
                        principalTable: "ScanJobs",
                        principalColumn: "ScanJobUUID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DeviceGroups",
                columns: table => new
                {
                    DeviceGroupUUID = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionUUID = table.Column<string>(type: "TEXT", nullable: true),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeviceGroupCode = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceGroupColor = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceGroupIsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    DeviceGroupName = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceGroupNotes = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceGroups", x => x.DeviceGroupUUID);
                    table.ForeignKey(
                        name: "FK_DeviceGroups_Subscriptions_SubscriptionUUID",
                        column: x => x.SubscriptionUUID,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionUUID");
                });

            migrationBuilder.CreateTable(
                name: "DisplayDevices",
                columns: table => new
                {
                    DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionUUID = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceGroupUUID = table.Column<string>(type: "TEXT", nullable: false),
                    SubscriptionUUID = table.Column<string>(type: "TEXT", nullable: true),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeviceCode = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceName = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceNotes = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceTags = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EnetDevice_IPAddress = table.Column<string>(type: "TEXT", nullable: false),
                    EnetDevice_PhysicalAddress = table.Column<string>(type: "TEXT", nullable: false),
                    EnetDevice_Port = table.Column<ushort>(type: "INTEGER", nullable: false),
                    Resolution_Height = table.Column<int>(type: "INTEGER", nullable: false),
                    Resolution_Width = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DisplayDevices", x => x.DeviceUUID);
                    table.ForeignKey(
                        name: "FK_DisplayDevices_DesignCollections_DesignCollectionUUID",
                        column: x => x.DesignCollectionUUID,
                        principalTable: "DesignCollections",
                        principalColumn: "DesignCollectionUUID");
                    table.ForeignKey(
                        name: "FK_DisplayDevices_DeviceGroups_DeviceGroupUUID",
                        column: x => x.DeviceGroupUUID,
                        principalTable: "DeviceGroups",
                        principalColumn: "DeviceGroupUUID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_DisplayDevices_Subscriptions_SubscriptionUUID",
                        column: x => x.SubscriptionUUID,
                        principalTable: "Subscriptions",
                        principalColumn: "SubscriptionUUID");
                });

            migrationBuilder.CreateTable(
                name: "DesignDevicePublicationLogs",
                columns: table => new
                {
                    DesignDevicePublicationLogUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
                    ReplacedWithDesignCollectionUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ReplacedUTC = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DesignDevicePublicationLogs", x => x.DesignDevicePublicationLogUUID);
                    table.ForeignKey(
                        name: "FK_DesignDevicePublicationLogs_DesignCollections_DesignCollectionUUID",
                        column: x => x.DesignCollectionUUID,
                        principalTable: "DesignCollections",
                        principalColumn: "DesignCollectionUUID",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_DesignDevicePublicationLogs_DesignCollections_ReplacedWithDesignCollectionUUID",
                        column: x => x.ReplacedWithDesignCollectionUUID,
                        principalTable: "DesignCollections",
                        principalColumn: "DesignCollectionUUID");
                    table.ForeignKey(
                        name: "FK_DesignDevicePublicationLogs_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DeviceLogs",
                columns: table => new
                {
                    LogUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
                    ExceptionMessages = table.Column<string>(type: "TEXT", nullable: false),
                    ExceptionNames = table.Column<string>(type: "TEXT", nullable: false),
                    LogLevel = table.Column<int>(type: "INTEGER", nullable: false),
                    LogMessage = table.Column<string>(type: "TEXT", nullable: false),
                    LogNotes = table.Column<string>(type: "TEXT", nullable: false),
                    LogWhenUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    StackTrace = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceLogs", x => x.LogUUID);
                    table.ForeignKey(
                        name: "FK_DeviceLogs_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
                });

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
                    table.PrimaryKey("PK_DeviceNetworkInfos", x => x.DeviceUUID);
                    table.ForeignKey(
                        name: "FK_DeviceNetworkInfos_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DeviceScreenShots",
                columns: table => new
                {
                    DeviceScreenShotUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DesignCollectionUUID = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: true),
                    ETag = table.Column<string>(type: "TEXT", nullable: true),
                    Hash = table.Column<string>(type: "TEXT", nullable: false),
                    Length = table.Column<long>(type: "INTEGER", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Resolution_Height = table.Column<int>(type: "INTEGER", nullable: false),
                    Resolution_Width = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceScreenShots", x => x.DeviceScreenShotUUID);
                    table.ForeignKey(
                        name: "FK_DeviceScreenShots_DesignCollections_DesignCollectionUUID",
                        column: x => x.DesignCollectionUUID,
                        principalTable: "DesignCollections",
                        principalColumn: "DesignCollectionUUID");
                    table.ForeignKey(
                        name: "FK_DeviceScreenShots_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DeviceUptimeLogs",
                columns: table => new
                {
                    DeviceUptimeLogUUID = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceUUID = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    When = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceUptimeLogs", x => x.DeviceUptimeLogUUID);
                    table.ForeignKey(
                        name: "FK_DeviceUptimeLogs_DisplayDevices_DeviceUUID",
                        column: x => x.DeviceUUID,
                        principalTable: "DisplayDevices",
                        principalColumn: "DeviceUUID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "DeviceNetworkInfo_Interface",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceNetworkInfoDALV2DeviceUUID = table.Column<string>(type: "TEXT", nullable: true),
                    Gateways = table.Column<string>(type: "TEXT", nullable: false),
                    IPAddresses = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    OperationalStatus = table.Column<long>(type: "INTEGER", nullable: true),
                    PhysicalAddress = table.Column<string>(type: "TEXT", nullable: false),
                    Speed = table.Column<long>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceNetworkInfo_Interface", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DeviceNetworkInfo_Interface_DeviceNetworkInfos_DeviceNetworkInfoDALV2DeviceUUID",
                        column: x => x.DeviceNetworkInfoDALV2DeviceUUID,
                        principalTable: "DeviceNetworkInfos",
                        principalColumn: "DeviceUUID");
                });

            migrationBuilder.CreateIndex(
                name: "IX_DesignDevicePublicationLogs_DesignCollectionUUID",
                table: "DesignDevicePublicationLogs",
                column: "DesignCollectionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DesignDevicePublicationLogs_DeviceUUID",
                table: "DesignDevicePublicationLogs",
                column: "DeviceUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DesignDevicePublicationLogs_ReplacedWithDesignCollectionUUID",
                table: "DesignDevicePublicationLogs",
                column: "ReplacedWithDesignCollectionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceGroups_SubscriptionUUID",
                table: "DeviceGroups",
                column: "SubscriptionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceLogs_DeviceUUID",
                table: "DeviceLogs",
                column: "DeviceUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceNetworkInfo_Interface_DeviceNetworkInfoDALV2DeviceUUID",
                table: "DeviceNetworkInfo_Interface",
                column: "DeviceNetworkInfoDALV2DeviceUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceScreenShots_DesignCollectionUUID",
                table: "DeviceScreenShots",
                column: "DesignCollectionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceScreenShots_DeviceUUID",
                table: "DeviceScreenShots",
                column: "DeviceUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DeviceUptimeLogs_DeviceUUID",
                table: "DeviceUptimeLogs",
                column: "DeviceUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DisplayDevices_DesignCollectionUUID",
                table: "DisplayDevices",
                column: "DesignCollectionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DisplayDevices_DeviceGroupUUID",
                table: "DisplayDevices",
                column: "DeviceGroupUUID");

            migrationBuilder.CreateIndex(
                name: "IX_DisplayDevices_SubscriptionUUID",
                table: "DisplayDevices",
                column: "SubscriptionUUID");

            migrationBuilder.CreateIndex(
                name: "IX_ScanJobItems_ScanJobUUID",
                table: "ScanJobItems",
                column: "ScanJobUUID");
        }
    }
}
