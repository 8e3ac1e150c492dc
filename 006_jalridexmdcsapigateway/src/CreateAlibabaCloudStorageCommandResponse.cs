/*
 * Alibaba Cloud form of the create-storage response; it adds no members.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.models;


internal sealed class CreateAlibabaCloudStorageCommandResponse : CreateStorageCommandResponse
{
}
