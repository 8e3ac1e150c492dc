/*
 * Adds no members to CreateStorageCommandResponse; only the distinct type differs.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    sealed class CreateSmbStorageCommandResponse : CreateStorageCommandResponse
    {
    }
}
