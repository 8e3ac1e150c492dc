/*
 * Defines the MediatR query for fetching one role by its identifier. Its response carries that
 * role as a DTO along with the shared HandlerResponse outcome fields.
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
internal sealed class GetRoleByIdQueryRequest
	: IRequest<GetRoleByIdQueryResponse>
{
	public required Guid RoleId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetRoleByIdQueryResponse
	: HandlerResponse
{
	/// <summary>
	/// Declared non-nullable but forced with null!. It is unset on the not-found response, so
	/// consumers should check Result before reading it.
	/// </summary>
	public RoleDto Role { get; init; } = null!;
}
