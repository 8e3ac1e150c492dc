using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a request to add a new user
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddUserCommandRequest : IRequest<AddUserCommandResponse>
{
    /// <summary>
    /// User to add
    /// </summary>
    internal required User UserToAdd { get; init; }
}
