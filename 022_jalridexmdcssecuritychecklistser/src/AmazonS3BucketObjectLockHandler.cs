/*
 * Decides whether an S3 bucket has object lock turned on by fetching its object-lock configuration
 * through the shared checklist service. An "Enabled" flag yields Enabled. Any other value, a null
 * response, or the service's configuration-not-found error code yields NotConfigured with an
 * information log. Other S3 service or HTTP failures are logged and rethrown wrapped with the
 * bucket-lock title, and exceptions of any other type pass through unchanged.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.security.checklist.service;

internal sealed class AmazonS3BucketObjectLockHandler : IAmazonS3SecurityChecklistItemHandler
{
    private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;
    /// <summary>
    /// Compared ordinally and case-sensitively with the service exception's ErrorCode. A match
    /// means no lock configuration exists, which is reported as NotConfigured rather than as a
    /// failure.
    /// </summary>
    private const string ObjectLockConfigurationNotFoundErrorCode = "ObjectLockConfigurationNotFoundError";
    private const string EnabledObjectLockConfiguration = "Enabled";

    public AmazonS3BucketObjectLockHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
    {
        _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
    }

    public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Both log infos are built before the try so the catch block can use them. Their data
        // objects are concatenated storage first, matching the order of the two templates in each
        // message.
        var storageLogInfo = storage.GetLogInfo();
        var storageSourceLogInfo = storage.Source.GetLogInfo();
        try
        {
            var objectLockConfigurationResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketLockConfiguration(storage, cancellationToken).ConfigureAwait(false);
            // Null-conditional access turns a missing response or configuration into null, which
            // never equals "Enabled" and so falls through to NotConfigured. The value comparison
            // ignores case.
            if (string.Equals(objectLockConfigurationResponse?.ObjectLockConfiguration?.ObjectLockEnabled.Value, EnabledObjectLockConfiguration, StringComparison.OrdinalIgnoreCase))
            {
                return SecurityChecklistItemStatus.Enabled;
            }
            Log.Information($"{nameof(AmazonS3BucketObjectLockHandler)}: Check Failed! Object-lock is not enabled for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.NotConfigured;
        }
        catch (Exception ex) when(ex is Amazon.Runtime.AmazonServiceException or HttpRequestException)
        {
            // For an HttpRequestException the cast gives null, so only a service error carrying
            // this exact code counts as not configured.
            if (string.Equals((ex as Amazon.Runtime.AmazonServiceException)?.ErrorCode, ObjectLockConfigurationNotFoundErrorCode))
            {
                Log.Information($"{nameof(AmazonS3BucketObjectLockHandler)}: Check Failed! Object-lock is not configured for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.NotConfigured;
            }
            var message =
                $"{nameof(AmazonS3BucketObjectLockHandler)}: Failed to get object-lock configuration for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";
            Log.Error(ex, $"{nameof(AmazonS3BucketObjectLockHandler)}: Failed to get object-lock configuration for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.AmazonS3BucketLock, message, ex);
        }
    }
}
