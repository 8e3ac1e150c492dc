/*
 * Adds Alibaba Cloud storage parameters to the shared request for amending an existing storage.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;


internal sealed class AmendExistingAlibabaCloudStorageCommandRequest : AmendExistingStorageCommandRequest
{
    public AlibabaCloudStorageParameters StorageParameters { get; init; }
}
