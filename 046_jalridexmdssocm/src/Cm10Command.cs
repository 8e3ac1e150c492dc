/*
 * Incoming command with an optional id, a numeric code, a type string and an untyped payload.
 */
namespace jalridex.mdss.ocm;

public sealed class Cm10Command
{
    public string? CommandID { get; init; }

    public int CommandCode { get; init; }

    public string? CommandType { get; init; }

    public object? Payload { get; init; }
}
