/*
 * Builds MongoDB update definitions for stored file records: progress percentages, processing
 * timestamps and durations, scan result, processing state, engine list, remediation flags, and
 * hash, size and path. Most setters each write one field. The Configure methods choose which
 * remediation flags to write from a Remediation object and a handling choice, and they compose
 * private setters with Combine and chained Set calls. FileProcessingFailedUpdateDefinitions puts a
 * failure time, the Failed state and a retry-count increment into one definition. Nothing is
 * written until the result is applied, and the combined parts then take effect together in a
 * single update.
 */
using System;
using System.Collections.Generic;
using MongoDB.Driver;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.data.layer;

public static class FileUpdateDefinitions
{
    /// <summary>
    /// Stores the percentage unchanged, with no range check. The dotted path needs Progress to be
    /// either absent or an embedded document; MongoDB rejects the write when Progress is stored as
    /// null.
    /// </summary>
    public static UpdateDefinition<File> SyncUploadProgress(int percentage)
    {
        return Builders<File>.Update.Set(e => e.Progress.Upload, percentage);
    }

    public static UpdateDefinition<File> SyncScanningProgress(int percentage)
    {
        return Builders<File>.Update.Set(e => e.Progress.Scan, percentage);
    }

    public static UpdateDefinition<File> SyncStreamingStartedTime(DateTime streamingStarted)
    {
        return Builders<File>.Update.Set(e => e.FileProcessingDetails.StreamingStartedTime, streamingStarted);
    }

    public static UpdateDefinition<File> SyncStreamingCompletedTime(DateTime streamingCompleted)
    {
        return Builders<File>.Update.Set(e => e.FileProcessingDetails.StreamingCompletedTime, streamingCompleted);
    }

    public static UpdateDefinition<File> SyncStreamingTimeSpan(long timespan)
    {
        return Builders<File>.Update.Set(e => e.FileProcessingDetails.StreamingTimeSpanMs, timespan);
    }

    public static UpdateDefinition<File> SyncScanCompletedTime(DateTime scanCompleted)
    {
        return Builders<File>.Update.Set(e => e.FileProcessingDetails.ScanCompletedTime, scanCompleted);
    }

    public static UpdateDefinition<File> SyncProcessingTimeSpan(long timespan)
    {
        return Builders<File>.Update.Set(e => e.FileProcessingDetails.ProcessingTimeSpanMs, timespan);
    }

    public static UpdateDefinition<File> ScanResultUpdateDefinition(CoreScanResult coreScanResult)
    {
        return Builders<File>.Update.Set(e => e.ScanResult, coreScanResult);
    }

    public static UpdateDefinition<File> ProcessingStateUpdateDefinition(ProcessingState processingState)
    {
        return Builders<File>.Update.Set(e => e.ProcessingState, processingState);
    }

    /// <summary>
    /// Replaces the whole CoreEngines array with the supplied sequence instead of appending to it.
    /// </summary>
    public static UpdateDefinition<File> CoreEnginesUpdateDefinition(IEnumerable<CoreEngine> engineVersions)
    {
        return Builders<File>.Update.Set(e => e.CoreEngines, engineVersions);
    }

    public static UpdateDefinition<File> MetaDefenderCoreUrlUpdateDefinition(string metaDefenderCoreUrl)
    {
        return Builders<File>.Update.Set(e => e.MetaDefenderCoreUrl, metaDefenderCoreUrl);
    }
    
    /// <summary>
    /// Overwrites the entire failure list, so earlier entries are not kept.
    /// </summary>
    public static UpdateDefinition<File> SetPostActionFailedInfo(IList<PostActionFailedInformation> postActionFailedInformation)
    {
        return Builders<File>.Update.Set(e => e.Remediation.PostActionFailedInformation, postActionFailedInformation);
    }

    /// <summary>
    /// With hasSanitizedVersion true, only DeepCdr.HasSanitizedFileBeenMoved is written, and
    /// IsTagged and IsMoved stay as stored. With false, IsTagged and IsMoved are copied from
    /// remediation and DeepCdr is never read, so it may be null in that case.
    /// </summary>
    public static UpdateDefinition<File> ConfigureSanitizedRemediationUpdateDefinition(Remediation remediation, bool hasSanitizedVersion)
    {
        return !hasSanitizedVersion
            ? Builders<File>.Update.Combine(SetIsMovedAndLostTags(remediation))
            : Builders<File>.Update.Combine(SetHasSanitizedFileBeenMoved(remediation.DeepCdr.HasSanitizedFileBeenMoved));
    }
    
    /// <summary>
    /// Delete writes only IsDeleted, and Move writes IsTagged and IsMoved. Any other handling value
    /// throws ArgumentOutOfRangeException while the definition is being built, before any database
    /// call.
    /// </summary>
    public static UpdateDefinition<File> ConfigureBlockedRemediationUpdateDefinition(Remediation remediation, MoveDeleteRemediationHandlingType handlingType)
    {
        return handlingType switch
        {
            MoveDeleteRemediationHandlingType.Delete => Builders<File>.Update.Combine(SetIsDeleted(remediation.IsDeleted)),
            MoveDeleteRemediationHandlingType.Move => Builders<File>.Update.Combine(SetIsMovedAndLostTags(remediation)),
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
        };
    }

    public static UpdateDefinition<File> ConfigureAllowedRemediationUpdateDefinition(Remediation remediation)
    {
        return Builders<File>.Update.Combine(SetIsMovedAndLostTags(remediation));
    }

    public static UpdateDefinition<File> ConfigureFileTaggerRemediationUpdateDefinition(Remediation remediation)
    {
        return Builders<File>.Update.Combine(SetIsTagged(remediation.IsTagged));
    }

    /// <summary>
    /// Writes IsDeleted plus two DeepCdr fields and leaves the other DeepCdr fields, such as
    /// SanitizedFile and DecryptStatus, untouched. remediation.DeepCdr must be non-null.
    /// </summary>
    public static UpdateDefinition<File> ConfigureDeepCdrHandlerRemediationUpdateDefinition(Remediation remediation)
    {
        return Builders<File>.Update.Combine(SetIsDeleted(remediation.IsDeleted))
                                    .Set(cdr => cdr.Remediation.DeepCdr.IsSanitized, remediation.DeepCdr.IsSanitized)
                                    .Set(cdr => cdr.Remediation.DeepCdr.DeepCdrOriginalFileHandlingType, remediation.DeepCdr.DeepCdrOriginalFileHandlingType);
    }

    public static UpdateDefinition<File> SanitizedFile(FileBase sanitizedFileBase)
    {
        return Builders<File>.Update.Set(e => e.Remediation.DeepCdr.SanitizedFile, sanitizedFileBase);
    }

    public static UpdateDefinition<File> SetHasSanitizedFileBeenMoved(bool isMoved)
    {
        return Builders<File>.Update.Set(e => e.Remediation.DeepCdr.HasSanitizedFileBeenMoved, isMoved);
    }

    /// <summary>
    /// ToString() stores the exception type, message, inner exceptions and stack trace as one
    /// string. A null exception throws here.
    /// </summary>
    public static UpdateDefinition<File> FileScanExceptionDetailsUpdateDefinition(Exception exception)
    {
        return Builders<File>.Update.Set(e => e.ExceptionDetails, exception.ToString());
    }

    /// <summary>
    /// The etag argument is stored in the Hash field, so the stored hash is whatever tag the caller
    /// supplies.
    /// </summary>
    public static UpdateDefinition<File> HashAndSize(string etag, long size)
    {
        return Builders<File>.Update.Set(f => f.Hash, etag)
            .Set(f => f.Size, size);
    }

    /// <summary>
    /// Writes five fields in one update: Hash, Size, IsTagged forced to false, FileSource, and
    /// DeepCdr.IsSanitized forced to true.
    /// </summary>
    public static UpdateDefinition<File> FileIsSanitizedAndEncryptedAndLostTags(FileSource fileSource, string etag, long size)
    {
        return Builders<File>.Update.Combine(HashAndSize(etag, size), SetIsTagged(false))
                                    .Set(f => f.FileSource, fileSource)
                                    .Set(f => f.Remediation.DeepCdr.IsSanitized, true);
    }

    public static UpdateDefinition<File> FilePathAndHash(string etag, string path)
    {
        return Builders<File>.Update.Set(f => f.Hash, etag)
                                    .Set(f => f.Path, path);
    }
    
    /// <summary>
    /// Sets both percentages back to 0 in one update; no other progress or timing fields change.
    /// </summary>
    public static UpdateDefinition<File> ResetUploadAndScanProgress()
    {
        return Builders<File>.Update.Set(f => f.Progress.Scan, 0)
                                    .Set(f => f.Progress.Upload, 0);
    }
    
    /// <summary>
    /// Example: a file with ProcessingRetryCount 2 ends at 3, with ProcessingState Failed and the
    /// failure time set, all in the same write.
    /// </summary>
    public static UpdateDefinition<File> FileProcessingFailedUpdateDefinitions(DateTime processingFailedTime)
    {
        return Builders<File>.Update.Combine(ProcessingFailedTime(processingFailedTime), 
            ProcessingStateUpdateDefinition(ProcessingState.Failed), 
            IncreaseProcessingRetryCount());
    }
    
    /// <summary>
    /// $inc adds 1 to the stored count. When the field is missing, MongoDB creates it with the
    /// value 1.
    /// </summary>
    public static UpdateDefinition<File> IncreaseProcessingRetryCount()
    {
        return Builders<File>.Update.Inc(e => e.FileProcessingDetails.ProcessingRetryCount, 1);
    }
    
    public static UpdateDefinition<File> SetDecryptStatus(DecryptStatus decryptStatus)
    {
        return Builders<File>.Update.Set(e => e.Remediation.DeepCdr.DecryptStatus, decryptStatus);
    }
    
    private static UpdateDefinition<File> ProcessingFailedTime(DateTime processingFailedTime)
    {
        return Builders<File>.Update.Set(f => f.FileProcessingDetails.ProcessingFailedTime, processingFailedTime);
    }
    
    private static UpdateDefinition<File> SetIsTagged(bool isFileTagged)
    {
        return Builders<File>.Update.Set(e => e.Remediation.IsTagged, isFileTagged);
    }
    
    private static UpdateDefinition<File> SetIsDeleted(bool isFileDeleted)
    {
        return Builders<File>.Update.Set(e => e.Remediation.IsDeleted, isFileDeleted);
    }
    
    /// <summary>
    /// Copies both IsTagged and IsMoved from the given remediation, so tags are cleared only when
    /// remediation.IsTagged is false.
    /// </summary>
    private static UpdateDefinition<File> SetIsMovedAndLostTags(Remediation remediation)
    {
        return Builders<File>.Update.Combine(SetIsTagged(remediation.IsTagged))
                            .Set(e => e.Remediation.IsMoved, remediation.IsMoved);
    }
}
