/*
 * Defines the MediatR command that renames a role and sets its permission list in one request. Its
 * response carries only the shared HandlerResponse outcome fields.
 */
using System;
using System.Collections.Generic;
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
internal sealed class UpdateRoleCommandRequest
	: IRequest<UpdateRoleCommandResponse>
{
	public required Guid RoleId { get; init; }
	
	public required string NewName { get; init; }
	
	/// <summary>
	/// A concrete List, so the handler can test Count. An empty list skips the permission checks
	/// but is still passed on to UpdateRole.
	/// </summary>
	public required List<Guid> PermissionIds { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdateRoleCommandResponse
	: HandlerResponse;
