/*
 * Result of adding an API key: the HandlerResponse status plus AddedApiKey, which is set only on
 * success and is otherwise null.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddApiKeyCommandResponse : HandlerResponse
{
    public ApiKeyDto? AddedApiKey { get; init; }   
}
