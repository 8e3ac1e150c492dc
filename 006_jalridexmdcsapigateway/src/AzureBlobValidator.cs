/*
 * Validates access to an Azure Blob storage account or container, and finds a named blob, turning
 * failures into results with a localization key and a message. Storage validation uses a
 * service-level client when no container is configured and a container-level client otherwise. It
 * maps RequestFailedException error codes and AuthenticationFailedException to response keys. Blob
 * lookup first resolves which containers to search: either the one given, or all containers in the
 * account. It then checks them in turn for an exact name match. Listing failures are logged and
 * treated as empty or missing rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Identity;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  internal sealed class AzureBlobValidator : IStorageValidator, IAzureBlobValidator
  {
    /// <summary>
    /// These service error codes are compared with RequestFailedException.ErrorCode by the switch
    /// in CreateRequestFailedErrorResponse, using exact, case-sensitive equality.
    /// </summary>
    private const string AuthorizationPermissionMismatch = "AuthorizationPermissionMismatch";

    private const string AuthorizationFailure = "AuthorizationFailure";
    
    private const string InvalidAuthenticationInfo = "InvalidAuthenticationInfo";

    private const string ContainerNotFound = "ContainerNotFound";
    
    private const string BlobNotFound = "BlobNotFound";
    
    /// <summary>
    /// Searched for as a substring of the exception message, and only when the exception has no
    /// error code.
    /// </summary>
    private const string HostNotKnown = "No such host is known";

    private readonly IAzureBlobClientFactory _azureBlobClientFactory;

    private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;

    private readonly IAzureBlobClientValidatorService _azureBlobClientValidatorService;

    private readonly AzureBlobSource _storageSource;

    private readonly AzureBlobCredentials _azureBlobCredentials;

    public AzureBlobValidator(IAzureBlobClientFactory azureBlobClientFactory,
      IAzureBlobRequestsFactory azureBlobRequestsFactory,
      IAzureBlobClientValidatorService azureBlobClientValidatorService,
      AzureBlobStorage storage)
    {
      // Credentials and source are taken from the storage object. The exceptions name those
      // properties rather than a constructor parameter.
      _azureBlobCredentials = storage.StorageCredentials ?? throw new ArgumentNullException("StorageCredentials");
      _storageSource = storage.Source ?? throw new ArgumentNullException("Source");
      _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
      _azureBlobRequestsFactory = azureBlobRequestsFactory ??
                                  throw new ArgumentNullException(nameof(azureBlobRequestsFactory));
      _azureBlobClientValidatorService = azureBlobClientValidatorService ??
                                         throw new ArgumentNullException(nameof(azureBlobClientValidatorService));
    }

    /// <summary>
    /// Exceptions other than RequestFailedException and AuthenticationFailedException, including
    /// cancellation, propagate to the caller.
    /// </summary>
    public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      try
      {
        // With no container configured, the whole account is validated through a service client;
        // otherwise only the named container is validated.
        if (string.IsNullOrWhiteSpace(_storageSource.Container))
        {
          var blobServiceClient = _azureBlobClientFactory.GetBlobServiceClient(_azureBlobCredentials);
          await _azureBlobClientValidatorService.ValidateBlobServiceClient(blobServiceClient, cancellationToken).ConfigureAwait(false);
        }
        else
        {
          var blobContainerClient =
            _azureBlobClientFactory.GetBlobContainerClient(_azureBlobCredentials, _storageSource.Container);
          await _azureBlobClientValidatorService.ValidateBlobContainerClient(blobContainerClient, cancellationToken).ConfigureAwait(false);
        }
        
        // Success rests only on the validation call completing without an exception.
        return new StorageValidationResult
        {
          Result = StorageValidationResult.ResultType.Success
        };
      }
      catch (RequestFailedException exception)
      {
        return CreateRequestFailedErrorResponse(exception);
      }
      catch (AuthenticationFailedException exception)
      {
        // This exception comes from Azure.Identity when a credential cannot obtain a token. Every
        // such case is mapped to one fixed response key.
        return CreateAuthenticationFailedErrorResponse(exception);
      }
    }

    private static StorageValidationResult CreateRequestFailedErrorResponse(RequestFailedException exception)
    {
      ServiceLogger.LogException(LoggerName.ApiGateway, "Unable to test storage. Error code: " + exception.ErrorCode + ". ", exception);
      // This check runs before the switch because a null ErrorCode would otherwise fall to the
      // default case. For example, a host-lookup failure with no service response yields
      // FailedNoSuchHostIsKnown.
      if (exception.ErrorCode == null && exception.Message.Contains(HostNotKnown))
      {
        return TestStorageFailedResponse(UiLocalizationKey.TestStorage.FailedNoSuchHostIsKnown, exception.Message);
      }

      // Only the InvalidAuthenticationInfo case replaces the service message with a localized one.
      // The other cases, including the default, pass exception.Message through.
      return exception.ErrorCode switch
      {
        InvalidAuthenticationInfo => TestStorageFailedResponse(UiLocalizationKey.TestStorage
          .FailedToAuthenticateTheRequest, UiLocalizationMessage.TestStorage.FailedToAuthenticateTheRequest),
        AuthorizationPermissionMismatch => TestStorageFailedResponse(UiLocalizationKey.TestStorage
          .FailedNotEnoughPermissions, exception.Message),
        AuthorizationFailure => TestStorageFailedResponse(UiLocalizationKey.TestStorage
          .FailedAuthorizationRequestDenied, exception.Message),
        ContainerNotFound => TestStorageFailedResponse(UiLocalizationKey.TestStorage
          .FailedContainerNotFound, exception.Message),
        BlobNotFound =>
          TestStorageFailedResponse("REST_API_MSG_TEST_IF_BLOB_EXISTS_FAILED_BLOB_NOT_FOUND", exception.Message),
        _ => TestStorageFailedResponse("REST_API_MSG_AN_ERROR_OCCURRED", exception.Message)
      };
    }

    private static StorageValidationResult CreateAuthenticationFailedErrorResponse(AuthenticationFailedException exception)
    {
      ServiceLogger.LogException(LoggerName.ApiGateway,
        "Unable to authenticate using the provided Tenant ID, Client ID and Client Secret.", exception);
      
      return TestStorageFailedResponse("REST_API_MSG_AZURE_BLOB_AUTHENTICATION_FAILED_INVALID_CREDENTIALS",
        exception.Message);
    }

    private static StorageValidationResult TestStorageFailedResponse(string responseKey, string responseMessage)
    {
      return new StorageValidationResult
      {
        Result = StorageValidationResult.ResultType.FailedToTestStorage,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
      };
    }

    /// <summary>
    /// A blank containerName means every container in the account is searched.
    /// RequestFailedException from the listings is swallowed in the helpers, but other exceptions
    /// propagate from here.
    /// </summary>
    public async Task<AzureBlobFileValidationResult> TestIfBlobExists(string blobName, string containerName,
      CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var containerNames = await GetContainerNames(containerName, _azureBlobCredentials, cancellationToken).ConfigureAwait(false);
      // Containers are searched in the order returned, and the first exact match ends the search.
      // So an archived blob in an earlier container yields the archived failure, even if a later
      // container holds an unarchived blob with the same name.
      foreach (var container in containerNames)
      {
        var blob = await SearchBlobByName(blobName, container, _azureBlobCredentials, cancellationToken).ConfigureAwait(false);
        if (blob is not null)
        {
          if (!blob.IsArchived())
          {
            return new AzureBlobFileValidationResult
            {
              AzureBlobFile = blob.ToAzureBlobFile(container),
              Result = StorageValidationResult.ResultType.Success
            };
          }

          ServiceLogger.Log(LoggerName.ApiGateway,
            $"Failed to process file {blob.Name} (Container: {container}), because it's archived");
          return CreateTestIfBlobExistsErrorResponse("REST_API_MSG_TEST_IF_BLOB_EXISTS_FAILED_BLOB_ARCHIVED",
            "The specified blob is archived and it cannot be processed");
        }
      }

      // Reached when no container held the blob, including when container listing failed and
      // produced no names.
      return CreateTestIfBlobExistsErrorResponse("REST_API_MSG_TEST_IF_BLOB_EXISTS_FAILED_BLOB_NOT_FOUND",
        "The specified blob does not exist. Please verify container/blob name");
    }

    private static AzureBlobFileValidationResult CreateTestIfBlobExistsErrorResponse(string responseKey,
      string responseMessage)
    {
      return new AzureBlobFileValidationResult
      {
        Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
      };
    }

    private async Task<IEnumerable<string>> GetContainerNames(string containerName,
      AzureBlobCredentials azureBlobStorageCredentials, CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();
      if (!string.IsNullOrWhiteSpace(containerName))
      {
        // A non-blank name is used as given, without checking that it exists. If it is missing,
        // SearchBlobByName logs the listing failure and the caller reports not-found.
        return new[] { containerName };
      }

      try
      {
        return await GetAllContainerNamesFromStorageAccount(azureBlobStorageCredentials, cancellationToken).ConfigureAwait(false);
      }
      catch (RequestFailedException exception)
      {
        ServiceLogger.LogException(LoggerName.ApiGateway,
          $"Failed to retrieve containers from storage account {azureBlobStorageCredentials.StorageAccount}: {exception.ErrorCode}. ",
          exception);
      }

      // On a listing failure the error is logged and an empty sequence returned, so
      // TestIfBlobExists reports not-found instead of the service error.
      return Array.Empty<string>();
    }

    private async Task<IEnumerable<string>> GetAllContainerNamesFromStorageAccount(
      AzureBlobCredentials azureBlobStorageCredentials, CancellationToken cancellationToken)
    {
      var containers = await _azureBlobRequestsFactory.CreateContainerRequest()
        .ListContainers(azureBlobStorageCredentials, null, cancellationToken).ConfigureAwait(false);
      // The projection is lazy: names are read from the already-awaited collection when the caller
      // enumerates it.
      return containers.Select(container => container.Name);
    }

    private async Task<BlobItem> SearchBlobByName(string blobName, string containerName,
      AzureBlobCredentials azureBlobStorageCredentials, CancellationToken cancellationToken)
    {
      try
      {
        var blobs = await _azureBlobRequestsFactory.CreateContainerRequest().ListBlobsInContainer(
          azureBlobStorageCredentials, containerName, blobName, cancellationToken).ConfigureAwait(false);
        // The listing may return other names, so only an ordinal, case-sensitive equal name
        // counts. For example, when looking for "a.txt", the names "A.txt" and "a.txt.bak" are
        // ignored.
        return blobs.FirstOrDefault(f => string.Equals(f.Name, blobName, StringComparison.Ordinal));
      }
      catch (RequestFailedException exception)
      {
        ServiceLogger.LogException(LoggerName.ApiGateway,
          $"Failed to retrieve blobs from container {containerName} for the {azureBlobStorageCredentials.StorageAccount} storage account : {exception.ErrorCode}. ",
          exception);
      }

      // Null means "not found here", both when nothing matched and when the listing failed, so the
      // caller moves on to the next container.
      return null;
    }
  }
}
