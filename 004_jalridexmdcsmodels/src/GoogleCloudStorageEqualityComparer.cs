/*
 * Decides whether two Google Cloud storage entries point at the same storage, treating two nulls
 * as equal and a single null as different.
 */
namespace jalridex.mdcs.models;

/// <summary>
/// Same credentials (key file or ADC), bucket and folder make the same storage.
/// </summary>
public sealed class GoogleCloudStorageEqualityComparer : IEqualityComparer<GoogleCloudStorage>
{
    public Boolean Equals(GoogleCloudStorage? st1, GoogleCloudStorage? st2)
    {
        if (st1 == null && st2 == null)
            return true;

        if (st1 == null || st2 == null)
            return false;

        var x = st1.StorageCredentials;
        var y = st2.StorageCredentials;

        return String.Equals(x?.Json, y?.Json) && x?.UseAdc == y?.UseAdc &&
               String.Equals(st1.Source?.BucketName, st2.Source?.BucketName) && String.Equals(st1.Source?.FolderLocation, st2.Source?.FolderLocation);
    }

    /// <summary>
    /// UseAdc is left out of the hash, which only adds collisions, since equal items still hash
    /// alike. Concatenation also lets bucket "ab" with folder "c" and bucket "a" with folder "bc"
    /// share a hash.
    /// </summary>
    public Int32 GetHashCode(GoogleCloudStorage obj) => (obj.StorageCredentials?.Json + obj.Source?.BucketName + obj.Source?.FolderLocation).GetHashCode();
}
