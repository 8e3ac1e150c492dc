using Amazon.S3;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Determines the configuration of the AWS SDK, which is required to create and operate the clients you use
/// </summary>
public sealed class MdssAmazonS3Config : AmazonS3Config
{
    /// <summary>
    /// A non-blank log identifier replaces the whole SDK user agent rather than being appended to
    /// it.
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
