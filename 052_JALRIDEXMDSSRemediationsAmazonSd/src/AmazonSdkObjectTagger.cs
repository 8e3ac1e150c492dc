/*
 * Reads, merges and writes the S3 tags of one object key in the storage's bucket. The merge keeps
 * old tags whose keys are not being set, appends the new ones and rejects any result above the tag
 * cap. Pushing writes a tag set and then reads back the object's ETag and last-modified time.
 */
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;

namespace jalridex.mdss.remediations.amazonsdk.service;

/// <summary>
/// Object tags in S3: new tags replace old ones with the same key; S3 allows at most 10 per object.
/// </summary>
internal sealed class AmazonSdkObjectTagger(IAmazonClientFactory amazonClientFactory) : ObjectTagger
{
    private const int MaxTagCount = 10;

    public override async Task<IEnumerable<TagData>> RetrieveObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken)
    {
        var storage = AmazonSdkStorageMessage.From(storageMessage, accountMessage);
        using var client = amazonClientFactory.CreateAmazonS3Client(storage.AmazonSdkStorageCredentials, cancellationToken);
        try
        {
            var response = await client.GetObjectTaggingAsync(new GetObjectTaggingRequest { BucketName = storage.AmazonSdkStorageSource.BucketName, Key = objectPath }, cancellationToken).ConfigureAwait(false);
            // A null tag set in the response yields an empty list.
            return (response.Tagging ?? []).Select(tag => new TagData(tag.Key, tag.Value)).ToList();
        }
        catch (AmazonS3Exception e)
        {
            // Only the S3 message is kept; the original exception is not attached.
            throw new RetrieveObjectTagException($"Reading the tags of {objectPath} failed: {e.Message}");
        }
    }

    protected override IEnumerable<TagData> ModifyObjectTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags)
    {
        var tags = newTags.ToList();
        // Example: old a=1,b=2 merged with new b=3,c=4 gives a=1,b=3,c=4. Keys repeated within the
        // new set are not merged with each other.
        var merged = oldTags.Where(old => tags.All(tag => tag.Key != old.Key)).Concat(tags).ToList();
        // A count of exactly 10 passes, while 11 throws TagLimitReachedException.
        return merged.Count > MaxTagCount ? throw new TagLimitReachedException() : merged;
    }

    public override async Task<TagResult> PushObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, IEnumerable<TagData> newTags, CancellationToken cancellationToken)
    {
        var storage = AmazonSdkStorageMessage.From(storageMessage, accountMessage);
        using var client = amazonClientFactory.CreateAmazonS3Client(storage.AmazonSdkStorageCredentials, cancellationToken);
        try
        {
            // The set sent here replaces the object's whole tag set in S3, so it must already
            // contain every tag that should remain.
            await client.PutObjectTaggingAsync(new PutObjectTaggingRequest
            {
                BucketName = storage.AmazonSdkStorageSource.BucketName, Key = objectPath,
                Tagging = new Tagging { TagSet = newTags.Select(tag => new Tag { Key = tag.Key, Value = tag.Value }).ToList() }
            }, cancellationToken).ConfigureAwait(false);
            // This is read after the write so that the returned ETag and LastModified reflect the
            // object after tagging.
            var metadata = await client.GetObjectMetadataAsync(storage.AmazonSdkStorageSource.BucketName, objectPath, cancellationToken).ConfigureAwait(false);
            return new TagResult { Hash = metadata.ETag, LastModified = metadata.LastModified };
        }
        catch (AmazonS3Exception e)
        {
            throw new ModifyObjectTagException($"Writing the tags of {objectPath} failed: {e.Message}");
        }
    }
}
