/*
 * Changes the FilesDb schema to the model in the companion designer, and back. Up adds nullable
 * columns to scan_results, files, file_versions and daily_scan_caches and drops scan_caches. It
 * moves engine JSON out of files and file_versions into a new core_engines_information table,
 * which scan_results references by CoreEnginesHash. It then narrows many integer and bigint
 * columns to smallint, fills three new boolean flags on files from object_remediation_actions with
 * the help of temporary indexes, and builds covering and partial indexes for per-scan statistics.
 * Down undoes most of these steps and copies engine JSON back into files and file_versions before
 * the new table and its foreign key are removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    /// <inheritdoc />
    public partial class v420 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // #################### TABLESCANRESULTS ####################
            migrationBuilder.AddColumn<string>(
                name: "ScanInstanceUrl",
                table: "scan_results",
                type: "text",
                nullable: true);

            // This column is nullable like ScanInstanceUrl above, and Up never writes it. Every
            // scan_results row that exists before this migration therefore keeps NULL here, and
            // code that reads it must accept a missing snapshot id.
            migrationBuilder.AddColumn<string>(
                name: "ScanWorkflowSnapshotId",
                table: "scan_results",
                type: "text",
                nullable: true);

            // #################### TABLESCANCACHES ####################
            migrationBuilder.AddColumn<long>(
               name: "ApplicationFilesCount",
               table: "scan_caches",
               type: "bigint",
               nullable: true);

            // Each count column on scan_caches is a nullable bigint, so rows already in the table
            // get NULL rather than 0. The table itself is dropped further down in Up, after the
            // matching daily_scan_caches columns have been added.
            migrationBuilder.AddColumn<long>(
                name: "ArchivesFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "AudioVideoFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DiskImageFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DocumentsEncryptedFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DocumentsFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ExecutablesFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "GraphicalFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "MailFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // EF quotes every identifier it emits, so PostgreSQL keeps the exact mixed case of
            // OpenSSlEncryptedFilesCount. Any raw SQL that touches this column must write it in
            // double quotes with the same spelling.
            migrationBuilder.AddColumn<long>(
                name: "OpenSSlEncryptedFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "OtherFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "PdfFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ScannedFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "SkippedFilesScanCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "TextFilesCount",
                table: "scan_caches",
                type: "bigint",
                nullable: true);

            // #################### TABLEFILES ####################
            migrationBuilder.AddColumn<string>(
               name: "Extension",
               table: "files",
               type: "text",
               nullable: true);

            // FileTypeCategory is added here as integer and narrowed to smallint later in this
            // same Up. The designer maps it as short?, and that later AlterColumn depends on this
            // column already existing.
            migrationBuilder.AddColumn<int>(
                name: "FileTypeCategory",
                table: "files",
                type: "integer",
                nullable: true);

            // A NOT NULL column added to a table that may already hold rows needs a default. With
            // defaultValue false, every existing file is treated as not skipped until application
            // code writes otherwise.
            migrationBuilder.AddColumn<bool>(
                name: "SkippedScan",
                table: "files",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // #################### TABLEFILEVERSIONS ####################
            migrationBuilder.AddColumn<string>(
                name: "Extension",
                table: "file_versions",
                type: "text",
                nullable: true);

            // The file_versions copy of FileTypeCategory takes the same path as the one in files:
            // it is added as integer here and narrowed with the other file_versions columns
            // further down, with no values written in between.
            migrationBuilder.AddColumn<int>(
                name: "FileTypeCategory",
                table: "file_versions",
                type: "integer",
                nullable: true);

            // #################### TABLEDAILYSCANCACHES ####################
            migrationBuilder.AddColumn<long>(
               name: "ApplicationFilesCount",
               table: "daily_scan_caches",
               type: "bigint",
               nullable: true);

            // daily_scan_caches gets the same per-category counts as scan_caches. This is the
            // table the designer maps to DailyScanStats, so these columns remain after Up as
            // nullable bigints, with NULL in rows written before the migration.
            migrationBuilder.AddColumn<long>(
                name: "ArchivesFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "AudioVideoFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DiskImageFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DocumentsEncryptedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DocumentsFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ExecutablesFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "GraphicalFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "MailFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "OpenSSlEncryptedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "OtherFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "PdfFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ScannedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "SkippedFilesScanCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // TextFilesCount is the last per-category column added before scan_caches is dropped.
            // The failure, remediation and total counters for daily_scan_caches follow the drop.
            migrationBuilder.AddColumn<long>(
                name: "TextFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // #################### DROPTABLET(ESTIMATION) ####################
            migrationBuilder.DropTable("scan_caches");

            // From this point only daily_scan_caches receives new columns. These counters are
            // nullable like the rest, so a daily row written before this migration reads NULL for
            // each of them, not zero failures.
            migrationBuilder.AddColumn<long>(
                name: "FailedRemediationFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "FailedSanitizedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // Failed and in-progress states each get a count column and a size column. The sizes
            // are bigint because a sum over many files can pass the integer limit of
            // 2,147,483,647. For example, three files of 1,073,741,824 each add up to
            // 3,221,225,472.
            migrationBuilder.AddColumn<long>(
                name: "ProcessingStateFailedCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ProcessingStateFailedSize",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ProcessingStateInProgressFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "ProcessingStateInProgressFilesSize",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // RemediatedFilesCount and SanitizedFilesCount pair with the
            // FailedRemediationFilesCount and FailedSanitizedFilesCount columns added just above,
            // so a daily row can hold both the successful and the failed totals.
            migrationBuilder.AddColumn<long>(
                name: "RemediatedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "SanitizedFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // TotalFilesCount and TotalFilesSize close the daily_scan_caches additions. Every
            // column that Up adds to this table appears as a long? property of DailyScanStats in
            // the designer.
            migrationBuilder.AddColumn<long>(
                name: "TotalFilesCount",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "TotalFilesSize",
                table: "daily_scan_caches",
                type: "bigint",
                nullable: true);

            // #################### CREATETABLECOREENGINESINFORMATION ####################
            migrationBuilder.CreateTable(
                name: "core_engines_information",
                columns: table => new
                {
                    CoreEnginesHash = table.Column<string>(type: "text", nullable: false),
                    Engines = table.Column<IEnumerable<CoreEngine>>(type: "jsonb", nullable: false),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key on CoreEnginesHash allows exactly one row per engine set.
                    // The ON CONFLICT (CoreEnginesHash) clauses in the inserts below
                    // depend on this unique key. The second insert, from file_versions, only
                    // replaces an empty engine list already taken from files.
                    table.PrimaryKey("PK_core_engines_information", x => x.CoreEnginesHash);
                }
            );

            // This index is created before core_engines_information is filled and before the
            // foreign key is added. The two inserts that follow take one row per distinct
            // CoreEnginesHash, and the ORDER BY prefers a joined row whose CoreEngines value is
            // not NULL. When a hash has no joined file row, the LEFT JOIN plus COALESCE
            // stores an empty JSON array instead of NULL, which the non-null Engines column
            // requires. The foreign key that follows needs every non-null scan_results hash to
            // already exist in the new table. Otherwise adding the constraint fails.
            migrationBuilder.CreateIndex(
                name: "IX_scan_results_CoreEnginesHash",
                table: "scan_results",
                column: "CoreEnginesHash");

            // This is v4.0.0 specific optimization to create CoreEngineInformation entities for all existing CoreEngines JSON property.
            // Since CoreEngines were a duplicate property, only the unique hashes was stored in core_engines_informantion
            // This migration will also remove CoreEngines property from files and file_versions as the reference path now goes
            // through scanresult > coreenginesinformation
            
            // Insert core_engines_information records from scan_results
            // Get CoreEngines from files table (should be same for all files in a scan)
            migrationBuilder.Sql(@"
                INSERT INTO core_engines_information (""CoreEnginesHash"", ""Engines"", ""TenantId"", ""LastUpdated"", ""CreatedAt"")
                SELECT DISTINCT ON (sr.""CoreEnginesHash"")
                    sr.""CoreEnginesHash"",
                    COALESCE(f.""CoreEngines""::jsonb, '[]'::jsonb) AS ""Engines"",
                    sr.""TenantId"",
                    NOW() AS ""LastUpdated"",
                    NOW() AS ""CreatedAt""
                FROM scan_results sr
                LEFT JOIN files f ON f.""ScanResultId"" = sr.""Id""
                WHERE sr.""CoreEnginesHash"" IS NOT NULL
                ORDER BY sr.""CoreEnginesHash"", f.""CoreEngines"" IS NULL
                ON CONFLICT (""CoreEnginesHash"") DO NOTHING;
            ");

            // Also populate from file_versions table if needed
            migrationBuilder.Sql(@"
                INSERT INTO core_engines_information (""CoreEnginesHash"", ""Engines"", ""TenantId"", ""LastUpdated"", ""CreatedAt"")
                SELECT DISTINCT ON (sr.""CoreEnginesHash"")
                    sr.""CoreEnginesHash"",
                    COALESCE(f.""CoreEngines""::jsonb, '[]'::jsonb) AS ""Engines"",
                    sr.""TenantId"",
                    NOW() AS ""LastUpdated"",
                    NOW() AS ""CreatedAt""
                FROM scan_results sr
                LEFT JOIN file_versions f ON f.""ScanResultId"" = sr.""Id""
                WHERE sr.""CoreEnginesHash"" IS NOT NULL
                ORDER BY sr.""CoreEnginesHash"", f.""CoreEngines"" IS NULL
                ON CONFLICT (""CoreEnginesHash"") DO UPDATE
                SET ""Engines"" = EXCLUDED.""Engines""
                WHERE core_engines_information.""Engines"" = '[]'::jsonb;
            ");

            // CREATETABLECOREENGINESINFORMATION
            migrationBuilder.AddForeignKey(
                name: "FK_scan_results_core_engines_information_CoreEnginesHash",
                table: "scan_results",
                column: "CoreEnginesHash",
                principalTable: "core_engines_information",
                principalColumn: "CoreEnginesHash",
                onDelete: ReferentialAction.Cascade);

            // ALTER TABLE (Remove CoreEngines from files & file_versions and create core_engines_information) 
            migrationBuilder.DropColumn(
                name: "CoreEngines",
                table: "files");

            // This drop must follow the second INSERT, which reads f."CoreEngines" from
            // file_versions. Dropping the column earlier would make that statement fail on a
            // missing column and stop the migration before the foreign key is added.
            migrationBuilder.DropColumn(
                name: "CoreEngines",
                table: "file_versions");

            // ALTER TABLE (Align remaining SMALLINT on 4.0 e.g. scanresults files) 
            migrationBuilder.AlterColumn<short>(
                name: "Vulnerabilities",
                table: "scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // Changing integer to smallint makes PostgreSQL rewrite the column, and the whole
            // statement fails if any stored value lies outside -32768 to 32767. A TotalDetections
            // of 40000, for instance, would stop the migration at this step.
            migrationBuilder.AlterColumn<short>(
                name: "TotalDetections",
                table: "scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // ScanAllResultI stays NOT NULL, so no default is needed. Only the storage width
            // changes, and existing values are cast in place.
            migrationBuilder.AlterColumn<short>(
                name: "ScanAllResultI",
                table: "scan_results",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // SandboxVerdict is one of the INCLUDE columns of the IX_scan_results_Id index that is
            // rebuilt later in Up. Because this conversion runs first, that index is created over
            // the new smallint type.
            migrationBuilder.AlterColumn<short>(
                name: "SandboxVerdict",
                table: "scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // ResultI is narrowed here in scan_results and again in archive_scan_results below, so
            // both tables end up with the short mapping the designer gives them.
            migrationBuilder.AlterColumn<short>(
                name: "ResultI",
                table: "scan_results",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // DlpVerdict starts as bigint, not integer, so it loses more range than the other
            // columns. Any stored value outside the smallint range makes this conversion fail.
            migrationBuilder.AlterColumn<short>(
                name: "DlpVerdict",
                table: "scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(long),
                oldType: "bigint",
                oldNullable: true);

            // object_identity has the composite key (Id, ObjectIdentityHash), and Type is not part
            // of it. Narrowing Type therefore does not affect the foreign keys from files,
            // file_versions, scan_results and object_identity_actions that point at this table.
            migrationBuilder.AlterColumn<short>(
                name: "Type",
                table: "object_identity",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // ProcessingType is the second column of the (ObjectIdentityHash, ProcessingType)
            // index in the designer. PostgreSQL rebuilds indexes on a column whose type changes,
            // so that index follows the new smallint type.
            migrationBuilder.AlterColumn<short>(
                name: "ProcessingType",
                table: "object_identity",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // ProgressUpload and ProgressScan are non-null on every file row. The conversion keeps
            // their values as long as each fits into the smallint range, and fails the step
            // otherwise.
            migrationBuilder.AlterColumn<short>(
                name: "ProgressUpload",
                table: "files",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<short>(
                name: "ProgressScan",
                table: "files",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // ProcessingState is narrowed before IX_files_statistics_ScanId_Completed_Available,
            // which compares it to 3, is created. That index and its filter are therefore built
            // over the final smallint column.
            migrationBuilder.AlterColumn<short>(
                name: "ProcessingState",
                table: "files",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // ProcessingRetryCount stays nullable, so rows with NULL convert unchanged and only
            // non-null values are range-checked.
            migrationBuilder.AlterColumn<short>(
                name: "ProcessingRetryCount",
                table: "files",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // Up adds this column at integer width and writes nothing into it before this point,
            // so every value is still NULL. The conversion cannot overflow; it only brings the
            // column to the smallint type that the designer expects.
            migrationBuilder.AlterColumn<short>(
                name: "FileTypeCategory",
                table: "files",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // file_versions repeats the files conversions column by column, so the two tables keep
            // matching types for the fields they share.
            migrationBuilder.AlterColumn<short>(
                name: "ProgressUpload",
                table: "file_versions",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<short>(
                name: "ProgressScan",
                table: "file_versions",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<short>(
                name: "ProcessingState",
                table: "file_versions",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<short>(
                name: "ProcessingRetryCount",
                table: "file_versions",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            migrationBuilder.AlterColumn<short>(
                name: "FileTypeCategory",
                table: "file_versions",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            // In archive_scan_results only Vulnerabilities, TotalDetections, ScanAllResultI,
            // ResultI and DlpVerdict are narrowed. SandboxVerdict stays integer here, which
            // matches the int? SandboxVerdict of ArchiveScanResult in the designer.
            migrationBuilder.AlterColumn<short>(
                name: "Vulnerabilities",
                table: "archive_scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            migrationBuilder.AlterColumn<short>(
                name: "TotalDetections",
                table: "archive_scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer",
                oldNullable: true);

            migrationBuilder.AlterColumn<short>(
                name: "ScanAllResultI",
                table: "archive_scan_results",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            migrationBuilder.AlterColumn<short>(
                name: "ResultI",
                table: "archive_scan_results",
                type: "smallint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // As in scan_results, DlpVerdict in archive_scan_results shrinks from bigint, so every
            // stored value must lie between -32768 and 32767 for this step to succeed.
            migrationBuilder.AlterColumn<short>(
                name: "DlpVerdict",
                table: "archive_scan_results",
                type: "smallint",
                nullable: true,
                oldClrType: typeof(long),
                oldType: "bigint",
                oldNullable: true);

            // Migration fix restart processing state
            migrationBuilder.AddColumn<bool>(
                name: "HasAppliedRemediation",
                table: "files",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // All three flags are NOT NULL with default false, so every existing file starts at
            // false. The UPDATE statements below only ever switch a flag to true and never back.
            migrationBuilder.AddColumn<bool>(
                name: "HasAppliedSanitization",
                table: "files",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "HasFailedSanitization",
                table: "files",
                type: "boolean",
                nullable: false,
                defaultValue: false);


            // Create Index for improved performance
            migrationBuilder.Sql(@"
                CREATE INDEX IF NOT EXISTS temp_migration_remediation_fileid_state 
                ON object_remediation_actions (""FileId"", ""FileScanCompletedTime"", ""ObjectActionState"");
            ");

            // This partial index covers only rows whose ObjectActionType is one of the four listed
            // values, the same list the two sanitization updates filter on. The planner can use it
            // only because those queries repeat that exact predicate.
            migrationBuilder.Sql(@"
                CREATE INDEX IF NOT EXISTS temp_migration_sanitization_fileid_type_state 
                ON object_remediation_actions (""FileId"", ""FileScanCompletedTime"", ""ObjectActionType"", ""ObjectActionState"")
                WHERE ""ObjectActionType"" IN (8,16,18,20);
            ");

            // DISTINCT collapses several actions on one file into one (FileId,
            // FileScanCompletedTime) pair, so each file is updated once. The pair matches the
            // composite primary key (Id, ScanCompletedTime) of files. Any action with state 1, of
            // any type, sets HasAppliedRemediation, and files with no such action keep false.
            migrationBuilder.Sql(@"
                WITH remediation_files AS (
                    SELECT DISTINCT ""FileId"", ""FileScanCompletedTime""
                    FROM object_remediation_actions 
                    WHERE ""ObjectActionState"" = 1
                )
                UPDATE files 
                SET ""HasAppliedRemediation"" = true 
                FROM remediation_files rf
                WHERE files.""Id"" = rf.""FileId"" 
                  AND files.""ScanCompletedTime"" = rf.""FileScanCompletedTime"";
            ");

            // The set of rows here is a subset of the remediation update above, since it adds a
            // type filter to the same state test. Any file marked HasAppliedSanitization is
            // therefore also marked HasAppliedRemediation.
            migrationBuilder.Sql(@"
                WITH sanitization_applied_files AS (
                    SELECT DISTINCT ""FileId"", ""FileScanCompletedTime""
                    FROM object_remediation_actions 
                    WHERE ""ObjectActionState"" = 1
                      AND ""ObjectActionType"" IN (8,16,18,20)
                )
                UPDATE files 
                SET ""HasAppliedSanitization"" = true 
                FROM sanitization_applied_files sf
                WHERE files.""Id"" = sf.""FileId"" 
                  AND files.""ScanCompletedTime"" = sf.""FileScanCompletedTime"";
            ");

            // This uses the opposite state test to the update above, so a file can carry both
            // sanitization flags. For example, a file with one action of type 8 in state 1 and one
            // of type 16 in state 2 ends with HasAppliedRemediation, HasAppliedSanitization and
            // HasFailedSanitization all true.
            migrationBuilder.Sql(@"
                WITH sanitization_failed_files AS (
                    SELECT DISTINCT ""FileId"", ""FileScanCompletedTime""
                    FROM object_remediation_actions 
                    WHERE ""ObjectActionState"" <> 1
                      AND ""ObjectActionType"" IN (8,16,18,20)
                )
                UPDATE files 
                SET ""HasFailedSanitization"" = true 
                FROM sanitization_failed_files sf
                WHERE files.""Id"" = sf.""FileId"" 
                  AND files.""ScanCompletedTime"" = sf.""FileScanCompletedTime"";
            ");

            // The temporary indexes are dropped only after all three updates have run, because
            // each update depends on them to find its rows. Neither index appears in the designer
            // model.
            migrationBuilder.Sql(@"
                DROP INDEX IF EXISTS temp_migration_remediation_fileid_state;
            ");

            // IF NOT EXISTS on creation and IF EXISTS on removal mean that an index with either
            // name already present neither blocks the CREATE nor makes the DROP fail.
            migrationBuilder.Sql(@"
                DROP INDEX IF EXISTS temp_migration_sanitization_fileid_type_state;
            ");

			// Keep FK as long as the Scan Result if possible

            migrationBuilder.DropIndex(
                name: "IX_scan_results_Id",
                table: "scan_results");

            // PostgreSQL cannot add INCLUDE columns to an existing index, so IX_scan_results_Id is
            // dropped and built again. The included result columns let lookups by Id read them
            // from the index alone. With CreatedConcurrently false this is a plain CREATE INDEX,
            // which blocks writes to scan_results while it builds.
            migrationBuilder.CreateIndex(
                name: "IX_scan_results_Id",
                table: "scan_results",
                column: "Id")
                .Annotation("Npgsql:CreatedConcurrently", false)
                .Annotation("Npgsql:IndexInclude", new[] { "ResultI", "ScanAllResultI", "HasVulnerability", "DlpVerdict", "SandboxVerdict" });

            // Keyed by ScanId and ScanCompletedTime, this index carries the state, size, category,
            // skip, remediation and sanitization flags and ids as included columns. Per-scan
            // statistics queries that read only those fields can then be answered from the index
            // without visiting the table rows.
            migrationBuilder.CreateIndex(
                name: "IX_files_statistics_ScanId_Completed",
                table: "files",
                columns: new[] { "ScanId", "ScanCompletedTime" },
                filter: "\"ScanCompletedTime\" IS NOT NULL")
                .Annotation("Npgsql:CreatedConcurrently", false)
                .Annotation("Npgsql:IndexInclude", new[] { "ProcessingState", "Size", "FileTypeCategory", "SkippedScan", "HasAppliedRemediation", "HasAppliedSanitization", "HasFailedSanitization", "Id", "ScanResultId" });

            // This index has the same keys as the one above, but its filter keeps only rows whose
            // ProcessingState equals 3, and it includes fewer columns. A query must repeat that
            // state condition for the planner to choose it.
            migrationBuilder.CreateIndex(
                name: "IX_files_statistics_ScanId_Completed_Available",
                table: "files",
                columns: new[] { "ScanId", "ScanCompletedTime" },
                filter: "\"ScanCompletedTime\" IS NOT NULL AND \"ProcessingState\" = 3")
                .Annotation("Npgsql:CreatedConcurrently", false)
                .Annotation("Npgsql:IndexInclude", new[] { "Size", "FileTypeCategory", "SkippedScan", "ScanResultId" });

            // This partial index holds only files with a ProcessingFailedTime, keyed by ScanId and
            // that time, with state and size included. The plainer
            // IX_files_statistics_ScanId_failed at the end of Up has the same keys and filter but
            // no included columns.
            migrationBuilder.CreateIndex(
                name: "IX_files_statistics_ScanId_failed_inclusive",
                table: "files",
                columns: new[] { "ScanId", "ProcessingFailedTime" },
                filter: "\"ProcessingFailedTime\" IS NOT NULL",
                unique: false)
                .Annotation("Npgsql:CreatedConcurrently", false)
                .Annotation("Npgsql:IndexInclude", new[] { "ProcessingState", "Size" });

            // FileTypeCategory is the third key column here, so this index is built after
            // FileTypeCategory was added and narrowed earlier in Up. It serves per-scan grouping
            // by category, with ProcessingState included.
            migrationBuilder.CreateIndex(
                name: "IX_files_ScanId_ScanCompletedTime_FileTypeCategory",
                table: "files",
                columns: new[] { "ScanId", "ScanCompletedTime", "FileTypeCategory" },
                filter: "\"ScanCompletedTime\" IS NOT NULL")
                .Annotation("Npgsql:CreatedConcurrently", false)
                .Annotation("Npgsql:IndexInclude", new[] { "ProcessingState" });

            // Left for production migration, not needed for the dev branch
            migrationBuilder.CreateIndex(
                name: "IX_files_statistics_ScanId_failed",
                table: "files",
                columns: new[] { "ScanId", "ProcessingFailedTime" },
                filter: "\"ProcessingFailedTime\" IS NOT NULL",
                unique: false)
                .Annotation("Npgsql:CreatedConcurrently", false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // TABLESCANRESULTS
            migrationBuilder.DropColumn(
                name: "ScanInstanceUrl",
                table: "scan_results");

            // Dropping the two scan_results columns discards every snapshot id and instance URL
            // written since Up. Nothing copies them elsewhere first.
            migrationBuilder.DropColumn(
                name: "ScanWorkflowSnapshotId",
                table: "scan_results");

            // scan_caches comes back empty. The rows removed when Up dropped the table are not
            // restored, and its data must be rebuilt by application code if needed.
            migrationBuilder.CreateTable(
                name: "scan_caches",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    AllowedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ApplicationFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ArchivesFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    AudioVideoFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    BlockedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    DiskImageFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    DocumentsEncryptedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    DocumentsFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ExecutablesFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    FailedRemediationFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    FailedSanitizedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    FilesWithSensitiveDataCount = table.Column<long>(type: "bigint", nullable: true),
                    FilesWithVulnerabilitiesCount = table.Column<long>(type: "bigint", nullable: true),
                    GraphicalFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    InfectedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    LastUpdated = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    MailFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    OpenSSlEncryptedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    OtherFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    PdfFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ProcessingStateFailedCount = table.Column<long>(type: "bigint", nullable: true),
                    ProcessingStateFailedSize = table.Column<long>(type: "bigint", nullable: true),
                    ProcessingStateInProgressFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ProcessingStateInProgressFilesSize = table.Column<long>(type: "bigint", nullable: true),
                    RemediatedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    SanitizedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    ScanId = table.Column<string>(type: "text", nullable: true),
                    ScannedFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    SkippedFilesScanCount = table.Column<long>(type: "bigint", nullable: true),
                    TenantId = table.Column<string>(type: "text", nullable: true),
                    TextFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    TotalFilesCount = table.Column<long>(type: "bigint", nullable: true),
                    TotalFilesSize = table.Column<long>(type: "bigint", nullable: true)
                },
                constraints: table =>
                {
                    // PK_scan_caches makes Id unique. ScanId is an ordinary nullable column here,
                    // with no index of its own.
                    table.PrimaryKey("PK_scan_caches", x => x.Id);
                });

            // TABLESCANCACHES
            migrationBuilder.DropColumn(
                name: "ApplicationFilesCount",
                table: "scan_caches");

            // These drops remove per-category count columns that the CreateTable above has just
            // declared. As a result, the scan_caches left by Down has no ApplicationFilesCount
            // through TextFilesCount columns.
            migrationBuilder.DropColumn(
                name: "ArchivesFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "AudioVideoFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "DiskImageFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "DocumentsEncryptedFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "DocumentsFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "ExecutablesFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "GraphicalFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "MailFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "OpenSSlEncryptedFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "OtherFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "PdfFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "ScannedFilesCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "SkippedFilesScanCount",
                table: "scan_caches");

            migrationBuilder.DropColumn(
                name: "TextFilesCount",
                table: "scan_caches");

            // TABLEFILES
            migrationBuilder.DropColumn(
                name: "Extension",
                table: "files");

            // SkippedScan values are lost here, because nothing reads them out before the drop.
            migrationBuilder.DropColumn(
                name: "SkippedScan",
                table: "files");

            // TABLEFILEVERSIONS
            migrationBuilder.DropColumn(
                name: "Extension",
                table: "file_versions");

            // TABLEDAILYSCANSCACHES
            migrationBuilder.DropColumn(
                name: "ApplicationFilesCount",
                table: "daily_scan_caches");

            // Every column that Up added to daily_scan_caches is dropped in this run, so the
            // per-day counts collected since Up do not survive Down.
            migrationBuilder.DropColumn(
                name: "ArchivesFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "AudioVideoFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "DiskImageFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "DocumentsEncryptedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "DocumentsFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ExecutablesFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "GraphicalFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "MailFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "OpenSSlEncryptedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "OtherFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "PdfFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ScannedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "SkippedFilesScanCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "TextFilesCount",
                table: "daily_scan_caches");

            // The failure, remediation and total counters follow the per-category drops. None of
            // them is referenced by an index or constraint in this migration, so their order does
            // not matter.
            migrationBuilder.DropColumn(
                name: "FailedRemediationFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "FailedSanitizedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ProcessingStateFailedCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ProcessingStateFailedSize",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ProcessingStateInProgressFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "ProcessingStateInProgressFilesSize",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "RemediatedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "SanitizedFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "TotalFilesCount",
                table: "daily_scan_caches");

            migrationBuilder.DropColumn(
                name: "TotalFilesSize",
                table: "daily_scan_caches");

            // This column is nullable because the UPDATE below fills it only for files whose
            // ScanResultId leads through scan_results to an existing core_engines_information row.
            // Every other file keeps NULL. file_versions gets its CoreEngines column back in the
            // same way.
            migrationBuilder.AddColumn<ICollection<CoreEngine>>(
                name: "CoreEngines",
                table: "files",
                type: "jsonb",
                nullable: true);

            // The jsonb column is declared here as ICollection<CoreEngine>, while Up's CreateTable
            // used IEnumerable<CoreEngine> for Engines. Both are jsonb in the database, so the
            // UPDATE below can assign Engines directly without a cast.
            migrationBuilder.AddColumn<ICollection<CoreEngine>>(
                name: "CoreEngines",
                table: "file_versions",
                type: "jsonb",
                nullable: true);

            // This is v4.0.0 revert, restoring the CoreEngines path back to the 3.9 path
            migrationBuilder.Sql(@"
                UPDATE files f
                SET ""CoreEngines"" = cei.""Engines""
                FROM scan_results sr
                INNER JOIN core_engines_information cei ON cei.""CoreEnginesHash"" = sr.""CoreEnginesHash""
                WHERE f.""ScanResultId"" = sr.""Id"";

                UPDATE file_versions fv
                SET ""CoreEngines"" = cei.""Engines""
                FROM scan_results sr
                INNER JOIN core_engines_information cei ON cei.""CoreEnginesHash"" = sr.""CoreEnginesHash""
                WHERE fv.""ScanResultId"" = sr.""Id"";
            ");

            // The foreign key, its index and the table must be removed only after the UPDATE above
            // has copied Engines back into files and file_versions. The foreign key has to go before DropTable,
            // because the constraint on scan_results depends on the table.
            migrationBuilder.DropForeignKey(
                name: "FK_scan_results_core_engines_information_CoreEnginesHash",
                table: "scan_results");

            // IX_scan_results_CoreEnginesHash was created in Up just before the engine table was
            // filled. Removing it leaves scan_results.CoreEnginesHash as a plain text column with
            // no index and no constraint.
            migrationBuilder.DropIndex(
                name: "IX_scan_results_CoreEnginesHash",
                table: "scan_results");

            // Dropping this table discards every stored engine set. From here on, only files and
            // file_versions rows filled by the UPDATE above still hold engine data.
            migrationBuilder.DropTable(
                name: "core_engines_information");

            // Widening smallint back to integer always succeeds, because every smallint value fits
            // into integer. Existing values convert unchanged.
            migrationBuilder.AlterColumn<int>(
                name: "Vulnerabilities",
                table: "scan_results",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "TotalDetections",
                table: "scan_results",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "ScanAllResultI",
                table: "scan_results",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "SandboxVerdict",
                table: "scan_results",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "ResultI",
                table: "scan_results",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            // DlpVerdict returns to bigint in scan_results. Values pass through unchanged, since
            // any smallint value fits.
            migrationBuilder.AlterColumn<long>(
                name: "DlpVerdict",
                table: "scan_results",
                type: "bigint",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            // The object_identity columns go back to integer. Neither is part of the table's
            // composite key, so the referencing foreign keys are unaffected.
            migrationBuilder.AlterColumn<int>(
                name: "Type",
                table: "object_identity",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProcessingType",
                table: "object_identity",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            // The files columns go back to integer in the same order Up narrowed them.
            // FileTypeCategory is widened here even though it is dropped further down in Down.
            migrationBuilder.AlterColumn<int>(
                name: "ProgressUpload",
                table: "files",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProgressScan",
                table: "files",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProcessingState",
                table: "files",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProcessingRetryCount",
                table: "files",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "FileTypeCategory",
                table: "files",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            // file_versions mirrors the files widening, so the shared columns match again after
            // Down.
            migrationBuilder.AlterColumn<int>(
                name: "ProgressUpload",
                table: "file_versions",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProgressScan",
                table: "file_versions",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProcessingState",
                table: "file_versions",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ProcessingRetryCount",
                table: "file_versions",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "FileTypeCategory",
                table: "file_versions",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            // In archive_scan_results the same five columns that Up narrowed are widened again,
            // and SandboxVerdict stays as it is.
            migrationBuilder.AlterColumn<int>(
                name: "Vulnerabilities",
                table: "archive_scan_results",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "TotalDetections",
                table: "archive_scan_results",
                type: "integer",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            migrationBuilder.AlterColumn<int>(
                name: "ScanAllResultI",
                table: "archive_scan_results",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<int>(
                name: "ResultI",
                table: "archive_scan_results",
                type: "integer",
                nullable: false,
                oldClrType: typeof(short),
                oldType: "smallint");

            migrationBuilder.AlterColumn<long>(
                name: "DlpVerdict",
                table: "archive_scan_results",
                type: "bigint",
                nullable: true,
                oldClrType: typeof(short),
                oldType: "smallint",
                oldNullable: true);

            // Keep FK as long as the Scan Result if possible

            migrationBuilder.DropIndex(
                name: "IX_scan_results_Id",
                table: "scan_results");

            // Both failed-time indexes are removed through EF here. The two Completed indexes
            // below use raw SQL with IF EXISTS, so Down still succeeds if those two are already
            // absent.
            migrationBuilder.DropIndex(
                name: "IX_files_statistics_ScanId_failed",
                table: "files");

            migrationBuilder.DropIndex(
                name: "IX_files_statistics_ScanId_failed_inclusive",
                table: "files");

            // The name is quoted because it is mixed case. Unquoted, PostgreSQL would fold it to
            // lower case and IF EXISTS would silently find nothing to drop.
            migrationBuilder.Sql(@"
                DROP INDEX IF EXISTS ""IX_files_statistics_ScanId_Completed"";
            ");

            migrationBuilder.Sql(@"
                DROP INDEX IF EXISTS ""IX_files_statistics_ScanId_Completed_Available"";
            ");

            // FileTypeCategory is a key column of this index, so the index is removed before the
            // column itself is dropped below.
            migrationBuilder.DropIndex(
                name: "IX_files_ScanId_ScanCompletedTime_FileTypeCategory",
                table: "files");

            // The three flags are dropped with their values. They can be rebuilt from
            // object_remediation_actions by the same three UPDATE statements that Up runs.
            migrationBuilder.DropColumn(
                name: "HasAppliedRemediation",
                table: "files");

            migrationBuilder.DropColumn(
                name: "HasAppliedSanitization",
                table: "files");

            migrationBuilder.DropColumn(
                name: "HasFailedSanitization",
                table: "files");

            // FileTypeCategory is dropped from files only after every index that uses it is gone.
            // Its category values are lost.
            migrationBuilder.DropColumn(
                name: "FileTypeCategory",
                table: "files");

            // The file_versions copy of FileTypeCategory goes the same way, which leaves both
            // tables without the column they gained in Up.
            migrationBuilder.DropColumn(
                name: "FileTypeCategory",
                table: "file_versions");

            // IX_scan_results_Id is recreated as a plain index on Id, without the INCLUDE list
            // that Up gave it. Between the drop above and this point, scan_results has only its
            // primary key on Id.
            migrationBuilder.CreateIndex(
                name: "IX_scan_results_Id",
                table: "scan_results",
                column: "Id");
        }
    }
}
