/*
 * Carries Google Cloud storage parameters on top of the shared add-storage request fields.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;


internal sealed class AddGoogleCloudStorageCommandRequest : AddStorageCommandRequest
{
    public GoogleCloudStorageParameters StorageParameters { get; init; }
}
