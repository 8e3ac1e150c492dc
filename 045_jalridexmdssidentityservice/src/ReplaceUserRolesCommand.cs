/*
 * Defines the MediatR command that sets a user's complete list of roles at once. Its response
 * carries only the shared HandlerResponse outcome fields.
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
internal sealed class ReplaceUserRolesCommandRequest
	: IRequest<ReplaceUserRolesCommandResponse>
{
	/// <summary>
	/// A string, unlike the Guid identifiers used for roles and bindings in these requests.
	/// </summary>
	public required string UserId { get; init; }
	
	/// <summary>
	/// The full target set, handed to ReplaceUserRoleBindings as given; the handler does not check
	/// these identifiers itself.
	/// </summary>
	public required IEnumerable<Guid> RoleIds { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ReplaceUserRolesCommandResponse
	: HandlerResponse;
