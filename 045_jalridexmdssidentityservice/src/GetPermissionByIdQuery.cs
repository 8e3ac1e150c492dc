/*
 * Defines the MediatR query for fetching one permission by its identifier. Its response carries
 * that permission as a DTO alongside the shared HandlerResponse outcome fields.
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
internal sealed class GetPermissionByIdQueryRequest
	: IRequest<GetPermissionByIdQueryResponse>
{
	public required Guid PermissionId { get; init; }
}

[Serializable]
[SuppressMessage(
	category: "SonarLint", 
	checkId: "S1118:Utility classes should not have public constructors",
	Justification = "Defining constructor explicitly creates a new functionality.")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetPermissionByIdQueryResponse
	: HandlerResponse
{
	/// <summary>
	/// Initialized with null! so the non-nullable property compiles without a value. It stays null
	/// on the not-found response, so read it only when Result is Success.
	/// </summary>
	public PermissionDto Permission { get; init; } = null!;
}
