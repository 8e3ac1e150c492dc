/*
 * Parameterless MediatR query whose reply is an EnumerateExternalLoggersQueryResponse.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateExternalLoggersQueryRequest : IRequest<EnumerateExternalLoggersQueryResponse>
{}
