/*
 * Token refresh reply carrying only a nullable AgentToken.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10TokenRefreshResponse
{
    public string? AgentToken { get; init; }
}
