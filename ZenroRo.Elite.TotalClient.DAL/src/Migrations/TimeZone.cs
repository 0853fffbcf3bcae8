/*
 * Adds a nullable text TimeZoneID column to the DisplayDevices table on upgrade and drops it on
 * rollback, matching the DeviceDALV2 model declared in the TimeZone designer class.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class TimeZone : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing device rows get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "TimeZoneID",
                table: "DisplayDevices",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any time zone IDs already stored.
            migrationBuilder.DropColumn(
                name: "TimeZoneID",
                table: "DisplayDevices");
        }
    }
}
