namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// The deployment type is stored as text in the settings table; it matches the enum member's name
/// in any case.
/// </summary>
public static class DeploymentTypeExtensions
{
    public static bool EqualsString(this DeploymentType deploymentType, string? value) =>
        string.Equals(deploymentType.ToString(), value, StringComparison.OrdinalIgnoreCase);
}
