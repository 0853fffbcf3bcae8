/*
 * Alters the ENETDevices table: Up replaces the unique constraint on ENETIPAddress with a unique
 * index and adds two required text columns, and Down undoes these steps in reverse order, so the
 * IP address stays unique in both schema states.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class Enet_Discovery_ext : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropUniqueConstraint(
                name: "AK_ENETDevices_ENETIPAddress",
                table: "ENETDevices");

            // Existing rows get an empty string here, because a non-nullable column cannot be
            // added to a populated table without a default.
            migrationBuilder.AddColumn<string>(
                name: "ENETAutoPhysicalAddress",
                table: "ENETDevices",
                type: "TEXT",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "ENETOwner",
                table: "ENETDevices",
                type: "TEXT",
                nullable: false,
                defaultValue: "");

            // Restores the uniqueness of ENETIPAddress that was lost when the constraint was
            // dropped above, this time as an index.
            migrationBuilder.CreateIndex(
                name: "IX_ENETDevices_ENETIPAddress",
                table: "ENETDevices",
                column: "ENETIPAddress",
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_ENETDevices_ENETIPAddress",
                table: "ENETDevices");

            migrationBuilder.DropColumn(
                name: "ENETAutoPhysicalAddress",
                table: "ENETDevices");

            migrationBuilder.DropColumn(
                name: "ENETOwner",
                table: "ENETDevices");

            // Added last, after the index is gone, so ENETIPAddress is again unique through the
            // constraint alone.
            migrationBuilder.AddUniqueConstraint(
                name: "AK_ENETDevices_ENETIPAddress",
                table: "ENETDevices",
                column: "ENETIPAddress");
        }
    }
}
