/*
 * Defines the MediatR command that deletes a single user-permission entry by its identifier. Its
 * response carries only the shared HandlerResponse outcome fields.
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
internal sealed class RemovePermissionFromUserCommandRequest
	: IRequest<RemovePermissionFromUserCommandResponse>
{
	/// <summary>
	/// Passed unchanged to DeleteUserPermission. The request carries no separate user or permission
	/// identifier.
	/// </summary>
	public required Guid UserPermissionId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RemovePermissionFromUserCommandResponse
	: HandlerResponse;
