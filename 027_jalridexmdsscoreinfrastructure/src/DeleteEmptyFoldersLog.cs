/*
 * Records, under the System user, that a scan's post-action deleted empty folders from a storage.
 * The folder paths are joined directly into the message text. The storage and scan each contribute
 * a template fragment, and their tokens are concatenated storage first, in the same order as the
 * fragments appear in the text.
 */
using System;
using System.Collections.Generic;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class DeleteEmptyFoldersLog : LogMessageDto
{
    /// <summary>
    /// An empty folderPaths still produces an entry whose list reads "[]"; the level defaults to
    /// Info.
    /// </summary>
    public static DeleteEmptyFoldersLog CreateSuccessfullyDeletedFoldersLog(
        NewStorage storage,
        ScanDto scan,
        IEnumerable<string> folderPaths,
        AuditLogLevel auditLogLevel = AuditLogLevel.Info)
    {
        return new DeleteEmptyFoldersLog
        {
            UserId = "System",
            UserName = "System",
            Category = CategoryType.PostActions,
            LogType = LogType.DeletedEmptyFolders,
            LogAuditLogLevel = auditLogLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = new LogTemplate
            {
                Template = $"The following empty folders have been deleted: [{string.Join(", ", folderPaths)}] from storage {storage.GetLogInfo().Template} by scan " + $"{scan.GetLogInfo().Template} .",
                Tokens = [.. storage.GetLogInfo().DataObjects, .. scan.GetLogInfo().DataObjects]
            }
        };
    }
}
