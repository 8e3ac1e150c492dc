/*
 * Heartbeat reply with the configuration and vpack hashes and a HasCommand flag.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10HeartbeatResponse
{
    public string? ConfHash { get; init; }

    public string? VpackHash { get; init; }

    public bool HasCommand { get; init; }
}
