using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

/// <summary>
///     Represents a response to the <see cref="DeleteUserCommandRequest" />
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteUserCommandResponse : HandlerResponse
{
}
