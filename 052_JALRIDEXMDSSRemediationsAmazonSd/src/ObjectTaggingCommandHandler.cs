/*
 * Builds the list of tags that are enabled in the tagging config and applies them to the object
 * through the tagger. Tag errors are reported as an Error response. Each tag value depends on its
 * type: the custom processing result, the object's id, or the request's timestamp. A reached tag
 * limit is flagged so that the caller does not retry, while failures to read or write tags are
 * returned without that flag.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal class ObjectTaggingCommandHandler : IRequestHandler<ObjectTaggingCommandRequest, ObjectTaggingCommandResponse>
{
    private readonly IObjectTagger _amazonObjectTagger;
    
    public ObjectTaggingCommandHandler(IObjectTagger amazonObjectTagger)
    {
        _amazonObjectTagger = amazonObjectTagger ?? throw new ArgumentNullException(nameof(amazonObjectTagger));
    }
    
    public async Task<ObjectTaggingCommandResponse> Handle(ObjectTaggingCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        ObjectTaggingConfigMessage objectTaggingConfig = request.TaggingConfig;
        // This is a lazy query, so values are computed when the tagger enumerates it. An unknown
        // TagType would then throw ArgumentOutOfRangeException from inside that call, and neither
        // catch below matches that exception.
        IEnumerable<TagData> tags = objectTaggingConfig.FileTags
        .Where(e => e.IsEnabled)
        .Select(tag =>
        {
            // The tag key is the custom name configured for the tag, not the tag type.
            string tagKey = tag.ObjectTagKey.CustomName;
            string tagValue = tag.TagType switch
            {
                TagType.CustomProcessingResult => GetCustomProcessingResult(request.ScanResultCore, GetObjectTag(objectTaggingConfig, TagType.CustomProcessingResult).CustomValues),
                TagType.ObjectIdentity => request.ObjectMessage.Id,
                TagType.Timestamp => request.Timestamp,
                _ => throw new ArgumentOutOfRangeException(nameof(TagType)),
            };
            return new TagData(tagKey, tagValue);
        });
        
        TemplateLog objMessageLogInfo = request.ObjectMessage.GetLogInfo();
        try
        {
            await _amazonObjectTagger.AddScanResultTagsToObject(request.ObjectMessage, request.Storage, request.Account, tags, cancellationToken).ConfigureAwait(false);
        }
        catch (TagLimitReachedException e)
        {
            Log.Error(e, $"Remediation failed. Unable to apply tags to object {objMessageLogInfo.Template}", objMessageLogInfo.DataObjects);
            return new ObjectTaggingCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e,
                ShouldNotRetry = true
            };
        }
        catch (Exception e) when (e is RetrieveObjectTagException or ModifyObjectTagException)
        {
            Log.Error(e, $"Remediation failed. Unable to apply tags to object {objMessageLogInfo.Template}", objMessageLogInfo.DataObjects);
            return new ObjectTaggingCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = e
            };
        }
        
        return new ObjectTaggingCommandResponse
        {
            RemediationResult = RemediationResult.Success
        };
    }
    
    /// <summary>
    /// Returns the first config entry of the given type, whether enabled or not. First throws if no
    /// entry exists, but the caller only asks for a type it is already iterating over.
    /// </summary>
    private static ObjectTagMessage GetObjectTag(ObjectTaggingConfigMessage objectTaggingConfig, TagType tagType)
    {
        return objectTaggingConfig.FileTags.First(objectTag => objectTag.TagType == tagType);
    }
    
    /// <summary>
    /// If the scan result's string form equals a value's DefaultName, that value's CustomName is
    /// used. If nothing matches, or the matching CustomName is null, the raw result string is
    /// returned.
    /// </summary>
    private static string GetCustomProcessingResult(ScanInstanceResultI scanResultCore, IEnumerable<ObjectTagValueMessage> objectTagValues)
    {
        string processingResult = ScanResult.ConvertToString(scanResultCore);
        return objectTagValues.FirstOrDefault(e => string.Equals(processingResult, e.DefaultName))?.CustomName ?? processingResult;
    }
}
