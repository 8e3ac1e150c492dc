/*
 * Extends a PostgreSQL files database schema through Entity Framework Core in one forward step.
 * Nullable columns are first added to scan_results, archive_scan_results, scan_caches,
 * daily_scan_caches and object_remediation_actions. Then a file_versions table is created with
 * foreign keys to four tables that must already exist, and finally indexes are built on it. The
 * indexes must come after CreateTable because they name file_versions columns. Since none of the
 * added columns sets a default, existing rows hold NULL in them afterwards.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using jalridex.mdss.database.common;
using System.Collections.Generic;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    /// <inheritdoc />
    public partial class v410 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so scan_results rows that already exist read NULL here,
            // not a verdict of 0; the index created near the end covers this column.
            migrationBuilder.AddColumn<int>(
                name: "SandboxVerdict",
                table: "scan_results",
                type: "integer",
                nullable: true);

            // Each new scan_caches counter is a nullable bigint, so rows cached before this
            // migration have NULL in it rather than a zero count.
            migrationBuilder.AddColumn<long>(
                name: "FailedSanitizedFiles",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // Second of the five counters added to scan_caches in this step.
            migrationBuilder.AddColumn<long>(
                name: "FilesBlockedBySandboxCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // Also nullable: a NULL here and a stored 0 remain distinct values.
            migrationBuilder.AddColumn<long>(
                name: "ProcessingFailedRemediationCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // Same bigint type and nullability as the other scan_caches counters.
            migrationBuilder.AddColumn<long>(
                name: "RemediatedFiles",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // Last scan_caches counter added here.
            migrationBuilder.AddColumn<long>(
                name: "SanitizedFiles",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // Free-form text with no foreign key or index created for it in this migration.
            migrationBuilder.AddColumn<string>(
                name: "RemediationId",
                table: "object_remediation_actions",
                type: "text",
                nullable: true);

            // Of the sandbox and remediation counters added to scan_caches, only the
            // sandbox-blocked count is added to daily_scan_caches, under this longer column name.
            migrationBuilder.AddColumn<long>(
                name: "ScanResultFileScanInfoFilesBlockedBySandboxCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // Same integer column as on scan_results, but no index on the archive table's verdict
            // is created in this migration.
            migrationBuilder.AddColumn<int>(
                name: "SandboxVerdict",
                table: "archive_scan_results",
                type: "integer",
                nullable: true);

            // Id is a text primary key with no default or identity strategy, so inserts must
            // supply it. Engines is a jsonb column mapped to a collection of CoreEngine, stored as
            // one JSON document per row. ScanResultId, ArchiveScanResultId and
            // ObjectRemediationActionId are nullable, so a version may link to none of those rows,
            // while FileAction is required.
            migrationBuilder.CreateTable(
                name: "file_versions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    FileId = table.Column<string>(type: "text", nullable: false),
                    FileType = table.Column<string>(type: "text", nullable: false),
                    FileScanCompletedTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    FileScanErrorMessage = table.Column<string>(type: "text", nullable: true),
                    ObjectIdentityId = table.Column<string>(type: "text", nullable: false),
                    ObjectIdentityHash = table.Column<string>(type: "text", nullable: false),
                    FileScanResult = table.Column<int>(type: "integer", nullable: false),
                    FileScanProgressPercentage = table.Column<int>(type: "integer", nullable: false),
                    RiskScore = table.Column<int>(type: "integer", nullable: false),
                    LicenseSignature = table.Column<string>(type: "text", nullable: true),
                    ObjectScannedStarted = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    ObjectScannedCompleted = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    FileSize = table.Column<long>(type: "bigint", nullable: false),
                    ScanResultId = table.Column<long>(type: "bigint", nullable: true),
                    ArchiveScanResultId = table.Column<long>(type: "bigint", nullable: true),
                    ExpectedQueueTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    ExpectedScanTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    ActualScanTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    ObjectRemediationActionId = table.Column<int>(type: "integer", nullable: true),
                    Engines = table.Column<ICollection<CoreEngine>>(type: "jsonb", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    EngineVersion = table.Column<string>(type: "text", nullable: true),
                    FileMd5 = table.Column<string>(type: "text", nullable: false),
                    FileSha1 = table.Column<string>(type: "text", nullable: false),
                    ThreatName = table.Column<string>(type: "text", nullable: true),
                    ThreatType = table.Column<string>(type: "text", nullable: true),
                    FileSha256 = table.Column<string>(type: "text", nullable: false),
                    Filename = table.Column<string>(type: "text", nullable: false),
                    ActiveContentCat = table.Column<string>(type: "text", nullable: false),
                    MitreTactique = table.Column<string>(type: "text", nullable: false),
                    FileAction = table.Column<long>(type: "bigint", nullable: false),
                    PrioritizationTime = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    MitreTechnique = table.Column<string>(type: "text", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // Any duplicate Id is rejected by this constraint.
                    table.PrimaryKey("PK_file_versions", x => x.Id);
                    // No onDelete is given, so the constraint uses NO ACTION. PostgreSQL then
                    // refuses to delete an archive_scan_results row while a version still
                    // references it.
                    table.ForeignKey(
                        name: "FK_file_versions_archive_scan_results_ArchiveScanResultId",
                        column: x => x.ArchiveScanResultId,
                        principalTable: "archive_scan_results",
                        principalColumn: "Id");
                    // FileAction is non-nullable, so every version row must point at an existing
                    // file_actions row when it is inserted.
                    table.ForeignKey(
                        name: "FK_file_versions_file_actions_FileAction",
                        column: x => x.FileAction,
                        principalTable: "file_actions",
                        principalColumn: "Id");
                    // The name is cut with a tilde to fit PostgreSQL's 63-character identifier
                    // limit. Any later step that drops or renames this constraint has to use
                    // exactly this string.
                    table.ForeignKey(
                        name: "FK_file_versions_object_remediation_actions_ObjectRemediationA~",
                        column: x => x.ObjectRemediationActionId,
                        principalTable: "object_remediation_actions",
                        principalColumn: "Id");
                    // Like the other links, this key blocks deleting a referenced scan_results
                    // row.
                    table.ForeignKey(
                        name: "FK_file_versions_scan_results_ScanResultId",
                        column: x => x.ScanResultId,
                        principalTable: "scan_results",
                        principalColumn: "Id");
                });

            // Supports filtering scan_results by sandbox verdict. Rows with NULL are also stored
            // in this B-tree index.
            migrationBuilder.CreateIndex(
                name: "IX_scan_results_SandboxVerdict",
                table: "scan_results",
                column: "SandboxVerdict");

            // The composite order lets PostgreSQL find all versions of one FileId sorted by
            // completion time. The leading FileId column also serves lookups by FileId alone.
            migrationBuilder.CreateIndex(
                name: "IX_file_versions_FileId_FileScanCompletedTime",
                table: "file_versions",
                columns: new[] { "FileId", "FileScanCompletedTime" });

            migrationBuilder.CreateIndex(
                name: "IX_file_versions_Id",
                table: "file_versions",
                column: "Id");

            // Matches lookups on the identity id and hash pair. A query on ObjectIdentityHash
            // alone cannot use this leading-column order efficiently.
            migrationBuilder.CreateIndex(
                name: "IX_file_versions_ObjectIdentityId_ObjectIdentityHash",
                table: "file_versions",
                columns: new[] { "ObjectIdentityId", "ObjectIdentityHash" });

            // PostgreSQL does not index foreign-key columns by itself. This index speeds joins
            // from scan_results and the reference checks run when a scan_results row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_file_versions_ScanResultId",
                table: "file_versions",
                column: "ScanResultId");
        }
    }
}
