using jalridex.mdcs.common;

namespace jalridex.mdss.optel;

/// <summary>
/// Holds the deployment ID that a service's telemetry startup sets once it has asked for it; null
/// until then, so the enricher asks again on its next read.
/// </summary>
internal sealed class DeploymentProvider : IDeploymentProvider
{
    private volatile string? _deploymentId;

    public string DeploymentId => _deploymentId;

    public void SetDeploymentId(string deploymentId) => _deploymentId = deploymentId;
}
