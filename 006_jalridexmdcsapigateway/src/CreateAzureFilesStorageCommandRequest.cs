/*
 * Carries Azure Files parameters for the shared create-storage request.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;


internal sealed class CreateAzureFilesStorageCommandRequest : CreateStorageCommandRequest
{
    public AzureFilesStorageParameters StorageParameters { get; init; }
}
