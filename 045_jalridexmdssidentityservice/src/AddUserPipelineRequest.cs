/*
 * Carries the registration parameters into AddUserPipeline.Handle. They are required and
 * init-only, so they are set once at creation.
 */
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    internal sealed class AddUserPipelineRequest : IRequest<AddUserResponse>
    {
        internal required RegisterUserParameters RegisterUserParameters { get; init; }
    }
}
