/*
 * Where the system is deployed; values are pinned to 0 and 1.
 */
namespace jalridex.mdss.core.infrastructure;

public enum DeploymentType
{
    OnPremises = 0,
    Cloud = 1
}
