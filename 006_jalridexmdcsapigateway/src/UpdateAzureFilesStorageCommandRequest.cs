/*
 * Adds Azure Files storage parameters to the shared update-storage request fields.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;


internal sealed class UpdateAzureFilesStorageCommandRequest : UpdateStorageCommandRequest
{
    public AzureFilesStorageParameters StorageParameters { get; init; }
}
