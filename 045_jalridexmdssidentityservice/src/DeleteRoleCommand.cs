/*
 * Carries the identifier of a role to delete through MediatR to the handler paired with this
 * request type. It also defines the response that handler returns, which adds nothing to the
 * shared HandlerResponse outcome fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteRoleCommandRequest 
	: IRequest<DeleteRoleCommandResponse> {
	/// <summary>
	/// Required at object initialization, so a request cannot be built without naming the role.
	/// </summary>
	public required Guid RoleId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteRoleCommandResponse 
	: HandlerResponse;
