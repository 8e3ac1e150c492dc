/*
 * Carries the AddApiKeyDto to store for a new API key. AddApiKeyCommandHandler answers it, and it
 * implements IBlockDuringReEncryption.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddApiKeyCommandRequest : IRequest<AddApiKeyCommandResponse>, IBlockDuringReEncryption
{
    public required AddApiKeyDto ApiKey { get; init; }
}
