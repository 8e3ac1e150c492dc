using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents command requests for deleting a user
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteUserCommandRequest : IRequest<DeleteUserCommandResponse>
{
    /// <summary>
    /// The id of the user to delete, passed unchanged to the repository.
    /// </summary>
    public required string ToDeleteUserId { get; init; }
}
