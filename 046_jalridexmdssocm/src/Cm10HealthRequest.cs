/*
 * Health report with a required Status and an optional sequence of description strings.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10HealthRequest
{
    public required string Status { get; init; }

    public IEnumerable<string>? Description { get; init; }
}
