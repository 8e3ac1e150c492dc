/*
 * MediatR request naming the tested storage and its new status; it also implements
 * IBlockDuringReEncryption.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class TestStorageFinishedCommandRequest
    : IRequest<TestStorageFinishedCommandResponse>,
        IBlockDuringReEncryption
{
    public required string StorageId { get; set; }

    public required StorageStatus StorageStatus { get; set; }
}
