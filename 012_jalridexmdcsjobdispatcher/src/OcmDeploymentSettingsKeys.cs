using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Settings values under which central management (OCM) enrollment applies; cloud deployments have no OCM.
/// </summary>
internal static class OcmDeploymentSettingsKeys
{
    internal static class Enrolled
    {
        internal const string DeploymentType = nameof(jalridex.mdss.core.infrastructure.DeploymentType.OnPremises);
    }
}
