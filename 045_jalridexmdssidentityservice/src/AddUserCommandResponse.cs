using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents a response to a request to add a new user
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddUserCommandResponse : HandlerResponse
{
}
