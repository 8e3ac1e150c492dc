using Amazon.SecurityToken;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Determines the configuration of the AWS SDK, which is required to create and operate the clients you use
/// </summary>
public sealed class MdssAmazonSecurityTokenServiceConfig : AmazonSecurityTokenServiceConfig
{
    /// <summary>
    /// A non-blank log identifier fully replaces the user agent on the role-assumption requests.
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
