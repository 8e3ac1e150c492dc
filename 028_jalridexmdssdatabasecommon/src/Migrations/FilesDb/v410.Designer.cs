using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NpgsqlTypes;
using jalridex.mdss.database.common;

#nullable disable

namespace jalridex.mdss.database.common.Migrations.FilesDb
{
    [DbContext(typeof(FilesDbContext))]
    [Migration("20250923115941_v4.1.0")]
    partial class v410
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasDefaultSchema("public")
                .UseIdentityByDefaultColumns()
                .HasAnnotation("ProductVersion", "8.0.2")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.HasPostgresEnum(modelBuilder, "scan_type", new[] { "regular", "offline" });
            NpgsqlModelBuilderExtensions.HasPostgresExtension(modelBuilder, "uuid-ossp");
            modelBuilder.HasSequence("ban-1_seq");

            modelBuilder.Entity("jalridex.mdss.database.common.FileAdminRuleExclusion", b =>
                {
                    b.Property<string>("ObjectType")
                        .HasColumnType("character varying(255)");

                    b.Property<string>("ObjectPath")
                        .HasColumnType("text");

                    b.Property<string>("RuleName")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("ThreatName")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<DateTime>("CreatedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("GlobalEngineConfigEngineId")
                        .HasColumnType("text");

                    b.Property<string>("GlobalEngineConfigGlobalEngineId")
                        .HasColumnType("text");

                    b.Property<string>("RuleNameId")
                        .HasColumnType("text");

                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.HasKey("ObjectType", "ObjectPath", "RuleName", "ThreatName");

                    b.HasIndex("GlobalEngineConfigEngineId", "GlobalEngineConfigGlobalEngineId");

                    b.HasIndex("RuleNameId");

                    b.ToTable("file_admin_rule_exclusions");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileObject", b =>
                {
                    b.Property<string>("ScanObjectType")
                        .HasColumnType("character varying(255)");

                    b.Property<string>("ScanObjectPath")
                        .HasColumnType("text");

                    b.Property<DateTime>("ScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("ScanResultId")
                        .HasColumnType("uuid");

                    b.Property<string>("DataId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<int>("DataIdType")
                        .HasColumnType("integer");

                    b.Property<int>("ScanObjectResult")
                        .HasColumnType("integer");

                    b.Property<string>("ScanObjectThreatIds")
                        .HasColumnType("text");

                    b.Property<string>("ScanObjectThreatNames")
                        .HasColumnType("text");

                    b.Property<int?>("FileDataSource")
                        .HasColumnType("integer");

                    b.Property<string>("FileGroupTag")
                        .HasColumnType("text");

                    b.Property<string>("FileMetaData")
                        .HasColumnType("jsonb");

                    b.Property<string>("FileName")
                        .HasColumnType("character varying(255)");

                    b.Property<int?>("FileOSType")
                        .HasColumnType("integer");

                    b.Property<string>("FilePath")
                        .HasColumnType("text");

                    b.Property<string>("FileRegPath")
                        .HasColumnType("text");

                    b.Property<int?>("FileScanType")
                        .HasColumnType("integer");

                    b.Property<int?>("FileSize")
                        .HasColumnType("integer");

                    b.Property<string>("FileType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("ScanObjectType", "ScanObjectPath", "ScanCompletedTime", "ScanResultId");

                    b.HasIndex("ScanResultId");

                    b.ToTable("files");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileVersion", b =>
                {
                    b.Property<Guid>("FileId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("FileScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("ObjectIdentityId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("FileCompletedScanTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ScanCompletedTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("FileSha1")
                        .HasMaxLength(40)
                        .HasColumnType("character varying(40)");

                    b.Property<string>("FileThreatNames")
                        .HasColumnType("text");

                    b.Property<string>("FileType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid>("ScanResultId")
                        .HasColumnType("uuid");

                    b.Property<int>("ScanType")
                        .HasColumnType("integer");

                    b.HasKey("FileId", "FileScanCompletedTime", "ObjectIdentityId", "FileCompletedScanTime");

                    b.HasIndex("ObjectIdentityId");

                    b.HasIndex("ScanResultId");

                    b.ToTable("file_versions");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ObjectIdentity", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ObjectIdentityHash")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.HasKey("Id", "ObjectIdentityHash");

                    b.ToTable("object_identity");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.ScanResult", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<string>("AppData")
                        .HasColumnType("text");

                    b.Property<DateTime>("DeferredTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("EngineStatusId")
                        .HasColumnType("uuid");

                    b.Property<string>("FailedReason")
                        .HasColumnType("text");

                    b.Property<DateTime>("ForwardStartTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("NodeId")
                        .HasColumnType("uuid");

                    b.Property<string>("NodeName")
                        .HasColumnType("text");

                    b.Property<int>("ObjectsDeferred")
                        .HasColumnType("integer");

                    b.Property<int>("ObjectsFailed")
                        .HasColumnType("integer");

                    b.Property<int>("ObjectsNoThreat")
                        .HasColumnType("integer");

                    b.Property<int>("ObjectsScanned")
                        .HasColumnType("integer");

                    b.Property<int>("ObjectsThreat")
                        .HasColumnType("integer");

                    b.Property<string>("ReportFlds")
                        .HasColumnType("text");

                    b.Property<Guid?>("ScanFilterHistoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ScanStartTime")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ScanStatus")
                        .HasColumnType("text");

                    b.Property<string>("SourceId")
                        .HasColumnType("text");

                    b.Property<string>("SourceName")
                        .HasColumnType("text");

                    b.Property<int>("SourceType")
                        .HasColumnType("integer");

                    b.Property<int>("TotalObjects")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("scan_results");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileAdminRuleExclusion", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.GlobalEngineConfig", null)
                        .WithMany("FileAdminRuleExclusions")
                        .HasForeignKey("GlobalEngineConfigEngineId", "GlobalEngineConfigGlobalEngineId");

                    b.HasOne("jalridex.mdss.database.common.PolicyRule", null)
                        .WithMany("FileAdminRuleExclusions")
                        .HasForeignKey("RuleNameId");
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileObject", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.ScanResult", null)
                        .WithMany("FileObjects")
                        .HasForeignKey("ScanResultId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("jalridex.mdss.database.common.FileVersion", b =>
                {
                    b.HasOne("jalridex.mdss.database.common.FileObject", "Files")
                        .WithMany()
                        .HasForeignKey("FileId", "FileScanCompletedTime")
                        .HasPrincipalKey("Id", "ScanCompletedTime")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("jalridex.mdss.database.common.ObjectIdentity", "ObjectIdentity")
                        .WithMany()
                        .HasForeignKey("ObjectIdentityId", "ObjectIdentityHash")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("jalridex.mdss.database.common.ScanResult", null)
                        .WithMany("FileVersions")
                        .HasForeignKey("ScanResultId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
