/*
 * Extension helpers over file DTOs: they build TemplateLog entries describing a file, test simple
 * file states, copy a file down to FileBaseDto, and decide whether a scanned file counts as
 * blocked under a workflow's file definition. GetLogInfo for FileDto picks one of four templates
 * depending on which identifiers are present, and hands off to two private builders once a DataId
 * exists. IsBlocked reads the workflow's FileDefinition and defers either to the scan result's own
 * check or to a configurable check that consults two flags before malicious content.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure
{
    public static class FileExtensions
    {
        /// <summary>
        /// Adds a fileId placeholder only when Id has non-whitespace content; for example, Id null
        /// or " " gives the five-field template.
        /// </summary>
        public static TemplateLog GetLogInfo(this FileBaseDto objectBase)
        {
            return string.IsNullOrWhiteSpace(objectBase.Id)
                ? new TemplateLog("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; fileSize: {fileSize}; lastModified: {lastModified})",
                    objectBase.Name,
                    objectBase.Path,
                    objectBase.Hash,
                    objectBase.Size,
                    objectBase.LastModified)
                : new("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; fileSize: {fileSize}; fileId: {fileId}; lastModified: {lastModified})",
                    objectBase.Name,
                    objectBase.Path,
                    objectBase.Hash,
                    objectBase.Size,
                    objectBase.Id,
                    objectBase.LastModified);
        }

        /// <summary>
        /// Chooses among four templates: no DataId and no Id, no DataId with an Id, then blocked or
        /// scanned once DataId is set; a DataId with an empty Id still reaches the blocked or
        /// scanned template, which includes fileId.
        /// </summary>
        public static TemplateLog GetLogInfo(this FileDto file)
        {
            if (string.IsNullOrWhiteSpace(file.ScanResult?.DataId) && string.IsNullOrWhiteSpace(file.Id))
            {
                return new TemplateLog("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; fileSize: {fileSize}; lastModified: {lastModified})",
                    file.Name,
                    file.Path,
                    file.Hash,
                    file.Size,
                    file.LastModified);
            }
            
            if (string.IsNullOrWhiteSpace(file.ScanResult?.DataId) && !string.IsNullOrWhiteSpace(file.Id))
            {
                return new TemplateLog("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; fileSize: {fileSize}; fileId: {fileId}; lastModified: {lastModified})",
                    file.Name,
                    file.Path,
                    file.Hash,
                    file.Size,
                    file.Id,
                    file.LastModified);
            }

            // Reaching this line means DataId is non-blank, so ScanResult is non-null; both
            // builders rely on this when they read ScanResult.FileInfo without a null check.
            return file.ScanResult?.ProcessInfo?.ResultI == ResultI.Blocked ? CreateBlockedTemplateLog(file) : CreateScannedFileLog(file);
        }

        private static TemplateLog CreateBlockedTemplateLog(FileDto file)
        {
            // Both values stay null when ScanResult is null; they fill the numberOfInfectedEngines
            // and threatFound placeholders.
            var numberOfInfectedEngines = file.ScanResult?.ScanResults.GetNumberOfInfectedEngines();
            var avNamesAndThreatsFound = file.ScanResult?.ScanResults.GetAvNameAndThreatFound();

            // Arguments are positional and must follow the placeholder order in the template
            // string.
            return new TemplateLog("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; fileSize: {fileSize}; fileId: {fileId}; dataId: {dataId}; sha256:{sha256}; result: {result}; blockedReason: {blockedReason}; numberOfInfectedEngines: {numberOfInfectedEngines}; AVCount: {AVCount}; threatFound:{threatFound})",
                file.Name,
                file.Path,
                file.Hash,
                file.Size,
                file.Id,
                file.ScanResult?.DataId,
                file.ScanResult.FileInfo.Sha256,
                file.ScanResult?.ProcessInfo?.Result,
                file.ScanResult?.ProcessInfo?.BlockedReason,
                numberOfInfectedEngines,
                file.ScanResult?.ScanResults?.TotalAvs,
                avNamesAndThreatsFound);
        }

        private static TemplateLog CreateScannedFileLog(FileDto file)
        {
            // Unlike the blocked template, sha256 comes before fileSize here, so the arguments are
            // ordered the same way; reordering one without the other would put values under the
            // wrong labels.
            return new TemplateLog("(fileName: {fileName}; filePath: {filePath}; fileHash: {fileHash}; sha256:{sha256}; fileSize: {fileSize}; fileId: {fileId}; dataId: {dataId}; result: {result};  AVCount: {AVCount} )",
                file.Name,
                file.Path,
                file.Hash,
                file.ScanResult.FileInfo.Sha256,
                file.Size,
                file.Id,
                file.ScanResult?.DataId,
                file.ScanResult?.ProcessInfo?.Result,
                file.ScanResult?.ScanResults?.TotalAvs);
        }

        /// <summary>
        /// FileVersionDto is tested first, so file versions use FileVersionExtensions.GetLogInfo
        /// and the label "File version"; any other FileDto gets this class's GetLogInfo and "File".
        /// </summary>
        public static (TemplateLog templateLog, string TypeLabel) GetLogInfoWithLabel(this FileDto file)
        {
            return file switch
            {
                FileVersionDto fileVersion => (FileVersionExtensions.GetLogInfo(fileVersion), "File version"),
                _ => (file.GetLogInfo(), "File")
            };
        }

        public static bool IsEmpty(this FileBaseDto file)
        {
            return file.Size == 0;
        }

        /// <summary>
        /// A file with a ScanResult but non-blank ExceptionDetails is not treated as scanned.
        /// </summary>
        public static bool IsScanned(this FileDto objectFile)
        {
            return objectFile.ScanResult is not null && string.IsNullOrWhiteSpace(objectFile.ExceptionDetails);
        }

        /// <summary>
        ///     This method is used to clone specific object that can be inherited from FileBase.
        ///     The purpose is to reuse the methods taking a FileBase without changing how the caller call the methods.
        ///     Be careful when using this method back and forth, you might lost data for using this method O.o
        /// </summary>
        /// <param name="originalFile"></param>
        /// <returns></returns>
        public static FileBaseDto CloneToFileBase(this FileBaseDto originalFile, string? name = null, string? path = null)
        {
            // Only FileBaseDto's listed members are copied, so data held by a derived type such as
            // FileDto is lost; name and path replace the originals only when non-null, and members
            // are assigned directly rather than deep-copied.
            return new FileBaseDto
            {
                Id = originalFile.Id,
                Name = name ?? originalFile.Name,
                Path = path ?? originalFile.Path,
                ScanId = originalFile.ScanId,
                Hash = originalFile.Hash,
                FileTypeCategory = originalFile.FileTypeCategory,
                Extension = originalFile.Extension,
                ObjectStorageMetadata = originalFile.ObjectStorageMetadata,
                Size = originalFile.Size,
                LastModified = originalFile.LastModified,
                PathForDisplay = originalFile.PathForDisplay,
                StorageLocation = originalFile.StorageLocation
            };
        }

        public static bool IsBlocked(this FileDto file, WorkflowDto workflowDto)
        {
            var fileDefinitionDto = workflowDto.FileDefinition;
            var fileScanResult = file.ScanResult;

            // Any strategy other than Configurable, including Strict, defers to the scan result's
            // own IsBlocked and ignores the configurable flags.
            return !fileDefinitionDto.IsConfigurableFileBlockingStrategyEnabled()
                ? fileScanResult.IsBlocked()
                : IsBlockedWithConfigurableStrategy(fileDefinitionDto, fileScanResult);
        }

        /// <summary>
        /// The flag checks run first, so an enabled flag can block a file with no malicious
        /// content; for example, with the vulnerabilities flag on and HasVulnerabilities true it
        /// returns true, and with both flags off only HasMaliciousContent decides.
        /// </summary>
        private static bool IsBlockedWithConfigurableStrategy(FileDefinitionDto fileDefinitionDto, CoreScanResultDto? fileScanResult)
        {
            if (fileDefinitionDto.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked &&
                fileScanResult.HasVulnerabilities())
                return true;

            if (fileDefinitionDto.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked &&
                fileScanResult.HasSensitiveData())
                return true;

            return fileScanResult.HasMaliciousContent();
        }
    }
}
