using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data required for sanitization process.
/// </summary>
public sealed class SanitizerData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SanitizerData"/> class.
    /// </summary>
    /// <param name="originalObject">The original object message.</param>
    /// <param name="sanitizedObject">The sanitized object message.</param>
    /// <param name="storageToUploadSanitizedObject">The storage message to upload the sanitized object.</param>
    /// <param name="accountToUploadSanitizedObject">The account message to upload the sanitized object.</param>
    /// <param name="scan">The scan message.</param>
    /// <param name="scanInstanceMessage">The scan instance message.</param>
    /// <param name="scanDataId">The scan data ID.</param>
    /// <param name="sourceStorage">The current storage message.</param>
    /// <param name="sourceAccount">The current account message.</param>
    public SanitizerData(
        ObjectMessage originalObject,
        ObjectMessage sanitizedObject, 
        StorageMessage storageToUploadSanitizedObject, 
        AccountMessage accountToUploadSanitizedObject,  
        ScanMessage scan, 
        ScanInstanceMessage scanInstanceMessage,
        string scanDataId,
        StorageMessage sourceStorage,
        AccountMessage sourceAccount)
    {
        // Every argument is required, so a missing sanitized object, scan or either account fails
        // here rather than later during upload.
        ScanInstanceMessage = scanInstanceMessage ?? throw new ArgumentNullException(nameof(scanInstanceMessage));
        OriginalObject = originalObject ?? throw new ArgumentNullException(nameof(originalObject));
        StorageToUploadSanitizedObject = storageToUploadSanitizedObject ?? throw new ArgumentNullException(nameof(storageToUploadSanitizedObject));
        AccountToUploadSanitizedObject = accountToUploadSanitizedObject ?? throw new ArgumentNullException(nameof(accountToUploadSanitizedObject));
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        // ScanDataId is internal, so only this assembly can read it even though it is checked and
        // stored like the public values.
        ScanDataId = scanDataId ?? throw new ArgumentNullException(nameof(scanDataId));
        SanitizedObject = sanitizedObject ?? throw new ArgumentNullException(nameof(sanitizedObject));
        SourceStorage = sourceStorage ?? throw new ArgumentNullException(nameof(sourceStorage));
        // The source storage and account are kept apart from the upload target, so the sanitized
        // copy can go to a different storage and account than the original.
        SourceAccount = sourceAccount ?? throw new ArgumentNullException(nameof(sourceAccount));
    }

    /// <summary>
    /// Gets the scan instance message.
    /// </summary>
    public ScanInstanceMessage ScanInstanceMessage { get; }

    /// <summary>
    /// Gets the storage message to upload the sanitized object.
    /// </summary>
    public StorageMessage StorageToUploadSanitizedObject { get; }

    /// <summary>
    /// Gets the original object message.
    /// </summary>
    public ObjectMessage OriginalObject { get; }

    /// <summary>
    /// Gets the sanitized object message.
    /// </summary>
    public ObjectMessage SanitizedObject { get; }

    /// <summary>
    /// Gets the scan message.
    /// </summary>
    public ScanMessage Scan { get; }

    /// <summary>
    /// Gets the scan data ID.
    /// </summary>
    internal string ScanDataId { get; }

    /// <summary>
    /// Gets the current storage message.
    /// </summary>
    public StorageMessage SourceStorage { get; }

    /// <summary>
    /// Gets the current account message.
    /// </summary>
    public AccountMessage SourceAccount { get; }

    /// <summary>
    /// Gets the account message to upload the sanitized object.
    /// </summary>
    public AccountMessage AccountToUploadSanitizedObject { get; }
}
