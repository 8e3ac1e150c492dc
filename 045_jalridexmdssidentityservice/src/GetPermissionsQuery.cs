/*
 * Defines a parameterless MediatR query for listing every permission. Its response carries them as
 * DTOs next to the shared HandlerResponse outcome fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Has no properties; the request type alone selects the handler that lists all permissions.
/// </summary>
[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetPermissionsQueryRequest
	: IRequest<GetPermissionsQueryResponse> {}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetPermissionsQueryResponse
	: HandlerResponse {
	/// <summary>
	/// Has no initializer, so it is null until the handler assigns the materialized list.
	/// </summary>
	public IEnumerable<PermissionDto> Permissions { get; init; }
}
