/*
 * Base for storage-specific taggers that merge scan result tags into an object's existing tags.
 * Subclasses supply three steps: reading an object's tags, combining the old and new tags, and
 * writing the combined set back. AddScanResultTagsToObject runs these steps in that order against
 * the object's path and returns whatever the write step returns.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations;

public abstract class ObjectTagger : IObjectTagger
{
    public abstract Task<IEnumerable<TagData>> RetrieveObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken);

    protected abstract IEnumerable<TagData> ModifyObjectTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags);

    public abstract Task<TagResult> PushObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, IEnumerable<TagData> newTags, CancellationToken cancellationToken);

    public virtual async Task<TagResult> AddScanResultTagsToObject(
        ObjectMessage objectMessage,
        StorageMessage storageMessage,
        AccountMessage accountMessage,
        IEnumerable<TagData> objectTags,
        CancellationToken cancellationToken = default)
    {
        // Stops before any storage call if cancellation was already requested.
        cancellationToken.ThrowIfCancellationRequested();

        var oldTags = await RetrieveObjectTags(objectMessage.Path, storageMessage, accountMessage, cancellationToken);
        var tags = ModifyObjectTags(oldTags, objectTags);
        return await PushObjectTags(objectMessage.Path, storageMessage, accountMessage, tags, cancellationToken);
    }
}
