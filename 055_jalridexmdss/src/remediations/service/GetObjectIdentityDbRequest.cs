/*
 * Wraps the query data used to fetch an object identity; the constructor rejects null, but the
 * public setter can later assign a value without that check.
 */
namespace jalridex.mdss.remediations.service;

[Serializable]
public sealed class GetObjectIdentityDbRequest
{
    public GetObjectIdentityDbRequest(ObjectIdentityQueryData objectIdentityQueryData)
    {
        ObjectIdentityQueryData = objectIdentityQueryData ?? throw new ArgumentNullException(nameof(objectIdentityQueryData));
    }
    
    public ObjectIdentityQueryData ObjectIdentityQueryData { get; set; }
}
