/*
 * Defines the tagging contract and a template method that runs three steps in a fixed order: read
 * the file's current tags, merge the scan tags into them, then push the merged set back.
 * Subclasses supply each step for one storage type. The push receives the merged list, so it
 * writes the complete tag set and not only the additions.
 */
using jalridex.mdcs.models;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal interface IFileTagger
{
    Task AddScanResultTagsToFile(File file, Storage storage, IEnumerable<TagData> fileTags, CancellationToken cancellationToken);
}

internal abstract class FileTagger : IFileTagger
{
    public virtual async Task AddScanResultTagsToFile(File file, Storage storage, IEnumerable<TagData> fileTags, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var oldTags = await RetrieveFileTags(file, storage, cancellationToken).ConfigureAwait(false);
        var newlyModifiedTags =  ModifyFileTags(oldTags, fileTags);

        await PushFileTags(file, storage, newlyModifiedTags, cancellationToken).ConfigureAwait(false);
    }

    protected abstract Task<IEnumerable<TagData>> RetrieveFileTags(File file, Storage storage, CancellationToken cancellationToken);
    
    protected abstract IEnumerable<TagData> ModifyFileTags(IEnumerable<TagData> oldTags, IEnumerable<TagData> newTags);
    
    protected abstract Task PushFileTags(File file, Storage storage, IEnumerable<TagData> newTags, CancellationToken cancellationToken);
}
