/*
 * MediatR request naming the storage to enumerate, plus a JSON payload that the handler forwards
 * unchanged inside its event.
 */
using MediatR;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class EnumerateStorageContentCommandRequest : IRequest<EnumerateStorageContentCommandResponse>
{
    public required string StorageId { get; set; }
    public required JsonElement Content { get; set; }
}
