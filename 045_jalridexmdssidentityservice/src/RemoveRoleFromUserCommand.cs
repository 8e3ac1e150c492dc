/*
 * Defines the MediatR command that removes one role binding by its identifier. Its response adds
 * nothing beyond the shared HandlerResponse outcome fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class RemoveRoleFromUserCommandRequest
	: IRequest<RemoveRoleFromUserCommandResponse>
{
	/// <summary>
	/// Passed unchanged to DeleteRoleBinding. The request names the binding, not the user or the
	/// role, so callers need the binding's Guid.
	/// </summary>
	public required Guid RoleBindingId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RemoveRoleFromUserCommandResponse
	: HandlerResponse;
