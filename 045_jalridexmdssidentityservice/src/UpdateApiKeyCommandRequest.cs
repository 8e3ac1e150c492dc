/*
 * Identifies the API key by Id and carries the new values in ApiKey, where a null Value leaves the
 * key unchanged. It implements IBlockDuringReEncryption.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateApiKeyCommandRequest : IRequest<UpdateApiKeyCommandResponse>, IBlockDuringReEncryption
{
    public required UpdateApiKeyDto ApiKey { get; init; }
    public required string Id { get; init; }
}
