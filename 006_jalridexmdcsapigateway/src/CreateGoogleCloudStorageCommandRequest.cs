/*
 * Carries Google Cloud parameters for the shared create-storage request.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;


internal sealed class CreateGoogleCloudStorageCommandRequest : CreateStorageCommandRequest
{
    public GoogleCloudStorageParameters StorageParameters { get; init; }
}
