/*
 * Handles the MediatR command that builds an Azure Files storage from the request parameters. Each
 * call creates a fresh managed AES instance and uses it to encrypt the account key to Base64. The
 * handler then passes the name, core pool, credentials and folder location to the storage factory
 * under the AzureBlob vendor type. It returns the resulting storage in a response.
 */
namespace jalridex.mdcs.api.gateway;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdcs.models;

using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class CreateAzureFilesStorageCommandHandler : IRequestHandler<CreateAzureFilesStorageCommandRequest, CreateStorageCommandResponse>
{
    private readonly IStorageFactory _storageFactory;
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateAzureFilesStorageCommandHandler(IStorageFactory storageFactory, IManagedAesFactory managedAesFactory)
    {
        _storageFactory = storageFactory ?? throw new ArgumentNullException(nameof(storageFactory));
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    /// <inheritdoc cref="IRequestHandler{TRequest, TResponse}.Handle(TRequest, CancellationToken)"/>
    public Task<CreateStorageCommandResponse> Handle(CreateAzureFilesStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked once, before any work; the rest of the method does not observe
        // the token.
        cancellationToken.ThrowIfCancellationRequested();

        var managedAes = _managedAesFactory.CreateManagedAes();
        var storageParameters = request.StorageParameters;

        var storage = _storageFactory.CreateStorage(
            StorageVendorType.AzureBlob,
            storageParameters.Name,
            new ScanConfig
            {
                CorePoolId = storageParameters.CorePoolId
            },
            new AzureFilesCredentials
            {
                AccountName = storageParameters.AccountName,
                AccountKey = managedAes.EncryptUtf8ToBase64(storageParameters.AccountKey),
                ShareName = storageParameters.ShareName
            },
            new AzureFilesSource
            {
                FolderLocation = storageParameters.FolderLocation
            });

        var response = new CreateAzureFilesStorageCommandResponse
        {
            Storage = storage
        };
        // The work is synchronous, so the response is wrapped in a completed task typed as the
        // base response.
        return Task.FromResult<CreateStorageCommandResponse>(response);
    }
}
