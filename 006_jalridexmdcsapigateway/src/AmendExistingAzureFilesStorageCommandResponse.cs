/*
 * Azure Files form of the amend-storage response; it adds no members.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.models;


internal sealed class AmendExistingAzureFilesStorageCommandResponse : AmendExistingStorageCommandResponse
{
}
