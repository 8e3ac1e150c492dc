using jalridex.mdss.remediations;

namespace jalridex.mdss.remediations;

/// <summary>
/// Reads and writes scan-result tags on stored objects.
/// </summary>
public interface IObjectTagger
{
    /// <summary>
    /// Add <see cref="tags"/> to <see cref="objectMessage.ObjectPath"/>
    /// </summary>
    /// <param name="objectMessage">The object to be tagged</param>
    /// <param name="storageMessage">The storage that contains <see cref="objectMessage.ObjectPath"/></param>
    /// <param name="accountMessage">The account that contains the <see cref="storageMessage"/></param>
    /// <param name="objectTags">The tags to be added</param>
    Task<TagResult> AddScanResultTagsToObject(
        ObjectMessage objectMessage,
        StorageMessage storageMessage,
        AccountMessage accountMessage,
        IEnumerable<TagData> objectTags,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves the <see cref="TagData"/> of a <see cref="objectPath"/>
    /// </summary>
    /// <param name="objectPath">The path to be tagged</param>
    /// <param name="storageMessage">The storage that contains <see cref="objectPath"/></param>
    /// <param name="accountMessage">The account that contains <see cref="storageMessage"/></param>
    /// <returns>A collection of <see cref="TagData"/> containing the currently assigned tags to a object</returns>
    public Task<IEnumerable<TagData>> RetrieveObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken);

    /// <summary>
    /// Replaces the tags of a <see cref="objectPath"/> with the given <see cref="newTags"/>.
    /// <para>It's very important to note that this will replace all existing tags, i.e. if there is to be a union of old and new tags you need to handle that beforehand.</para>
    /// </summary>
    /// <returns>The status of the operation as <see cref="TagStatus"/></returns>
    public Task<TagResult> PushObjectTags(string objectPath, StorageMessage storageMessage, AccountMessage accountMessage,
        IEnumerable<TagData> newTags, CancellationToken cancellationToken);
}
