using Amazon.KeyManagementService;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Determines the configuration of the AWS SDK, which is required to create and operate the clients you use
/// </summary>
public sealed class MdssAmazonKeyManagementServiceConfig : AmazonKeyManagementServiceConfig
{
    /// <summary>
    /// A non-blank log identifier replaces the whole SDK user agent, so KMS requests carry only
    /// that value.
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
