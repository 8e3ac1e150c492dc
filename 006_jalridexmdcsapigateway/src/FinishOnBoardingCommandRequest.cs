/*
 * Empty MediatR request whose handler marks onboarding as done.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class FinishOnBoardingCommandRequest : IRequest
    {
    }
}
