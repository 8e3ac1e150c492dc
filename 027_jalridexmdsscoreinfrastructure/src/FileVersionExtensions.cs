/*
 * Builds a structured TemplateLog describing a file version, choosing one of four message
 * templates by how much is known about it. With no scan data id, the template depends on whether
 * the version Id is set. With a data id, blocked results add the infected-engine count and
 * per-engine threats, and other results log sha256, result and AV count. In each template, the
 * arguments follow the order of the placeholders.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public static class FileVersionExtensions
{
    public static TemplateLog GetLogInfo(this FileVersionDto fileVersion)
    {
        // Both ids are blank (null, empty or whitespace), so only basic file fields and the
        // creation time are logged.
        if (string.IsNullOrWhiteSpace(fileVersion.ScanResult?.DataId) && string.IsNullOrWhiteSpace(fileVersion.Id))
        {
            return new TemplateLog("(fileVersionName: {fileVersionName}; fileId: {fileId}; fileVersionPath: {fileVersionPath}; fileVersionHash: {fileVersionHash}; fileVersionSize: {fileVersionSize}; createdAt: {createdAt})",
                fileVersion.Name,
                fileVersion.FileId,
                fileVersion.Path,
                fileVersion.Hash,
                fileVersion.Size,
                fileVersion.Created);
        }

        // The data id is missing but the version Id is present, so the same fields are logged plus
        // the version Id.
        if (string.IsNullOrWhiteSpace(fileVersion.ScanResult?.DataId) && !string.IsNullOrWhiteSpace(fileVersion.Id))
        {
            return new TemplateLog("(fileVersionName: {fileVersionName}; fileId: {fileId}; fileVersionPath: {fileVersionPath}; fileVersionHash: {fileVersionHash}; fileVersionSize: {fileVersionSize}; fileVersionId: {fileVersionId}; createdAt: {createdAt})",
                fileVersion.Name,
                fileVersion.FileId,
                fileVersion.Path,
                fileVersion.Hash,
                fileVersion.Size,
                fileVersion.Id,
                fileVersion.Created);
        }

        // Reaching here means DataId is non-blank, so ScanResult is non-null. A null ProcessInfo,
        // or any result other than Blocked, goes to the scanned-file template.
        return fileVersion.ScanResult?.ProcessInfo?.ResultI == ResultI.Blocked ? CreateBlockedTemplateLog(fileVersion) : CreateScannedFileLog(fileVersion);
    }

    /// <summary>
    /// The null-forgiving ScanResult access relies on the DataId check in GetLogInfo having already
    /// passed.
    /// </summary>
    private static TemplateLog CreateBlockedTemplateLog(FileVersionDto fileVersion)
    {
        // Both extension calls dereference ScanResults, so ScanResults must be non-null for
        // blocked results.
        var numberOfInfectedEngines = fileVersion.ScanResult?.ScanResults.GetNumberOfInfectedEngines();
        // Maps engine name to threat. Duplicate engine names make this throw.
        var engineNameToThreatFound = fileVersion.ScanResult?.ScanResults.GetAvNameAndThreatFound();
        return new TemplateLog("(fileVersionName: {fileVersionName}; fileId: {fileId}; fileVersionPath: {fileVersionPath}; fileVersionHash: {fileVersionHash}; fileVersionSize: {fileVersionSize}; fileVersionId: {fileVersionId}; dataId: {dataId}; sha256:{sha256}; result: {result}; blockedReason: {blockedReason}; numberOfInfectedEngines: {numberOfInfectedEngines}; AVCount: {AVCount}; threatFound:{threatFound})",
            fileVersion.Name,
            fileVersion.FileId,
            fileVersion.Path,
            fileVersion.Hash,
            fileVersion.Size,
            fileVersion.Id,
            fileVersion.ScanResult?.DataId,
            fileVersion.ScanResult!.FileInfo.Sha256,
            fileVersion.ScanResult?.ProcessInfo?.Result,
            fileVersion.ScanResult?.ProcessInfo?.BlockedReason,
            numberOfInfectedEngines,
            fileVersion.ScanResult?.ScanResults?.TotalAvs,
            engineNameToThreatFound);
    }

    /// <summary>
    /// Handles non-blocked results. Here sha256 precedes size, and the arguments follow that order.
    /// </summary>
    private static TemplateLog CreateScannedFileLog(FileVersionDto fileVersion)
    {
        return new TemplateLog("(fileVersionName: {fileVersionName}; fileId: {fileId}; fileVersionPath: {fileVersionPath}; fileVersionHash: {fileVersionHash}; sha256:{sha256}; fileVersionSize: {fileVersionSize}; fileVersionId: {fileVersionId}; dataId: {dataId}; result: {result};  AVCount: {AVCount} )",
            fileVersion.Name,
            fileVersion.FileId,
            fileVersion.Path,
            fileVersion.Hash,
            fileVersion.ScanResult!.FileInfo.Sha256,
            fileVersion.Size,
            fileVersion.Id,
            fileVersion.ScanResult?.DataId,
            fileVersion.ScanResult?.ProcessInfo?.Result,
            fileVersion.ScanResult?.ScanResults?.TotalAvs);
    }
}
