/*
 * Builds an OCI ObjectStorageClient from an OracleSdkCredentialsMessage, choosing
 * instance-principal authentication when UseIamRole is set and key-based authentication otherwise.
 * Both paths check the cancellation token before constructing anything and pass a
 * ClientConfiguration with TimeoutMillis set to -1. Any exception from either path is logged
 * through the static Serilog logger and rethrown with its original stack trace.
 */
using Oci.Common;
using Oci.Common.Auth;
using Oci.ObjectstorageService;
using Serilog;

namespace jalridex.mdss.oracle;

public interface IOracleServiceClientFactory
{
    ObjectStorageClient CreateObjectStorageClient(OracleSdkCredentialsMessage storageCredentials,
        CancellationToken cancellationToken);
}

public sealed class OracleServiceClientFactory : IOracleServiceClientFactory
{
    public ObjectStorageClient CreateObjectStorageClient(OracleSdkCredentialsMessage storageCredentials,
        CancellationToken cancellationToken)
    {
        try
        {
            return storageCredentials.UseIamRole
                ? CreateUsingIamRole(cancellationToken)
                : CreateUsingBasicCredentials(storageCredentials, cancellationToken);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred getting the namespace name for Oracle Sdk");
            throw;
        }
    }

    private static ObjectStorageClient CreateUsingBasicCredentials(OracleSdkCredentialsMessage storageCredentials,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked once, before building; constructing the provider and client
        // afterwards does not observe the token.
        cancellationToken.ThrowIfCancellationRequested();
        var provider = new SimpleAuthenticationDetailsProvider
        {
            TenantId = storageCredentials.Tenancy,
            UserId = storageCredentials.UserId,
            Fingerprint = storageCredentials.Fingerprint,
            Region = Region.FromRegionId(storageCredentials.RegionEndpoint),
            PrivateKeySupplier = new StringBasedPrivateKeySupplier(storageCredentials.Secret)
        };

        var clientConfig = new ClientConfiguration
        {
            TimeoutMillis = -1
        };

        return new ObjectStorageClient(provider, clientConfig);
    }

    private static ObjectStorageClient CreateUsingIamRole(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Instance principals take their identity from the compute instance itself, so no field of
        // the credentials message is read on this path.
        var provider = new InstancePrincipalsAuthenticationDetailsProvider();
        
        var clientConfig = new ClientConfiguration
        {
            TimeoutMillis = -1
        };
        
        return new ObjectStorageClient(provider, clientConfig);
    }
}
