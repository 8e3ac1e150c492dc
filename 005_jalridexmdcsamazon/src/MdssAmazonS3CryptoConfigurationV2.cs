using Amazon.Extensions.S3.Encryption;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Determines the configuration of the AWS SDK, which is required to create and operate the clients you use
/// </summary>
public sealed class MdssAmazonS3CryptoConfigurationV2 : AmazonS3CryptoConfigurationV2
{
    /// <summary>
    /// Commitment policy is fixed to forbid key-committing encryption while still allowing
    /// decryption, and content encryption always uses AES-GCM; only the security profile varies.
    /// </summary>
    public MdssAmazonS3CryptoConfigurationV2(SecurityProfile securityProfile) : base(securityProfile, CommitmentPolicy.ForbidEncryptAllowDecrypt, ContentEncryptionAlgorithm.AesGcm)
    {
    }

    /// <summary>
    /// A non-blank log identifier replaces the SDK user agent on encrypted S3 requests.
    /// </summary>
    public override string UserAgent
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(EnvironmentVariable.MdssLogIdentifier))
            {
                return EnvironmentVariable.MdssLogIdentifier;
            }
            return base.UserAgent;
        }
    }
}
