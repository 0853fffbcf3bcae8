/*
 * Adds three nullable TEXT columns (ExecutablePath, ParamConfigFilename, ProgramVersion) to
 * DisplayDevices when applied, and Down drops the same three so the step can be rolled back. The
 * partial Addversion's BuildTargetModel records the model as it stands after this step.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class Addversion : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing DisplayDevices rows get NULL and need no
            // default value.
            migrationBuilder.AddColumn<string>(
                name: "ExecutablePath",
                table: "DisplayDevices",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ParamConfigFilename",
                table: "DisplayDevices",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ProgramVersion",
                table: "DisplayDevices",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any values already stored in them, so rolling back
            // loses the recorded paths, filenames and versions.
            migrationBuilder.DropColumn(
                name: "ExecutablePath",
                table: "DisplayDevices");

            migrationBuilder.DropColumn(
                name: "ParamConfigFilename",
                table: "DisplayDevices");

            migrationBuilder.DropColumn(
                name: "ProgramVersion",
                table: "DisplayDevices");
        }
    }
}
