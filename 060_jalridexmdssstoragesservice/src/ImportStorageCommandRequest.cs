/*
 * MediatR request for the storage import, carrying the serialized storage and the calling user; it
 * also implements IBlockDuringReEncryption.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ImportStorageCommandRequest
    : IRequest<ImportStorageCommandResponse>,
        IBlockDuringReEncryption
{
    public required string RequestUserId { get; set; }

    /// <summary>
    /// Text the handler deserializes into a NewStorage; a null result ends the import with Error.
    /// </summary>
    public required string StorageMetadata { get; set; }

    public required UserInfo UserInfo { get; set; }
}
