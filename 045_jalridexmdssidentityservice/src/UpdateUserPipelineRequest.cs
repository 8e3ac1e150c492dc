/*
 * Carries one account update: the acting user's id, the shared parameter bag, and the type that
 * selects which pipeline branch reads it.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateUserPipelineRequest : IRequest<UpdateUserPipelineResponse>
{
    public required string CurrentUserId { get; init; }
    public required UpdateUserParameters UpdateParameters { get; init; }
    public required UpdateType Type { get; init; }

    /// <summary>
    /// Each value selects a branch in UpdateUserPipeline.Handle; AccountSecurity shares the
    /// UserData branch.
    /// </summary>
    public enum UpdateType
    {
        UserRole,
        UserData,
        ResetPassword,
        AccountSecurity,
        SsoUserData,
        SsoUserRole
    }
}
