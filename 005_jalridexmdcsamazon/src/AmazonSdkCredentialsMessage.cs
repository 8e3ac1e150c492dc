using Amazon;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Represents S3 credentials and connection details for interacting with Amazon S3.
/// </summary>
[Serializable]
public sealed class AmazonSdkCredentialsMessage
{
    /// <summary>
    /// Gets or sets the service URL for different service.
    /// </summary>
    public IDictionary<string, string> ServiceUrl { get; set; }

    /// <summary>
    /// Gets or sets the S3 access key ID.
    /// </summary>
    public string? AccessKeyId { get; set; }

    /// <summary>
    /// Gets or sets the S3 secret access key.
    /// If <see cref="UseIamRole"/> is true this property is ignored (it should be <see langword="null"/>).
    /// </summary>
    public string? Secret { get; set; }

    /// <summary>
    /// Gets or sets the AWS region endpoint as a system name.
    /// </summary>
    public string? RegionEndpoint { get; set; }

    /// <summary>
    /// Gets or sets the AWS IAM Role ARN for assuming.
    /// </summary>
    public string? AssumeRoleArn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether IAM role-based credentials
    /// should be used instead of access key/secret pair.
    /// </summary>
    public bool UseIamRole { get; set; }

    /// <summary>
    /// Gets or sets the client-side encryption configuration.
    /// </summary>
    public ClientSideEncryption? ClientSideEncryption { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether path-style addressing (e.g., for MinIO) should be used.
    /// </summary>
    /// <remarks>
    /// When set to <c>true</c>, the AWS S3 client is configured to use path-style URLs.
    /// This is often required for non-AWS S3-compatible storage systems such as MinIO that do not support virtual-hosted-style requests.
    /// </remarks>
    public bool UsePathStyleAddressing { get; set; }
}

/// <summary>
/// SecretStore is declared non-nullable but starts as null, so it must be assigned before it is
/// read.
/// </summary>
[Serializable]
public sealed class ClientSideEncryption
{
    /// <summary>
    /// Indicates whether client-side encryption is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The secret store containing the encryption key.
    /// </summary>
    public SecretStore SecretStore { get; set; } = null!;
}

/// <summary>
/// Name starts as null despite its type. Location defaults to SecretManager, the enum's zero
/// member.
/// </summary>
[Serializable]
public sealed class SecretStore
{
    /// <summary>
    /// The name of the secret store (e.g., AWS Secrets Manager).
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// The location of the secret in the store.
    /// </summary>
    public SecretLocation Location { get; set; }
}

/// <summary>
/// SecretManager is the only member, so default(SecretLocation) and any unset Location mean
/// SecretManager.
/// </summary>
public enum SecretLocation
{
    // Secret for secret manager AWS storage
    SecretManager
}

/// <summary>
/// Keys into AmazonSdkCredentialsMessage.ServiceUrl. A blank value under a key makes the clients
/// use the region endpoint for that service instead.
/// </summary>
public static class ServiceUrlConstants
{
    /// <summary>
    /// Also read by RegionEndpointHelper to infer the region when none is given.
    /// </summary>
    public const string S3ServiceUrl = "s3ServiceUrl";
    public const string SecretsManagerServiceUrl = "secretsManagerServiceUrl";
    public const string KmsServiceUrl = "kmsServiceUrl";
}
