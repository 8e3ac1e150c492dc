/*
 * Input for the storage delete handler: the id of the storage to remove and the acting user, both
 * required. The request is tagged with the IBlockDuringReEncryption interface.
 */
using MediatR;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[SuppressMessage("Major Code Smell", "S1133:Deprecated code should be removed", Justification = "We do not have unit tests for Requests")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public sealed class DeleteStorageCommandRequest : IRequest<DeleteStorageCommandResponse>, IBlockDuringReEncryption
{
    public required string StorageId { get; set; }
    public required UserInfo UserInfo { get; set; }
}
