/*
 * Reads, merges and writes Azure blob index tags for one object at a time. RetrieveObjectTags and
 * PushObjectTags each build their own blob client from the storage and account messages.
 * ModifyObjectTags merges old and new tag lists without touching the service. Service and sign-in
 * failures become RetrieveObjectTagException or ModifyObjectTagException, which the tagging
 * command reports as errors.
 */
using Azure;
using Azure.Identity;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// Blob index tags: new tags replace old ones with the same key; a blob holds at most 10.
    /// </summary>
    internal sealed class AzureBlobObjectTagger(IAzureBlobClientFactory azureBlobClientFactory) : ObjectTagger
    {
        private const int MaxTagCount = 10;

        public override async Task<IEnumerable<TagData>> RetrieveObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
            CancellationToken cancellationToken)
        {
            var storage = AzureBlobStorageMessage.From(storageMessage, accountMessage);
            try
            {
                var tags = await azureBlobClientFactory.GetBlobClient(storage.AzureBlobCredentials, storage.AzureBlobSource.Container, storage.BlobName(objectPath))
                    .GetTagsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                // Copied into a list, so the result no longer depends on the response.
                return tags.Value.Tags.Select(tag => new TagData(tag.Key, tag.Value)).ToList();
            }
            catch (Exception e) when (e is RequestFailedException or AuthenticationFailedException)
            {
                // Only the message of the original failure is carried over. Other exception types
                // pass through unchanged.
                throw new RetrieveObjectTagException($"Reading the tags of {objectPath} failed: {e.Message}");
            }
        }

        protected override IEnumerable<TagData> ModifyObjectTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags)
        {
            var tags = newTags.ToList();
            // A new tag replaces the old one with the same key, and the remaining old tags stay
            // ahead of the new ones: old a=1,b=2 with new b=3,c=4 gives a=1,b=3,c=4. The limit is
            // checked on the merged count, so 8 old plus 3 new distinct keys (11) throws
            // TagLimitReachedException.
            var merged = oldTags.Where(old => tags.All(tag => tag.Key != old.Key)).Concat(tags).ToList();
            return merged.Count > MaxTagCount ? throw new TagLimitReachedException() : merged;
        }

        public override async Task<TagResult> PushObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, IEnumerable<TagData> newTags,
            CancellationToken cancellationToken)
        {
            var storage = AzureBlobStorageMessage.From(storageMessage, accountMessage);
            try
            {
                var blob = azureBlobClientFactory.GetBlobClient(storage.AzureBlobCredentials, storage.AzureBlobSource.Container, storage.BlobName(objectPath));
                // SetTagsAsync replaces the blob's whole tag set with these tags. Two tags with
                // the same key make ToDictionary throw ArgumentException, which the catch below
                // does not turn into ModifyObjectTagException.
                await blob.SetTagsAsync(newTags.ToDictionary(tag => tag.Key, tag => tag.Value), cancellationToken: cancellationToken).ConfigureAwait(false);
                // The hash and last-modified time are read by a separate properties call after the
                // tag write.
                var properties = (await blob.GetPropertiesAsync(cancellationToken: cancellationToken).ConfigureAwait(false)).Value;
                return new TagResult { Hash = properties.ETag.ToString().Trim('"'), LastModified = properties.LastModified.UtcDateTime };
            }
            catch (Exception e) when (e is RequestFailedException or AuthenticationFailedException)
            {
                throw new ModifyObjectTagException($"Writing the tags of {objectPath} failed: {e.Message}");
            }
        }
    }
}
