/*
 * Defines the MediatR query for listing all roles. Its response returns them as DTOs with the
 * shared HandlerResponse outcome fields.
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
internal sealed class GetRolesQueryRequest
	: IRequest<GetRolesQueryResponse> {
	/// <summary>
	/// Not required, so it defaults to false when omitted; roles are then mapped without their
	/// permissions.
	/// </summary>
	public bool IncludePermissions { get; init; }
}

[Serializable]
[SuppressMessage(
    category: "SonarLint",
    checkId: "S1118:Utility classes should not have public constructors",
    Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetRolesQueryResponse
	: HandlerResponse {
	/// <summary>
	/// No initializer, so it is null until the handler assigns the mapped list.
	/// </summary>
	public IEnumerable<RoleDto> Roles { get; init; }
}
