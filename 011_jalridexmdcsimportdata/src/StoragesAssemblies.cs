/*
 * Holds per-version lookup tables that pair the current storage type names with the names of the
 * matching legacy storage classes for V210, V211, V212 and V213. Each forward table maps a fixed
 * "Namespace.Type, Assembly" string to a name built from a legacy class, and the reverse tables
 * swap those pairs to turn a legacy name back into a current one. Every table is static, built
 * once at type initialization in field order, and shared by all callers.
 */
namespace jalridex.mdcs.import.data;

internal static class StoragesAssemblies
{
    /// <summary>
    /// The nine keys are literal strings, so a key stays the same even if a current model class is
    /// renamed or moved; a type name that matches none of these strings has no entry in any table.
    /// </summary>
    private const string SmbStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.SmbStorage, jalridex.mdcs.models";
    private const string AmazonS3StorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.AmazonS3Storage, jalridex.mdcs.models";
    private const string OneDriveStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.OneDriveStorage, jalridex.mdcs.models";
    private const string BoxStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.BoxStorage, jalridex.mdcs.models";
    private const string S3CompatibleStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.S3CompatibleStorage, jalridex.mdcs.models";
    private const string SmbCompatibleStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.SmbCompatibleStorage, jalridex.mdcs.models";
    private const string DellIsilonStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.DellIsilonStorage, jalridex.mdcs.models";
    private const string AzureFilesStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.AzureFilesStorage, jalridex.mdcs.models";
    private const string AzureBlobStorageAssemblyFullyQualifiedName = "jalridex.mdcs.models.AzureBlobStorage, jalridex.mdcs.models";

    /// <summary>
    /// The V210 table covers only four storage kinds and uses SmbStorage as its Smb key; the other
    /// five constants have no entry here. Each value is the legacy class's FullName, a comma and a
    /// space, then its assembly's simple name, so it follows that class wherever it is declared.
    /// </summary>
    internal static readonly IDictionary<string, string> V210StoragesDictionary = new Dictionary<string, string>
            {
                {
                    AmazonS3StorageAssemblyFullyQualifiedName,
                    $"{typeof(AmazonS3StorageLegacy210).FullName}, {typeof(AmazonS3StorageLegacy210).Assembly.GetName().Name}"
                },
                {
                    OneDriveStorageAssemblyFullyQualifiedName,
                    $"{typeof(OneDriveStorageLegacy210).FullName}, {typeof(OneDriveStorageLegacy210).Assembly.GetName().Name}"
                },
                {
                    BoxStorageAssemblyFullyQualifiedName,
                    $"{typeof(BoxStorageLegacy210).FullName}, {typeof(BoxStorageLegacy210).Assembly.GetName().Name}"
                },
                {
                    SmbStorageAssemblyFullyQualifiedName,
                    $"{typeof(SmbStorageLegacy210).FullName}, {typeof(SmbStorageLegacy210).Assembly.GetName().Name}"
                }
            };

    /// <summary>
    /// From V211 on, SmbStorage is no longer a key: two Smb-family keys (SmbCompatibleStorage and
    /// one more) take its place, and S3CompatibleStorage, AzureFilesStorage and AzureBlobStorage
    /// are added, giving eight entries. Example: the AmazonS3Storage key maps to the FullName of
    /// AmazonS3StorageLegacy211 followed by ", " and the simple name of its assembly.
    /// </summary>
    internal static readonly IDictionary<string, string> V211StoragesDictionary = new Dictionary<string, string>
            {
                {
                    AmazonS3StorageAssemblyFullyQualifiedName,
                    $"{typeof(AmazonS3StorageLegacy211).FullName}, {typeof(AmazonS3StorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    OneDriveStorageAssemblyFullyQualifiedName,
                    $"{typeof(OneDriveStorageLegacy211).FullName}, {typeof(OneDriveStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    BoxStorageAssemblyFullyQualifiedName,
                    $"{typeof(BoxStorageLegacy211).FullName}, {typeof(BoxStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    S3CompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(S3CompatibleStorageLegacy211).FullName}, {typeof(S3CompatibleStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    SmbCompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(SmbCompatibleStorageLegacy211).FullName}, {typeof(SmbCompatibleStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    DellIsilonStorageAssemblyFullyQualifiedName,
                    $"{typeof(DellIsilonStorageLegacy211).FullName}, {typeof(DellIsilonStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    AzureFilesStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureFilesStorageLegacy211).FullName}, {typeof(AzureFilesStorageLegacy211).Assembly.GetName().Name}"
                },
                {
                    AzureBlobStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureBlobStorageLegacy211).FullName}, {typeof(AzureBlobStorageLegacy211).Assembly.GetName().Name}"
                }
            };

    /// <summary>
    /// Uses the same eight keys as V211, each pointed at its Legacy212 class; because the V211,
    /// V212 and V213 key sets are identical, any key found in one of them is found in the others.
    /// </summary>
    internal static readonly IDictionary<string, string> V212StoragesDictionary = new Dictionary<string, string>
            {
                {
                    AmazonS3StorageAssemblyFullyQualifiedName,
                    $"{typeof(AmazonS3StorageLegacy212).FullName}, {typeof(AmazonS3StorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    OneDriveStorageAssemblyFullyQualifiedName,
                    $"{typeof(OneDriveStorageLegacy212).FullName}, {typeof(OneDriveStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    BoxStorageAssemblyFullyQualifiedName,
                    $"{typeof(BoxStorageLegacy212).FullName}, {typeof(BoxStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    S3CompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(S3CompatibleStorageLegacy212).FullName}, {typeof(S3CompatibleStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    SmbCompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(SmbCompatibleStorageLegacy212).FullName}, {typeof(SmbCompatibleStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    DellIsilonStorageAssemblyFullyQualifiedName,
                    $"{typeof(DellIsilonStorageLegacy212).FullName}, {typeof(DellIsilonStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    AzureFilesStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureFilesStorageLegacy212).FullName}, {typeof(AzureFilesStorageLegacy212).Assembly.GetName().Name}"
                },
                {
                    AzureBlobStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureBlobStorageLegacy212).FullName}, {typeof(AzureBlobStorageLegacy212).Assembly.GetName().Name}"
                }
            };

    /// <summary>
    /// The same eight keys again, this time pointed at the Legacy213 classes.
    /// </summary>
    internal static readonly IDictionary<string, string> V213StoragesDictionary = new Dictionary<string, string>
            {
                {
                    AmazonS3StorageAssemblyFullyQualifiedName,
                    $"{typeof(AmazonS3StorageLegacy213).FullName}, {typeof(AmazonS3StorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    OneDriveStorageAssemblyFullyQualifiedName,
                    $"{typeof(OneDriveStorageLegacy213).FullName}, {typeof(OneDriveStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    BoxStorageAssemblyFullyQualifiedName,
                    $"{typeof(BoxStorageLegacy213).FullName}, {typeof(BoxStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    S3CompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(S3CompatibleStorageLegacy213).FullName}, {typeof(S3CompatibleStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    SmbCompatibleStorageAssemblyFullyQualifiedName,
                    $"{typeof(SmbCompatibleStorageLegacy213).FullName}, {typeof(SmbCompatibleStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    DellIsilonStorageAssemblyFullyQualifiedName,
                    $"{typeof(DellIsilonStorageLegacy213).FullName}, {typeof(DellIsilonStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    AzureFilesStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureFilesStorageLegacy213).FullName}, {typeof(AzureFilesStorageLegacy213).Assembly.GetName().Name}"
                },
                {
                    AzureBlobStorageAssemblyFullyQualifiedName,
                    $"{typeof(AzureBlobStorageLegacy213).FullName}, {typeof(AzureBlobStorageLegacy213).Assembly.GetName().Name}"
                }
            };

    /// <summary>
    /// Each reverse table swaps every pair. For example, the V212 reverse table maps the
    /// AmazonS3StorageLegacy212 name back to "jalridex.mdcs.models.AmazonS3Storage,
    /// jalridex.mdcs.models". ToDictionary throws on duplicate values, so each legacy class may
    /// appear only once per table. There is no reverse table for V210. These fields must stay below
    /// the forward tables, because static initializers run in text order; placed above them, the
    /// forward table would still be null and type initialization would fail.
    /// </summary>
    internal static readonly IDictionary<string, string> V211StoragesDictionaryReverse = V211StoragesDictionary.SwitchKeyWithValue();
    internal static readonly IDictionary<string, string> V212StoragesDictionaryReverse = V212StoragesDictionary.SwitchKeyWithValue();
    internal static readonly IDictionary<string, string> V213StoragesDictionaryReverse = V213StoragesDictionary.SwitchKeyWithValue();
}
