/*
 * Names the API key to delete by its string id. DeleteApiKeyCommandHandler handles it, and it
 * implements IBlockDuringReEncryption.
 */
using jalridex.mdss.identity.service;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteApiKeyCommandRequest : IRequest<DeleteApiKeyCommandResponse>, IBlockDuringReEncryption
{
    public required string ApiKeyId { get; init; }
}
