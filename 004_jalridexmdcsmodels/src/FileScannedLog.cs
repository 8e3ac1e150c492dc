/*
 * Builds the audit entry recorded when a file from a storage is scanned. Both user fields are
 * filled with System rather than a person, and the caller's level decides whether the sentence
 * reports success or failure.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonIgnoreExtraElements]
    public sealed class FileScannedLog:AuditLog
    {
        public static FileScannedLog CreateLog(Storage storage, Scan scan, FileBase file, AuditLogLevel auditLogLevel)
        {
            return new FileScannedLog
            {
                UserId = System,
                UserName = System,
                Category = CategoryType.Processes,
                Details = GetDetails(file, storage, scan, auditLogLevel),
                LogType = LogType.FileScanned,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow
            };
        }
        
        private static string GetDetails(FileBase file, Storage storage,Scan scan, AuditLogLevel auditLogLevel)
        {
            // Only AuditLogLevel.Error gives the failure sentence. Info, Warn or any other level
            // gives the success sentence.
            return auditLogLevel == AuditLogLevel.Error ? $"Unable to scan file {file.Path} from storage {storage.GetAuditLogInfo()} by {scan.GetScanName()}." 
                : $"File {file.Path} from storage {storage.GetAuditLogInfo()} was successfully scanned by {scan.GetScanName()}.";
        }
    }
}
