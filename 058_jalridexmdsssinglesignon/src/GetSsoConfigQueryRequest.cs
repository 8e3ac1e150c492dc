/*
 * Carries no data; the handler always reads the first stored configuration.
 */
using MediatR;

namespace jalridex.mdss.singlesignon;

public sealed class GetSsoConfigQueryRequest : IRequest<GetSsoConfigQueryResponse>
{
}
