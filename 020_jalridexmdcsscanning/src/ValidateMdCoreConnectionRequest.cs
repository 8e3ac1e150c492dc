/*
 * MediatR request carrying only the MdCore base URL to probe.
 */
using MediatR;
namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCoreConnectionRequest : IRequest<ValidateMdCoreConnectionResponse>
{
    public required string MdCoreUrl { get; init; }
}
