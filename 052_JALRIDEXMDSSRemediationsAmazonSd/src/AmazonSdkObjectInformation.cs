/*
 * Carries the per-operation inputs for S3 uploads, deletes and renames: each holds a key within
 * the source bucket, and a rename derives its destination key from that key.
 */
using jalridex.mdcs.amazon;

namespace jalridex.mdss.remediations.amazonsdk.service;

/// <summary>
/// Upload of one object to <see cref="Key"/> in the storage's bucket.
/// </summary>
internal sealed class AmazonSdkObjectUploadInformation(AmazonSdkStorageMessage storage, AccountMessage account, Stream uploadStream, string key)
    : ObjectUploadInformation(storage, account, uploadStream)
{
    public AmazonSdkStorageMessage AmazonSdkStorage { get; } = storage;
    public string Key { get; } = key;
}

internal sealed record AmazonSdkObjectDeleteInformation(AmazonSdkCredentialsMessage Credentials, AmazonSdkSourceMessage Source, string Key);

internal sealed record AmazonSdkObjectRenameInformation(AmazonSdkCredentialsMessage Credentials, AmazonSdkSourceMessage Source, string Key, string Name, string NewName)
{
    /// <summary>
    /// Only the trailing Name is swapped. Key "docs/a.txt" with Name "a.txt" and NewName "b.txt"
    /// gives "docs/b.txt". If Key does not end with Name, or equals it, the result is NewName
    /// alone, which is a key at the bucket root.
    /// </summary>
    public string NewKey => Key.Length > Name.Length && Key.EndsWith(Name, StringComparison.Ordinal) ? Key[..^Name.Length] + NewName : NewName;
}
