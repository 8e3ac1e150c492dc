/*
 * MediatR request to update one storage with new information on behalf of a user; it is answered
 * by UpdateStorageCommandResponse and also implements IBlockDuringReEncryption.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    public sealed class UpdateStorageCommandRequest : IRequest<UpdateStorageCommandResponse>, IBlockDuringReEncryption
    {
        public required string StorageId { get; set; }
        public required StorageInformation StorageInformation { get; set; }
        public required UserInfo UserInfo { get; set; }
    }
}
