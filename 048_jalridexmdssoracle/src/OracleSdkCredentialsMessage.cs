/*
 * Credentials read by OracleServiceClientFactory: UseIamRole selects instance-principal auth;
 * otherwise Tenancy, UserId, Fingerprint, RegionEndpoint and Secret (PEM private key text) build a
 * key-based provider.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.oracle;

[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
public sealed class OracleSdkCredentialsMessage
{
    public string ServiceUrl { get; set; }
    public required string NamespaceName { get; set; }
    public string Fingerprint { get; set; }
    public string UserId { get; set; }
    public string Tenancy { get; set; }
    public string RegionEndpoint { get; set; }
    public string Secret { get; set; }
    public bool UseIamRole { get; set; }
}
