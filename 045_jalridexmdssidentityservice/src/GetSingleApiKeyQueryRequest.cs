/*
 * Mediator query that selects one API key by an input string interpreted according to the chosen
 * query mode.
 */
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetSingleApiKeyQueryRequest : IRequest<GetSingleApiKeyQueryResponse>
{
    /// <summary>
    /// Means an id, an encrypted base64 value, a user id or a plaintext key, depending on
    /// QueryToCall.
    /// </summary>
    internal required string Input { get; init; }
    internal required ApiKeyQueryType QueryToCall { get; init; }
}
