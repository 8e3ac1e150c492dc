/*
 * Decides when two SMB storage entries are the same. It compares user, password, server and share
 * path, and hashes a subset of those fields.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.models;

public sealed class SmbStorageEqualityComparer : IEqualityComparer<SmbStorage>
{
    public Boolean Equals(SmbStorage? st1, SmbStorage? st2)
    {
        if (st1 == null && st2 == null)
            return true;

        if (st1 == null || st2 == null)
            return false;

        var x = st1.StorageCredentials;
        var y = st2.StorageCredentials;

        return String.Equals(x?.User, y?.User) && String.Equals(x?.Password, y?.Password) && String.Equals(x?.Server, y?.Server) &&
               String.Equals(st1.Source?.SharePath, st2.Source?.SharePath);
    }

    /// <summary>
    /// Server is left out of the hash, so entries that differ only by server share a hash. Equal
    /// entries always hash alike.
    /// </summary>
    public Int32 GetHashCode(SmbStorage obj) => (obj.StorageCredentials?.User + obj.StorageCredentials?.Password + obj.Source?.SharePath).GetHashCode();
}
