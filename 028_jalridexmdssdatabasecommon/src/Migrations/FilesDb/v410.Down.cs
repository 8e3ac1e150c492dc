/*
 * Rolls the files database back from v410 by dropping the file_versions table and several sandbox,
 * sanitization and remediation columns, so any data stored in them is lost.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    public partial class v410 : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The whole table and its rows go first, before any column changes on other tables.
            migrationBuilder.DropTable(
                name: "file_versions");

            // Removed ahead of the SandboxVerdict column it is named after, on the same table.
            migrationBuilder.DropIndex(
                name: "IX_scan_results_SandboxVerdict",
                table: "scan_results");

            migrationBuilder.DropColumn(
                name: "SandboxVerdict",
                table: "scan_results");

            migrationBuilder.DropColumn(
                name: "FailedSanitizedFiles",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "FilesBlockedBySandboxCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "ProcessingFailedRemediationCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "RemediatedFiles",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "SanitizedFiles",
                table: "scan_caches");

            // Only this one column leaves object_remediation_actions; the table itself stays.
            migrationBuilder.DropColumn(
                name: "RemediationId",
                table: "object_remediation_actions");

            migrationBuilder.DropColumn(
                name: "ScanResultFileScanInfoFilesBlockedBySandboxCount",
                table: "daily_scan_caches");

            // archive_scan_results loses its SandboxVerdict as well, matching the scan_results
            // drop above.
            migrationBuilder.DropColumn(
                name: "SandboxVerdict",
                table: "archive_scan_results");
        }
    }
}
