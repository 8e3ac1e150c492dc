/*
 * Distinguishes on-premises from cloud deployment, with fixed integer values.
 */
namespace jalridex.mdss.identity.service;

public enum DeploymentType
{
    OnPremises = 0,
    Cloud = 1
}
