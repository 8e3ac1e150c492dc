/*
 * Fills in missing Source and StorageCredentials type entries on a storage JSON token, choosing
 * the concrete class from its StorageType.ProtocolType. Both public methods follow one path: build
 * a protocol-to-class table, match the token's protocol against it, and add a type only when none
 * is present, so an existing entry is never overwritten.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

internal static class StoragePropertyTypesParser
{
    internal static void ParseSourceTypes(JToken current)
    {
        var storageProtocolTypes = new Dictionary<StorageProtocolType, Type>
        {
            { StorageProtocolType.Smb, typeof(SmbSource) },
            { StorageProtocolType.GraphSdk, typeof(OneDriveSource) },
            { StorageProtocolType.BoxSdk, typeof(BoxSource) },
            { StorageProtocolType.AwsSdk, typeof(AmazonS3Source) },
            { StorageProtocolType.AzureBlobSdk, typeof(AzureBlobSource) }
        };

        // The protocol is re-read once per table entry; keys are unique, so at most one entry
        // matches, and an unknown protocol value adds nothing.
        foreach (var (_, type) in storageProtocolTypes.Where(o => o.Key == GetStorageProtocolTypeValue(current)))
        {
            if (JsonStorageParser.GetStorageSourceType(current) == null) JsonStorageParser.AddStorageSourceType(current, type);
        }
    }

    internal static void ParseCredentialsTypes(JToken current)
    {
        var storageProtocolTypes = new Dictionary<StorageProtocolType, Type>
        {
            { StorageProtocolType.Smb, typeof(SmbCredentials) },
            { StorageProtocolType.GraphSdk, typeof(OneDriveCredentials) },
            { StorageProtocolType.BoxSdk, typeof(BoxCredentials) },
            { StorageProtocolType.AwsSdk, typeof(AmazonS3Credentials) },
            { StorageProtocolType.AzureBlobSdk, typeof(AzureBlobCredentials) }
        };

        foreach (var (_, type) in storageProtocolTypes.Where(o => o.Key == GetStorageProtocolTypeValue(current)))
        {
            if (JsonStorageParser.GetStorageCredentialType(current) == null) JsonStorageParser.AddStorageCredentialType(current, type);
        }
    }

    /// <summary>
    /// A token without a protocol value is rethrown as an import upgrade error; other failures,
    /// such as a missing StorageType object, pass through unchanged.
    /// </summary>
    private static StorageProtocolType GetStorageProtocolTypeValue(JToken current)
    {
        try
        {
            return (StorageProtocolType)JsonStorageParser.GetStorageProtocolTypeValue(current);
        }
        catch (ArgumentNullException e)
        {
            throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
        }
    }
}
