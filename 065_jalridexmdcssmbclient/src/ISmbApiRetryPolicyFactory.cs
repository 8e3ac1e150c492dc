/*
 * Supplies the Polly policy that every SMB client call runs under.
 */
using Polly;

namespace jalridex.mdcs.smb.client;

public interface ISmbApiRetryPolicyFactory
{
    IAsyncPolicy CreateRetryPolicy();
}
