/*
 * Carries the login name (username or email) and password to AuthenticateUserPipeline; both are
 * required. The class also implements IBlockDuringReEncryption.
 */
using MediatR;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    internal class AuthenticateUserPipelineRequest : IRequest<AuthenticateUserPipelineResponse>, IBlockDuringReEncryption
    {
        internal required string UserName { get; set; }
        internal required string Password { get; set; }
    }
}
