/*
 * Adds an ENETDevices table to the device database and removes it again on rollback. Up creates
 * the table with a text primary key and a unique IP address column. Down drops the whole table.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CS8981

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class AddENETv2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All nine columns are NOT NULL, so every insert must supply each value. Notes and
            // tags need at least an empty string.
            migrationBuilder.CreateTable(
                name: "ENETDevices",
                columns: table => new
                {
                    ENETUUID = table.Column<string>(type: "TEXT", nullable: false),
                    ENETCode = table.Column<string>(type: "TEXT", nullable: false),
                    ENETColor = table.Column<string>(type: "TEXT", nullable: false),
                    ENETIPAddress = table.Column<string>(type: "TEXT", nullable: false),
                    ENETName = table.Column<string>(type: "TEXT", nullable: false),
                    ENETNotes = table.Column<string>(type: "TEXT", nullable: false),
                    ENETTags = table.Column<string>(type: "TEXT", nullable: false),
                    AddedUTC = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedUTC = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ENETDevices", x => x.ENETUUID);
                    // No two rows may share an IP address, and inserting a duplicate fails. As an
                    // alternate key, this column can also be the target of foreign keys.
                    table.UniqueConstraint("AK_ENETDevices_ENETIPAddress", x => x.ENETIPAddress);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every stored row and both key constraints.
            migrationBuilder.DropTable(
                name: "ENETDevices");
        }
    }
}
