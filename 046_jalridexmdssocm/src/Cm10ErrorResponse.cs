/*
 * Error body with a numeric code, an optional description and an untyped details object.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10ErrorResponse
{
    public int Error { get; init; }

    public string? Desc { get; init; }

    public object? Details { get; init; }
}
