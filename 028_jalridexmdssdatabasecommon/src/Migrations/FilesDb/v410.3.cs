/*
 * Gives the file_versions table a four-column composite primary key, then links it to the files,
 * object_identity and scan_results tables through foreign keys, in that order, when Entity
 * Framework Core applies this migration.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    /// <inheritdoc />
    public partial class v410 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows may share a FileId as long as the scan times or the object identity differ.
            migrationBuilder.AddPrimaryKey(
                name: "PK_file_versions",
                table: "file_versions",
                columns: new[] { "FileId", "FileScanCompletedTime", "ObjectIdentityId", "FileCompletedScanTime" });

            // Cascade delete: removing the matching files row also removes its file_versions rows.
            migrationBuilder.AddForeignKey(
                name: "FK_file_versions_files_FileId_FileScanCompletedTime",
                table: "file_versions",
                columns: new[] { "FileId", "FileScanCompletedTime" },
                principalTable: "files",
                principalColumns: new[] { "Id", "ScanCompletedTime" },
                onDelete: ReferentialAction.Cascade);

            // Both the id and the hash must match an existing object_identity row.
            migrationBuilder.AddForeignKey(
                name: "FK_file_versions_object_identity_ObjectIdentityId_ObjectIdenti~",
                table: "file_versions",
                columns: new[] { "ObjectIdentityId", "ObjectIdentityHash" },
                principalTable: "object_identity",
                principalColumns: new[] { "Id", "ObjectIdentityHash" },
                onDelete: ReferentialAction.Cascade);

            // With no onDelete given, EF Core uses no action here.
            migrationBuilder.AddForeignKey(
                name: "FK_file_versions_scan_results_ScanResultId",
                table: "file_versions",
                column: "ScanResultId",
                principalTable: "scan_results",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
