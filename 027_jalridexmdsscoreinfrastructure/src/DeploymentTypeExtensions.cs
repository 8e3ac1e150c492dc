namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// The deployment type is stored in the settings table's jsonb column, so it reads back as a JSON
/// string with its quotes ("Cloud"); without them it matches the enum member's name in any case.
/// </summary>
public static class DeploymentTypeExtensions
{
    public static bool EqualsString(this DeploymentType deploymentType, string? value) =>
        string.Equals(deploymentType.ToString(), value?.Trim('"'), StringComparison.OrdinalIgnoreCase);
}
