/*
 * Rolls back the schema by dropping thirteen tables in a fixed sequence; each DropTable call is
 * queued on the builder and runs in the order written, so the sequence matters wherever one table
 * references another.
 */
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Log and screenshot tables come first so no remaining rows point at tables dropped
            // later.
            migrationBuilder.DropTable(
                name: "DesignDevicePublicationLogs");

            migrationBuilder.DropTable(
                name: "DeviceLogs");

            migrationBuilder.DropTable(
                name: "DeviceNetworkInfo_Interface");

            migrationBuilder.DropTable(
                name: "DeviceScreenShots");

            migrationBuilder.DropTable(
                name: "DeviceUptimeLogs");

            migrationBuilder.DropTable(
                name: "NetworkRanges");

            // ScanJobItems must go before ScanJobs, which follows below.
            migrationBuilder.DropTable(
                name: "ScanJobItems");

            // Dropped only after DeviceNetworkInfo_Interface above.
            migrationBuilder.DropTable(
                name: "DeviceNetworkInfos");

            migrationBuilder.DropTable(
                name: "ScanJobs");

            migrationBuilder.DropTable(
                name: "DisplayDevices");

            migrationBuilder.DropTable(
                name: "DesignCollections");

            migrationBuilder.DropTable(
                name: "DeviceGroups");

            // Subscriptions is dropped last.
            migrationBuilder.DropTable(
                name: "Subscriptions");
        }
    }
}
