/*
 * Treats two OneDriveStorage values as equal when tenant Id, client Id and source group all match
 * ordinally, with nulls at any level equal to each other, and hashes the same three fields.
 */
namespace jalridex.mdcs.models;

internal sealed class OneDriveStorageEqualityComparer : IEqualityComparer<OneDriveStorage>
{
    public bool Equals(OneDriveStorage? st1, OneDriveStorage? st2)
    {
        // handle nulls
        if (st1 == null && st2 == null)
        {
            return true; //if both are null they are equal
        }

        if (st1 == null || st2 == null)
        {
            return false;
        }

        // final validation
        return string.Equals(st1.StorageCredentials?.TenantId, st2.StorageCredentials?.TenantId)
               && string.Equals(st1.StorageCredentials?.ClientId, st2.StorageCredentials?.ClientId)
               && string.Equals(st1.Source?.Group, st2.Source?.Group);
    }

    public int GetHashCode(OneDriveStorage obj)
    {
        // Null parts become empty text in the concatenation, so the parts need no null check, but
        // obj itself must not be null.
        string hCode = obj.StorageCredentials?.TenantId + obj.StorageCredentials?.ClientId + obj.Source?.Group;
        return hCode.GetHashCode();
    }
}
