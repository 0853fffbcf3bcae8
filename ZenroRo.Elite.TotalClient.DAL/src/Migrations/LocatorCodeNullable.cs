/*
 * Makes ENETDevices.ENETAutoPhysicalAddress nullable and adds a nullable integer LastLocatorCode
 * column to ENETDevices and DisplayDevices. Entity Framework runs Up when migrating forward and
 * Down, which undoes the same steps, when rolling back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    public partial class LocatorCodeNullable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<string>(
                name: "ENETAutoPhysicalAddress",
                table: "ENETDevices",
                type: "TEXT",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "TEXT");

            // Nullable, so rows already in the table need no default and start with null.
            migrationBuilder.AddColumn<int>(
                name: "LastLocatorCode",
                table: "ENETDevices",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "LastLocatorCode",
                table: "DisplayDevices",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "LastLocatorCode",
                table: "ENETDevices");

            migrationBuilder.DropColumn(
                name: "LastLocatorCode",
                table: "DisplayDevices");

            // Restoring NOT NULL needs a default value, so any row whose address is null becomes
            // an empty string, and rollback loses the difference between null and empty.
            migrationBuilder.AlterColumn<string>(
                name: "ENETAutoPhysicalAddress",
                table: "ENETDevices",
                type: "TEXT",
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "TEXT",
                oldNullable: true);
        }
    }
}
