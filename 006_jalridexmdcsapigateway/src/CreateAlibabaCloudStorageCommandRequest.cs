/*
 * Carries Alibaba Cloud parameters for the shared create-storage request.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;


internal sealed class CreateAlibabaCloudStorageCommandRequest : CreateStorageCommandRequest
{
    public AlibabaCloudStorageParameters StorageParameters { get; init; }
}
