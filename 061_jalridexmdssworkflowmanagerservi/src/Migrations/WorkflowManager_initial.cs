/*
 * Reverses the initial workflow manager schema by dropping its seven tables when the migration is
 * rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using jalridex.mdss.workflowmanager.service.Data;

#nullable disable

namespace jalridex.mdss.workflowmanager.service.Migrations
{
    public partial class WorkflowManager_initial : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // PostgreSQL refuses to drop a table that another table's foreign key still
            // references, so tables that may hold such references are dropped first.
            migrationBuilder.DropTable(
                name: "remediations");

            migrationBuilder.DropTable(
                name: "scan_workflow_snapshots");

            migrationBuilder.DropTable(
                name: "workflow_filters");

            migrationBuilder.DropTable(
                name: "scan_workflow_snapshots_statistics");

            migrationBuilder.DropTable(
                name: "scans");

            migrationBuilder.DropTable(
                name: "scheduled_scans");

            // scan_workflows is dropped last, after every other table here.
            migrationBuilder.DropTable(
                name: "scan_workflows");
        }
    }
}
