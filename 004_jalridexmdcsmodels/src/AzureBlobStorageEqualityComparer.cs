/*
 * Decides whether two AzureBlobStorage values point at the same store, so they can act as keys in
 * sets and dictionaries. The strategy is fixed at construction, and both Equals and GetHashCode
 * switch on it, so values that compare equal always build the same hash input. ByCredentials
 * compares tenant, client and storage account. ByCredentialsAndContainer also compares the source
 * container. Any other enum value falls back to credentials only.
 */
namespace jalridex.mdcs.models;

public sealed class AzureBlobStorageEqualityComparer : IEqualityComparer<AzureBlobStorage>
{
    private readonly AzureBlobEqualityStrategy _strategy;
    
    public AzureBlobStorageEqualityComparer(AzureBlobEqualityStrategy strategy = AzureBlobEqualityStrategy.ByCredentials)
    {
        _strategy = strategy;
    }

    public bool Equals(AzureBlobStorage? st1, AzureBlobStorage? st2)
    {
        // handle nulls
        if (st1 == null && st2 == null)
        {
            return true; //if both are null they are equal
        }
        // Reached only when exactly one side is null, because the both-null case has already
        // returned.
        if (st1 == null || st2 == null )
        {
            return false;
        }
        
        // choose the implemented strategy
        var areEquals = _strategy switch
        {
            AzureBlobEqualityStrategy.ByCredentials => EqualsByCredentials(st1, st2),
            AzureBlobEqualityStrategy.ByCredentialsAndContainer => EqualsByCredentialsAndContainer(st1, st2),
            _ => EqualsByCredentials(st1, st2)
        };
        return areEquals;
    }
    
    private static bool EqualsByCredentials(AzureBlobStorage st1, AzureBlobStorage st2)
    {
        // A missing StorageCredentials turns each field into null, and null equals null, so two
        // storages that both lack credentials count as equal. The comparison is ordinal and
        // case-sensitive.
        return string.Equals(st1.StorageCredentials?.TenantId, st2.StorageCredentials?.TenantId)
               && string.Equals(st1.StorageCredentials?.ClientId, st2.StorageCredentials?.ClientId)
               && string.Equals(st1.StorageCredentials?.StorageAccount, st2.StorageCredentials?.StorageAccount);
    }
    private static bool EqualsByCredentialsAndContainer(AzureBlobStorage st1, AzureBlobStorage st2)
    {
        return EqualsByCredentials(st1, st2) 
               && string.Equals(st1.Source?.Container, st2.Source?.Container);
    }


    public int GetHashCode(AzureBlobStorage obj)
    {
        return _strategy switch
        {
            AzureBlobEqualityStrategy.ByCredentials => GetCredentialsConcatenated(obj).GetHashCode(),
            AzureBlobEqualityStrategy.ByCredentialsAndContainer => (GetCredentialsConcatenated(obj) +obj.Source?.Container).GetHashCode(),
            _ => GetCredentialsConcatenated(obj).GetHashCode()
        };
    }

    private static string GetCredentialsConcatenated(AzureBlobStorage obj)
    {
        // Null parts concatenate as empty text, and the parts have no separator, so tenant "ab"
        // with client "c" hashes the same as tenant "a" with client "bc". That only costs an extra
        // Equals call and never gives a wrong result.
        return obj.StorageCredentials?.TenantId + obj.StorageCredentials?.ClientId + obj.StorageCredentials?.StorageAccount;
    }
}
