using System;
using System.Collections.Generic;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    [DbContext(typeof(FilesDbContext))]
    [Migration("20251124114704_v4.2.0")]
    partial class v420
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.1")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("jalridex.mdss.database.common.ArchiveScanResult", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<string>("CoreScanResult")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("CoreScanResult");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<short?>("DlpVerdict")
                        .HasColumnType("smallint");

                    b.Property<bool?>("HasVulnerability")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ParentId")
                        .HasColumnType("text");

                    b.Property<short>("ResultI")
                        .HasColumnType("smallint");

                    b.Property<int?>("SandboxVerdict")
                        .HasColumnType("integer");

                    b.Property<short>("ScanAllResultI")
                        .HasColumnType("smallint");

                    b.Property<string>("ScanResultId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<short?>("TotalDetections")
                        .HasColumnType("smallint");

                    b.Property<short?>("Vulnerabilities")
                        .HasColumnType("smallint");

                    b.HasKey("Id");

                    b.HasIndex("DlpVerdict");

                    b.HasIndex("HasVulnerability");

                    b.HasIndex("Id");

                    b.HasIndex("ResultI");

                    b.HasIndex("ScanAllResultI");

                    b.HasIndex("ScanResultId");

                    b.HasIndex("TotalDetections");

                    b.HasIndex("Vulnerabilities");

                    b.ToTable("archive_scan_results", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.CoreEnginesInformation", b =>
                {
                    b.Property<string>("CoreEnginesHash")
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<System.Collections.Generic.IEnumerable<CoreEngine>>("Engines")
                        .IsRequired()
                        .HasColumnType("jsonb");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("CoreEnginesHash");

                    b.ToTable("core_engines_information", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.CoreScanResult", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<string>("CoreEnginesHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("CoreScanResult")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<short?>("DlpVerdict")
                        .HasColumnType("smallint");

                    b.Property<bool?>("HasVulnerability")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ObjectIdentityHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<short>("ResultI")
                        .HasColumnType("smallint");

                    b.Property<short?>("SandboxVerdict")
                        .HasColumnType("smallint");

                    b.Property<short>("ScanAllResultI")
                        .HasColumnType("smallint");

                    b.Property<string>("ScanInstanceUrl")
                        .HasColumnType("text");

                    b.Property<string>("ScanWorkflowSnapshotId")
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<short?>("TotalDetections")
                        .HasColumnType("smallint");

                    b.Property<short?>("Vulnerabilities")
                        .HasColumnType("smallint");

                    b.HasKey("Id");

                    b.HasIndex("CoreEnginesHash");

                    b.HasIndex("DlpVerdict");

                    b.HasIndex("HasVulnerability");

                    b.HasIndex("Id")
                        .HasAnnotation("Npgsql:CreatedConcurrently", false);

                    NpgsqlIndexBuilderExtensions.IncludeProperties(b.HasIndex("Id"), new[] { "ResultI", "ScanAllResultI", "HasVulnerability", "DlpVerdict", "SandboxVerdict" });

                    b.HasIndex("ResultI");

                    b.HasIndex("SandboxVerdict");

                    b.HasIndex("ScanAllResultI");

                    b.HasIndex("TotalDetections");

                    b.HasIndex("Vulnerabilities");

                    b.HasIndex("ObjectIdentityId", "ObjectIdentityHash");

                    b.ToTable("scan_results", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.DailyScanStats", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<long?>("ApplicationFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ArchivesFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("AudioVideoFilesCount")
                        .HasColumnType("bigint");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("DiskImageFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("DocumentsEncryptedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("DocumentsFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ExecutablesFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("FailedRemediationFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("FailedSanitizedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("GraphicalFilesCount")
                        .HasColumnType("bigint");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("MailFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("OpenSSlEncryptedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("OtherFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("PdfFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateCanceledCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateCanceledSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateFailedCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateFailedSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateInProgressFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ProcessingStateInProgressFilesSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("RemediatedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("SanitizedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<string>("ScanId")
                        .HasColumnType("text");

                    b.Property<long?>("ScanResultFileScanInfoFilesBlockedBySandboxCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoAllowedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoAllowedFilesSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoBlockedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoBlockedFilesSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoFilesWithSensitiveDataCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoFilesWithVulnerabilitiesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoInfectedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoProcessedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScanResultProcessInfoProcessedFilesSize")
                        .HasColumnType("bigint");

                    b.Property<long?>("ScannedFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("SkippedFilesScanCount")
                        .HasColumnType("bigint");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<long?>("TextFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("TotalFilesCount")
                        .HasColumnType("bigint");

                    b.Property<long?>("TotalFilesSize")
                        .HasColumnType("bigint");

                    b.HasKey("Id");

                    b.HasIndex("ScanId");

                    b.ToTable("daily_scan_caches", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.File", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<DateTime>("ScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("Created")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DiscoveryStarted")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long>("DiscoveryStartedDaySec")
                        .HasColumnType("bigint");

                    b.Property<string>("ExceptionDetails")
                        .HasColumnType("text");

                    b.Property<string>("Extension")
                        .HasColumnType("text");

                    b.Property<short?>("FileTypeCategory")
                        .HasColumnType("smallint");

                    b.Property<bool>("HasAppliedRemediation")
                        .HasColumnType("boolean");

                    b.Property<bool>("HasAppliedSanitization")
                        .HasColumnType("boolean");

                    b.Property<bool>("HasFailedSanitization")
                        .HasColumnType("boolean");

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("LastModified")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("MetaDefenderCoreUrl")
                        .HasColumnType("text");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectStorageMetadata")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<System.Collections.Generic.ICollection<ObjectTriggeredAction>>("ObjectTriggeredActions")
                        .IsRequired()
                        .HasColumnType("jsonb");

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("PathForDisplay")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime?>("ProcessingFailedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<short?>("ProcessingRetryCount")
                        .HasColumnType("smallint");

                    b.Property<short>("ProcessingState")
                        .HasColumnType("smallint");

                    b.Property<long?>("ProcessingTimeSpanMs")
                        .HasColumnType("bigint");

                    b.Property<short>("ProgressScan")
                        .HasColumnType("smallint");

                    b.Property<short>("ProgressUpload")
                        .HasColumnType("smallint");

                    b.Property<string>("ScanId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ScanResultId")
                        .HasColumnType("text");

                    b.Property<string>("ScanWorkflowSnapshotId")
                        .HasColumnType("text");

                    b.Property<long>("Size")
                        .HasColumnType("bigint");

                    b.Property<bool>("SkippedScan")
                        .HasColumnType("boolean");

                    b.Property<string>("StorageId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("StorageLocation")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime?>("StreamingCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("StreamingStartedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("StreamingTimeSpanMs")
                        .HasColumnType("bigint");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("Id", "ScanCompletedTime");

                    b.HasIndex("DiscoveryStarted");

                    b.HasIndex("Id");

                    b.HasIndex("ObjectIdentityId");

                    b.HasIndex("ProcessingState");

                    b.HasIndex("DiscoveryStarted", "ScanId");

                    b.HasIndex("Id", "Size");

                    b.HasIndex("ObjectIdentityId", "ObjectIdentityHash");

                    b.HasIndex("ScanCompletedTime", "ProcessingState");

                    b.HasIndex("ScanId", "ProcessingState");

                    b.HasIndex("ScanResultId", "ProcessingState");

                    b.HasIndex("ScanId", "DiscoveryStarted", "ScanWorkflowSnapshotId");

                    b.HasIndex("ScanId", "ProcessingState", "DiscoveryStarted");

                    b.HasIndex("ScanId", "ProcessingState", "ScanCompletedTime");

                    b.HasIndex("ScanId", "ProcessingState", "ScanResultId");

                    b.HasIndex("ScanId", "ProcessingState", "Size");

                    b.HasIndex("ScanId", "ProcessingState", "ProcessingRetryCount", "Id");

                    b.ToTable("files", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileVersion", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<DateTime>("ScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("Created")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DiscoveryStarted")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long>("DiscoveryStartedDaySec")
                        .HasColumnType("bigint");

                    b.Property<string>("ExceptionDetails")
                        .HasColumnType("text");

                    b.Property<string>("Extension")
                        .HasColumnType("text");

                    b.Property<string>("FileId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("FileScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<short?>("FileTypeCategory")
                        .HasColumnType("smallint");

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("LastModified")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("MetaDefenderCoreUrl")
                        .HasColumnType("text");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectStorageMetadata")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("PathForDisplay")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime?>("ProcessingFailedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<short?>("ProcessingRetryCount")
                        .HasColumnType("smallint");

                    b.Property<short>("ProcessingState")
                        .HasColumnType("smallint");

                    b.Property<long?>("ProcessingTimeSpanMs")
                        .HasColumnType("bigint");

                    b.Property<short>("ProgressScan")
                        .HasColumnType("smallint");

                    b.Property<short>("ProgressUpload")
                        .HasColumnType("smallint");

                    b.Property<string>("ScanId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ScanResultId")
                        .HasColumnType("text");

                    b.Property<string>("ScanWorkflowSnapshotId")
                        .HasColumnType("text");

                    b.Property<long>("Size")
                        .HasColumnType("bigint");

                    b.Property<string>("StorageId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("StorageLocation")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime?>("StreamingCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("StreamingStartedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("StreamingTimeSpanMs")
                        .HasColumnType("bigint");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<string>("Url")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("Id", "ScanCompletedTime");

                    b.HasIndex("Id");

                    b.HasIndex("ScanResultId");

                    b.HasIndex("FileId", "FileScanCompletedTime");

                    b.HasIndex("ObjectIdentityId", "ObjectIdentityHash");

                    b.ToTable("file_versions", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectIdentity", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityHash")
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastModifiedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<short>("ProcessingType")
                        .HasColumnType("smallint");

                    b.Property<string>("StorageId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("StorageObjectHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.Property<short>("Type")
                        .HasColumnType("smallint");

                    b.HasKey("Id", "ObjectIdentityHash");

                    b.HasIndex("Id");

                    b.HasIndex("ObjectIdentityHash");

                    b.HasIndex("ObjectIdentityHash", "ProcessingType");

                    b.ToTable("object_identity", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectIdentityAction", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<int>("ActionCategory")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("LinkedObjectIdentityHash")
                        .HasColumnType("text");

                    b.Property<string>("LinkedObjectIdentityId")
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityHash")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ObjectIdentityId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("Path")
                        .HasColumnType("text");

                    b.Property<int?>("Remediation")
                        .HasColumnType("integer");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("Id");

                    b.HasIndex("ObjectIdentityHash");

                    b.HasIndex("LinkedObjectIdentityId", "LinkedObjectIdentityHash");

                    b.HasIndex("ObjectIdentityId", "ObjectIdentityHash");

                    b.ToTable("object_identity_actions", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectRemediationAction", b =>
                {
                    b.Property<string>("Id")
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.PrimitiveCollection<System.Collections.Generic.IList<string>>("Exceptions")
                        .HasColumnType("jsonb");

                    b.Property<string>("FileId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("FileScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("LastUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("ObjectActionState")
                        .HasColumnType("integer");

                    b.Property<int>("ObjectActionType")
                        .HasColumnType("integer");

                    b.Property<string>("RemediationId")
                        .HasColumnType("text");

                    b.Property<string>("TenantId")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("Id");

                    b.HasIndex("FileId", "FileScanCompletedTime");

                    b.HasIndex("FileId", "ObjectActionState");

                    b.HasIndex("FileId", "ObjectActionType", "ObjectActionState");

                    b.ToTable("object_remediation_actions", (string)null);
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ArchiveScanResult", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.CoreScanResult", "ScanResults")
                        .WithMany("ArchiveScanResults")
                        .HasForeignKey("ScanResultId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ScanResults");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.CoreScanResult", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.CoreEnginesInformation", "CoreEnginesInformation")
                        .WithMany()
                        .HasForeignKey("CoreEnginesHash")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "ObjectIdentity")
                        .WithMany("ScanResults")
                        .HasForeignKey("ObjectIdentityId", "ObjectIdentityHash")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("CoreEnginesInformation");

                    b.Navigation("ObjectIdentity");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.File", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.CoreScanResult", "ScanResult")
                        .WithMany("Files")
                        .HasForeignKey("ScanResultId")
                        .OnDelete(DeleteBehavior.NoAction);

                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "ObjectIdentity")
                        .WithMany("Files")
                        .HasForeignKey("ObjectIdentityId", "ObjectIdentityHash")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("ObjectIdentity");

                    b.Navigation("ScanResult");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileVersion", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.CoreScanResult", "ScanResult")
                        .WithMany()
                        .HasForeignKey("ScanResultId")
                        .OnDelete(DeleteBehavior.NoAction);

                    b.HasOne("jalridex.mdss.database.common.File", "File")
                        .WithMany("Versions")
                        .HasForeignKey("FileId", "FileScanCompletedTime")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "ObjectIdentity")
                        .WithMany()
                        .HasForeignKey("ObjectIdentityId", "ObjectIdentityHash")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("File");

                    b.Navigation("ObjectIdentity");

                    b.Navigation("ScanResult");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectIdentityAction", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "LinkedObjectIdentity")
                        .WithMany("LinkedObjectIdentityActions")
                        .HasForeignKey("LinkedObjectIdentityId", "LinkedObjectIdentityHash")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "ObjectIdentity")
                        .WithMany("ObjectIdentityActions")
                        .HasForeignKey("ObjectIdentityId", "ObjectIdentityHash")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LinkedObjectIdentity");

                    b.Navigation("ObjectIdentity");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectRemediationAction", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.File", "File")
                        .WithMany("ObjectRemediationActions")
                        .HasForeignKey("FileId", "FileScanCompletedTime")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("File");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.CoreScanResult", b =>
                {
                    b.Navigation("ArchiveScanResults");

                    b.Navigation("Files");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.File", b =>
                {
                    b.Navigation("ObjectRemediationActions");

                    b.Navigation("Versions");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectIdentity", b =>
                {
                    b.Navigation("Files");

                    b.Navigation("LinkedObjectIdentityActions");

                    b.Navigation("ObjectIdentityActions");

                    b.Navigation("ScanResults");
                });
#pragma warning restore 612, 618
        }
    }
}
