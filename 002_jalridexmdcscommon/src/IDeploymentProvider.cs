/*
 * Holds a deployment identifier that is read back after SetDeploymentId stores it.
 */
namespace jalridex.mdcs.common;

public interface IDeploymentProvider
{
    string DeploymentId { get; }

    void SetDeploymentId(string deploymentId);
}
