/*
 * Subtype of CreateStorageCommandResponse that adds no members of its own.
 */
namespace jalridex.mdcs.api.gateway
{
    sealed class CreateOneDriveStorageCommandResponse : CreateStorageCommandResponse
    {
    }
}
