/*
 * Maps File to the files table for Entity Framework Core. Configure sets the composite key and
 * lists each column. It gives jsonb and smallint types to the action list and the enums, and makes
 * the audit timestamps required. It then calls BuildIndexes and BuildForeignKeyRelations, which
 * add the query indexes and the links to ObjectIdentity, CoreScanResult, remediation actions and
 * versions.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class FileEntityTypeConfiguration : IEntityTypeConfiguration<File>
{
    public void Configure(EntityTypeBuilder<File> builder)
    {
        builder.ToTable("files");

        // The key pairs Id with ScanCompletedTime, so the same Id may appear in several rows with
        // different completion times. Every dependent table must carry both values.
        builder.HasKey(f => new { f.Id, f.ScanCompletedTime });

        builder.Property(f => f.Id);
        builder.Property(f => f.ScanId);
        builder.Property(f => f.StorageId);
        builder.Property(f => f.ScanWorkflowSnapshotId);
        builder.Property(f => f.ObjectIdentityId);
        builder.Property(f => f.ObjectIdentityHash);
        builder.Property(f => f.ScanResultId);
        builder.Property(f => f.MetaDefenderCoreUrl);
        builder.Property(f => f.Name);
        builder.Property(f => f.Path);
        builder.Property(f => f.Hash);
        builder.Property(f => f.ObjectStorageMetadata);
        builder.Property(f => f.Size);
        builder.Property(f => f.Extension);
        builder.Property(f => f.LastModified);
        builder.Property(f => f.StorageLocation);
        builder.Property(f => f.PathForDisplay);
        builder.Property(f => f.ProgressUpload);
        builder.Property(f => f.ProgressScan);
        builder.Property(f => f.ExceptionDetails);
        builder.Property(f => f.Created);
        builder.Property(f => f.DiscoveryStarted);
        builder.Property(f => f.DiscoveryStartedDaySec);
        builder.Property(f => f.StreamingStartedTime);
        builder.Property(f => f.StreamingCompletedTime);
        builder.Property(f => f.StreamingTimeSpanMs);
        builder.Property(f => f.ScanCompletedTime);
        builder.Property(f => f.ProcessingTimeSpanMs);
        builder.Property(f => f.ProcessingFailedTime);
        builder.Property(f => f.ProcessingRetryCount);
        builder.Property(f => f.SkippedScan);
        builder.Property(f => f.HasAppliedRemediation);
        builder.Property(f => f.HasAppliedSanitization);
        builder.Property(f => f.HasFailedSanitization);
        // The whole ObjectTriggeredAction collection is serialized into one jsonb column, a
        // PostgreSQL type, so it can only be queried through JSON operators.
        builder.Property(f => f.ObjectTriggeredActions).HasColumnType("jsonb");
        // Both enums are stored as 16-bit integers. Renumbering an enum member changes the meaning
        // of rows already stored.
        builder.Property(f => f.ProcessingState).HasColumnType("smallint");
        builder.Property(f => f.FileTypeCategory).HasColumnType("smallint");
        builder.Property(f => f.TenantId);

        // These are nullable in the class but required in the schema, so inserts fail if they are
        // left null.
        builder.Property(s => s.LastUpdated).IsRequired();
        builder.Property(s => s.CreatedAt).IsRequired();

        // Indexes and relations are configured after the properties, so the same builder holds
        // everything.
        BuildIndexes(builder);
        BuildForeignKeyRelations(builder);
    }

    private static void BuildIndexes(EntityTypeBuilder<File> builder)
    {
        // A separate index on Id alone serves lookups that do not know ScanCompletedTime.
        builder.HasIndex(f => f.Id);

        builder.HasIndex(f => f.ProcessingState);
        builder.HasIndex(f => f.DiscoveryStarted);
        builder.HasIndex(f => f.ObjectIdentityId);
        builder.HasIndex(f => new { f.Id, f.Size });
        // Most composite indexes lead with ScanId and ProcessingState. These serve per-scan
        // filters by state, further narrowed by retry count, discovery time, scan result,
        // completion time or size.
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState });
        builder.HasIndex(f => new { f.ScanResultId, f.ProcessingState });
        builder.HasIndex(f => new { f.DiscoveryStarted, f.ScanId });
        builder.HasIndex(f => new { f.ScanCompletedTime, f.ProcessingState });
        builder.HasIndex(f => new { f.ScanId, f.DiscoveryStarted, f.ScanWorkflowSnapshotId });
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState, f.ProcessingRetryCount, f.Id });
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState, f.DiscoveryStarted });
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState, f.ScanResultId });
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState, f.ScanCompletedTime });
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState, f.Size });
    }

    private static void BuildForeignKeyRelations(EntityTypeBuilder<File> builder)
    {
        // NoAction means deleting an object identity or scan result with files still pointing at
        // it is left to the database's constraint to reject, not cascaded.
        builder.HasOne(f => f.ObjectIdentity)
            .WithMany(o => o.Files)
            .HasForeignKey(f => f.ObjectIdentityId)
            .OnDelete(DeleteBehavior.NoAction);

        builder.HasOne(f => f.ScanResult)
            .WithMany(s => s.Files)
            .HasForeignKey(f => f.ScanResultId)
            .OnDelete(DeleteBehavior.NoAction);

        // Deleting a file cascades to its remediation actions, which reference both parts of the
        // file key.
        builder.HasMany(f => f.ObjectRemediationActions)
            .WithOne(o => o.File)
            .HasForeignKey(o => new { o.FileId, o.FileScanCompletedTime })
            .OnDelete(DeleteBehavior.Cascade);

        // Versions also reference the two-part key, but use NoAction, so a file with versions
        // cannot be deleted until they are removed.
        builder.HasMany(f => f.Versions)
            .WithOne(v => v.File)
            .HasForeignKey(v => new { v.FileId, v.FileScanCompletedTime })
            .OnDelete(DeleteBehavior.NoAction);
    }
}
