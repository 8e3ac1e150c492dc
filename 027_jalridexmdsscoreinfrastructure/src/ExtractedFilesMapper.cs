/*
 * Copies a REST extracted-files summary field by field into ExtractedFiles and returns null when
 * the input is null. HasExtractedFiles later reads FilesExtractedCount from the result.
 */
namespace jalridex.mdss.core.infrastructure;

internal static class ExtractedFilesMapper
{
    internal static ExtractedFiles? MapToExtractedFiles(ExtractedFilesRest? extractedFiles)
    {
        return extractedFiles is null
            ? null
            : new ExtractedFiles
            {
                DataId = extractedFiles.DataId,
                DetectedBy = extractedFiles.DetectedBy,
                FilesExtractedCount = extractedFiles.FilesExtractedCount,
                TotalExtractedFiles = extractedFiles.TotalExtractedFiles,
                ScanResultI = extractedFiles.ScanResultI
            };
    }
}
