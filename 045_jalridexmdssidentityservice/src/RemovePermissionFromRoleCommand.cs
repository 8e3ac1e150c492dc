/*
 * Defines the MediatR command that detaches one permission from one role, both identified by Guid.
 * Its response adds nothing beyond the shared HandlerResponse outcome fields.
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
internal sealed class RemovePermissionFromRoleCommandRequest
	: IRequest<RemovePermissionFromRoleCommandResponse>
{
	/// <summary>
	/// Both identifiers are required at initialization. The handler checks the role first, then
	/// whether PermissionId is among that role's permissions.
	/// </summary>
	public required Guid RoleId { get; init; }
	
	public required Guid PermissionId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RemovePermissionFromRoleCommandResponse
	: HandlerResponse;
