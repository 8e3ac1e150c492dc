/*
 * Input for CreateUserPipeline: the new account's parameters, including the role to apply, and the
 * acting user's id. Both are required and init-only.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    internal sealed class CreateUserPipelineRequest : IRequest<AddUserResponse>
    {
        internal required CreateUserParameters CreateParameters { get; init; }
        internal required string CurrentUserId { get; init; }
    }
}
