/*
 * Passes a password change straight to IUpdateUserHelper.UpdateUserPassword and returns its
 * response unchanged. It does none of the length, common-password or same-password checks that the
 * reset handler makes.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

internal class UpdateUserPasswordCommandHandler : IRequestHandler<UpdateUserPasswordCommandRequest, UpdateUserPipelineResponse>
{
    private readonly IUpdateUserHelper _updateUserHelper;

    public UpdateUserPasswordCommandHandler(IUpdateUserHelper updateUserHelper)
    {
        _updateUserHelper = updateUserHelper;
    }

    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserPasswordCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var updateUserResponse = await _updateUserHelper.UpdateUserPassword(request.User, request.NewPassword, cancellationToken);
        return updateUserResponse;
    }
}

/// <summary>
/// NewPassword is required here, so it must be set when the request is built. Like the reset
/// request, this request carries the IBlockDuringReEncryption marker.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateUserPasswordCommandRequest : IRequest<UpdateUserPipelineResponse>, IBlockDuringReEncryption
{
    public required User User { get; init; }

    public string CurrentPassword { get; init; }

    public required string NewPassword { get; init; }
}
