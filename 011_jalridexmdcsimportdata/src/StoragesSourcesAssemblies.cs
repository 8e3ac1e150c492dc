/*
 * Pairs the five current storage source type names with their Legacy213 source classes, and keeps
 * a swapped copy for the opposite lookup.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

internal static class StoragesSourcesAssemblies
{
    /// <summary>
    /// Keys are literal "Namespace.Type, Assembly" strings, so they do not follow any later rename
    /// of the current source classes.
    /// </summary>
    private const string AmazonS3StorageSourceAssemblyFullyQualifiedName = "jalridex.mdcs.models.AmazonS3Source, jalridex.mdcs.models";
    private const string OneDriveStorageSourceAssemblyFullyQualifiedName = "jalridex.mdcs.models.OneDriveSource, jalridex.mdcs.models";
    private const string BoxStorageSourceAssemblyFullyQualifiedName = "jalridex.mdcs.models.BoxSource, jalridex.mdcs.models";
    private const string SmbCompatibleStorageSourceAssemblyFullyQualifiedName = "jalridex.mdcs.models.SmbSource, jalridex.mdcs.models";
    private const string AzureBlobStorageSourceAssemblyFullyQualifiedName = "jalridex.mdcs.models.AzureBlobSource, jalridex.mdcs.models";

    /// <summary>
    /// Each value is a legacy class's FullName plus ", " and its assembly's simple name, computed
    /// once at type initialization. All five values differ, which the reverse map requires.
    /// </summary>
    internal static readonly IDictionary<string, string> V213StoragesSourcesDictionary = new Dictionary<string, string>
    {
        { AmazonS3StorageSourceAssemblyFullyQualifiedName, $"{typeof(AmazonS3SourceLegacy213).FullName}, {typeof(AmazonS3SourceLegacy213).Assembly.GetName().Name}" },
        { OneDriveStorageSourceAssemblyFullyQualifiedName, $"{typeof(OneDriveSourceLegacy213).FullName}, {typeof(OneDriveSourceLegacy213).Assembly.GetName().Name}" },
        { BoxStorageSourceAssemblyFullyQualifiedName, $"{typeof(BoxSourceLegacy213).FullName}, {typeof(BoxSourceLegacy213).Assembly.GetName().Name}" },
        { SmbCompatibleStorageSourceAssemblyFullyQualifiedName, $"{typeof(SmbSourceLegacy213).FullName}, {typeof(SmbSourceLegacy213).Assembly.GetName().Name}" },
        { AzureBlobStorageSourceAssemblyFullyQualifiedName, $"{typeof(AzureBlobSourceLegacy213).FullName}, {typeof(AzureBlobSourceLegacy213).Assembly.GetName().Name}" }
    };

    /// <summary>
    /// Must stay after the forward map, because static initializers run in text order and the
    /// forward map would otherwise still be null.
    /// </summary>
    internal static readonly IDictionary<string, string> V213StoragesSourcesDictionaryReverse = V213StoragesSourcesDictionary.SwitchKeyWithValue();
}
