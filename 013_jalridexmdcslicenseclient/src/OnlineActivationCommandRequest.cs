/*
 * Online activation command holding the activation key and, through LogRequest, the acting user.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.license.client;

public sealed class OnlineActivationCommandRequest : LogRequest, IRequest<OnlineActivationCommandResponse>, IBlockDuringReEncryption
{
    public required string Key { get; init; }
}
