/*
 * Turns a tagging configuration into blob tags, applies them through the object tagger and reports
 * the outcome as a remediation result. Each enabled configured tag becomes a key taken from its
 * custom name, with a value chosen by its tag type. Tag-limit failures and tag read or write
 * failures are logged and answered as Error, and ShouldNotRetry is set only for the limit.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// The timestamp is a preformatted string, used as a tag value unchanged.
    /// </summary>
    internal sealed class ObjectTaggingCommandRequest(StorageMessage storage, string timestamp, ObjectMessage objectMessage, ScanInstanceResultI scanResultCore)
        : IRequest<ObjectTaggingCommandResponse>
    {
        public StorageMessage Storage { get; } = storage ?? throw new ArgumentNullException(nameof(storage));
        public string Timestamp { get; } = timestamp ?? throw new ArgumentNullException(nameof(timestamp));
        public ObjectMessage ObjectMessage { get; } = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
        /// <summary>
        /// Unlike the other constructor values, this is not checked for null.
        /// </summary>
        public ScanInstanceResultI ScanResultCore { get; } = scanResultCore;
        public AccountMessage Account { get; init; }
        /// <summary>
        /// The handler reads this without a null check, so it must be set.
        /// </summary>
        public ObjectTaggingConfigMessage TaggingConfig { get; init; }
    }

    internal sealed class ObjectTaggingCommandResponse
    {
        public RemediationResult RemediationResult { get; init; }
        public Exception Exception { get; init; }
        /// <summary>
        /// True only when the tag limit was hit; RemediationActionsService puts it into the
        /// completed event's metadata.
        /// </summary>
        public bool ShouldNotRetry { get; init; }
    }

    /// <summary>
    /// Applies the enabled configured tags to a blob, taking each value from its tag type.
    /// </summary>
    internal sealed class ObjectTaggingCommandHandler(IObjectTagger objectTagger) : IRequestHandler<ObjectTaggingCommandRequest, ObjectTaggingCommandResponse>
    {
        public async Task<ObjectTaggingCommandResponse> Handle(ObjectTaggingCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var config = request.TaggingConfig;
            // The query is deferred, so tag values are produced only when the tagger enumerates
            // it. The same goes for the ArgumentOutOfRangeException for an unknown tag type, which
            // is not among the exceptions caught below and so leaves the handler.
            var tags = config.FileTags.Where(tag => tag.IsEnabled).Select(tag => new TagData(tag.ObjectTagKey.CustomName, tag.TagType switch
            {
                TagType.CustomProcessingResult => CustomProcessingResult(request.ScanResultCore, config.FileTags.First(t => t.TagType == TagType.CustomProcessingResult).CustomValues),
                TagType.ObjectIdentity => request.ObjectMessage.Id,
                TagType.Timestamp => request.Timestamp,
                _ => throw new ArgumentOutOfRangeException(nameof(TagType))
            }));

            var logInfo = request.ObjectMessage.GetLogInfo();
            try
            {
                await objectTagger.AddScanResultTagsToObject(request.ObjectMessage, request.Storage, request.Account, tags, cancellationToken).ConfigureAwait(false);
            }
            catch (TagLimitReachedException e)
            {
                // The tag limit will not clear on its own, so retrying is marked as pointless.
                Log.Error(e, $"Remediation failed. Unable to apply tags to object {logInfo.Template}", logInfo.DataObjects);
                return new ObjectTaggingCommandResponse { RemediationResult = RemediationResult.Error, Exception = e, ShouldNotRetry = true };
            }
            catch (Exception e) when (e is RetrieveObjectTagException or ModifyObjectTagException)
            {
                Log.Error(e, $"Remediation failed. Unable to apply tags to object {logInfo.Template}", logInfo.DataObjects);
                return new ObjectTaggingCommandResponse { RemediationResult = RemediationResult.Error, Exception = e };
            }

            return new ObjectTaggingCommandResponse { RemediationResult = RemediationResult.Success };
        }

        private static string CustomProcessingResult(ScanInstanceResultI scanResult, IEnumerable<ObjectTagValueMessage> values)
        {
            // Maps the scan result's string form to its configured custom name by an exact,
            // case-sensitive match on DefaultName. With a value of DefaultName X and CustomName Y,
            // a result X gives Y and any other result is used as is. A matching value whose
            // CustomName is null also falls back to the result string.
            var processingResult = ScanResult.ConvertToString(scanResult);
            return values.FirstOrDefault(value => string.Equals(processingResult, value.DefaultName))?.CustomName ?? processingResult;
        }
    }
}
