/*
 * Carries no data; the handler takes everything from the current HTTP context.
 */
using MediatR;

namespace jalridex.mdss.singlesignon;

public sealed class AuthenticateCommandRequest : IRequest<AuthenticateCommandResponse>
{
}
