/*
 * Settings-only command; its response reports whether the server accepts them.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed class TestMetaDefenderCoreCommandRequest : MetaDefenderCoreBaseCommandRequest, IRequest<TestMetaDefenderCoreCommandResponse>
{
}
