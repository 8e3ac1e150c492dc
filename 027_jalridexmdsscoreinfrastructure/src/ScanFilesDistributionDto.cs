/*
 * Holds per-category file counts for a scan. Each count is nullable, so null stays distinct from
 * zero. Unlike most DTOs here, it is neither sealed nor marked Serializable.
 */
namespace jalridex.mdss.core.infrastructure;

public class ScanFilesDistributionDto
{
    public long? AudioVideoFilesCount { get; set; }
    public long? OpenSSlEncryptedFilesCount { get; set; }
    public long? ArchivesFilesCount { get; set; }
    public long? ApplicationFilesCount { get; set; }
    public long? DocumentsEncryptedFilesCount { get; set; }
    public long? ExecutablesFilesCount { get; set; }
    public long? GraphicalFilesCount { get; set; }
    public long? DocumentsFilesCount { get; set; }
    public long? TextFilesCount { get; set; }
    public long? MailFilesCount { get; set; }
    public long? OtherFilesCount { get; set; }
    public long? DiskImageFilesCount { get; set; }
    public long? PdfFilesCount { get; set; }
}
