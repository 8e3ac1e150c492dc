/*
 * Maps FileVersion to the file_versions table. Each row is keyed by Id plus ScanCompletedTime and
 * points at its parent File through the pair FileId and FileScanCompletedTime. A row may also
 * reference one ObjectIdentity and one scan result. Most properties use default conventions; only
 * the processing state and file type category get an explicit column type.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class FileVersionEntityTypeConfiguration : IEntityTypeConfiguration<FileVersion>
{
    public void Configure(EntityTypeBuilder<FileVersion> builder)
    {
        builder.ToTable("file_versions");

        // Id is unique only together with ScanCompletedTime. Rows ("a", t1) and ("a", t2) can
        // coexist, but a second ("a", t1) violates the key.
        builder.HasKey(f => new { f.Id, f.ScanCompletedTime });

        builder.Property(v => v.Url);
        builder.Property(v => v.FileId);
        builder.Property(v => v.FileScanCompletedTime);

        builder.Property(f => f.Id);
        builder.Property(f => f.ScanId);
        builder.Property(f => f.StorageId);
        builder.Property(f => f.ScanResultId);
        builder.Property(f => f.ObjectIdentityId);
        builder.Property(f => f.ObjectIdentityHash);
        builder.Property(f => f.ScanWorkflowSnapshotId);
        builder.Property(f => f.Name);
        builder.Property(f => f.Path);
        builder.Property(f => f.Hash);
        builder.Property(f => f.ObjectStorageMetadata);
        builder.Property(f => f.MetaDefenderCoreUrl);
        builder.Property(f => f.Size);
        builder.Property(f => f.Created);
        builder.Property(f => f.LastModified);
        builder.Property(f => f.Extension);
        builder.Property(f => f.StorageLocation);
        builder.Property(f => f.ProgressUpload); 
        builder.Property(f => f.PathForDisplay);
        builder.Property(f => f.ProgressScan);
        builder.Property(f => f.ExceptionDetails);
        builder.Property(f => f.DiscoveryStartedDaySec);
        builder.Property(f => f.DiscoveryStarted);
        
        builder.Property(f => f.StreamingCompletedTime);
        builder.Property(f => f.StreamingStartedTime);
        builder.Property(f => f.ScanCompletedTime);
        builder.Property(f => f.StreamingTimeSpanMs);
        builder.Property(f => f.ProcessingRetryCount);
        builder.Property(f => f.ProcessingTimeSpanMs);
        builder.Property(f => f.ProcessingFailedTime);
        
        // Both are stored in smallint columns, so their values must lie between -32768 and 32767.
        builder.Property(f => f.ProcessingState).HasColumnType("smallint");
        builder.Property(f => f.FileTypeCategory).HasColumnType("smallint");

        builder.Property(f => f.TenantId);

        builder.Property(s => s.LastUpdated).IsRequired();
        builder.Property(s => s.CreatedAt).IsRequired();

        // A separate index for lookups by Id alone, because one Id can match several rows.
        builder.HasIndex(f => f.Id);

        // The identity is referenced by the composite Id and hash pair, with no inverse
        // collection. NoAction means the database does not cascade an identity delete to the
        // versions that reference it.
        builder
            .HasOne(f => f.ObjectIdentity)
            .WithMany()
            .HasForeignKey(f => new { f.ObjectIdentityId, f.ObjectIdentityHash })
            .OnDelete(DeleteBehavior.NoAction);

        // Also NoAction, so deleting a scan result is not propagated to versions by the database.
        builder
            .HasOne(f => f.ScanResult)
            .WithMany()
            .HasForeignKey(f => f.ScanResultId)
            .OnDelete(DeleteBehavior.NoAction);

        // Cascade: deleting a File row also deletes its versions. The two foreign key parts must
        // line up with the File's principal key, FileId with its Id and FileScanCompletedTime with
        // its scan time.
        builder
            .HasOne(v => v.File)
            .WithMany(f => f.Versions)
            .HasForeignKey(v => new { v.FileId, v.FileScanCompletedTime })
            .OnDelete(DeleteBehavior.Cascade);
    }
}
