/*
 * Result of deleting an API key; it adds nothing to HandlerResponse, so only the status and
 * messages are returned.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteApiKeyCommandResponse : HandlerResponse
{
}
