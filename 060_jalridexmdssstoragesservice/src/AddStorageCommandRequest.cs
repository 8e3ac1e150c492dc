/*
 * Carries the details of the storage to create and the requesting user through MediatR to a
 * handler, which answers with an AddStorageCommandResponse.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AddStorageCommandRequest : IRequest<AddStorageCommandResponse>, IBlockDuringReEncryption
{
    public required CreateStorageInformation StorageInformation { get; set; }
    public required UserInfo UserInfo { get; set; }
}
