/*
 * Reads, merges and writes the tags of objects stored in an Amazon S3 bucket. The base class calls
 * RetrieveFileTags to read the object's current tag set, then ModifyFileTags to merge the scan
 * tags into it and cap the result at ten, then PushFileTags to write the whole set back. Both S3
 * calls build a client from the storage's credentials. They address the object by the storage
 * source's bucket name, with the file's path as the key.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Tag = Amazon.S3.Model.Tag;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal sealed class AmazonFileTagger : FileTagger
{
    /// <summary>
    /// A merged set with more than this many tags is rejected by ModifyFileTags and is never sent
    /// to S3.
    /// </summary>
    private const int AmazonS3TagCountLimit = 10;

    private readonly IAmazonClientFactory _amazonClientFactory;

    public AmazonFileTagger(IAmazonClientFactory amazonClientFactory)
    {
        _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
    }

    protected override async Task<IEnumerable<TagData>> RetrieveFileTags(File file, Storage storage, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var amazonS3Client = _amazonClientFactory.CreateAmazonS3Client(storage.StorageCredentials, cancellationToken);
            // Any Storage that is not an AwsSdkStorage throws InvalidCastException here, which the
            // AmazonServiceException catch below does not handle.
            var source = ((AwsSdkStorage)storage).Source;
            var getObjectTaggingRequest = new GetObjectTaggingRequest
            {
                BucketName = source!.BucketName,
                Key = file.Path
            };
            
            var getTagsResponse = await amazonS3Client.GetObjectTaggingAsync(getObjectTaggingRequest, cancellationToken)
                .ConfigureAwait(false);

            // The projection is lazy and is only enumerated when UpdateFileTagList walks the old
            // tags.
            return getTagsResponse.Tagging.Select(tag => new TagData { Key = tag.Key, Value = tag.Value });
        }
        catch (AmazonServiceException ex)
        {
            var errorMessage = "Unable to retrieve tags of the target file " + file.Path + ". Error: " + ex.Message;
            ServiceLogger.LogError(LoggerName.PostActionsService, errorMessage);
            // Service errors become RetrieveFileTagException, which FileTaggerHandler wraps in a
            // PostActionException without the ShouldNotRetry flag.
            throw new RetrieveFileTagException(errorMessage);
        }
    }

    protected override IEnumerable<TagData> ModifyFileTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> fileTags)
    {
        var updatedTags = UpdateFileTagList(oldTags, fileTags);

        // Example: four existing tags plus three scan tags, one of which shares a key, merge to
        // six and pass. A merge reaching eleven throws TagLimitReachedException.
        if (updatedTags.Count <= AmazonS3TagCountLimit) return updatedTags;
        
        throw new TagLimitReachedException();
    }

    protected override async Task PushFileTags(File file, Storage storage, IEnumerable<TagData> newTags, CancellationToken cancellationToken)
    {
        var amazonS3Client = _amazonClientFactory.CreateAmazonS3Client(storage.StorageCredentials, cancellationToken);
        var source = ((AwsSdkStorage)storage).Source;

        var tags = newTags.Select(e => new Tag
        {
            Key = e.Key,
            Value = e.Value,
        }).ToList();

        var putTagsRequest = new PutObjectTaggingRequest
        {
            Tagging = new Tagging
            {
                TagSet = tags
            },
            BucketName = source!.BucketName,
            Key = file.Path
        };
        
        try
        {
            // Any failure here, cancellation included, is logged and rethrown as
            // ModifyFileTagException, which carries only the message text.
            await amazonS3Client.PutObjectTaggingAsync(putTagsRequest, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            ServiceLogger.LogException(LoggerName.PostActionsService, "Unable to update tags", e);

            throw new ModifyFileTagException("Unable to update tags - " + e.Message);
        }
    }

    /// <summary>
    /// Existing tags keep their order and take the new value when a scan tag has the same key,
    /// matched ordinally and case-sensitively. Unmatched scan tags are appended at the end.
    /// Example: old [a=1, b=2] with new [b=9, c=3] gives [a=1, b=9, c=3].
    /// </summary>
    private static IReadOnlyCollection<TagData> UpdateFileTagList(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags)
    {
        var keepOurTags = new List<TagData>();
        var tagsToAdd = newTags.ToList();
        foreach (var tag in oldTags)
        {
            var foundTagData = tagsToAdd.Find(e => string.Equals(e.Key , tag.Key));
            var tagData = new TagData
            {
                Key = tag.Key,
                Value = foundTagData?.Value ?? tag.Value
            };
            
            if (foundTagData is not null)
            {
                // Removing the matched tag keeps it from being appended a second time. Only the
                // first match is removed, so a duplicate key among the new tags is still appended.
                tagsToAdd.Remove(foundTagData);
            }

            keepOurTags.Add(tagData);
        }

        return keepOurTags.Concat(tagsToAdd).ToList();
    }
}
