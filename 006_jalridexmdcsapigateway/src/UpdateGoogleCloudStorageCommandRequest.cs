/*
 * Adds Google Cloud storage parameters to the shared update-storage request fields.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;


internal sealed class UpdateGoogleCloudStorageCommandRequest : UpdateStorageCommandRequest
{
    public GoogleCloudStorageParameters StorageParameters { get; init; }
}
