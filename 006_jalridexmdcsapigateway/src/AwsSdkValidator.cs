/*
 * Checks that a configured S3 bucket and folder can be reached and used, and looks up a single
 * file in it. Both checks turn SDK outcomes into result objects that carry a localization key and
 * a message, rather than throwing. The storage test runs a fixed sequence: a local check of the
 * folder name, then a fetch of the folder key as an object, then a small listing under that
 * prefix. The first step that fails decides the result. Service exceptions are mapped by error
 * code in helper methods, while HTTP transport failures get fixed responses. All state is the
 * read-only client, helper factory and source given to the constructor.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
  internal sealed class AwsSdkValidator : IStorageValidator, IAwsSdkValidator
  {
    /// <summary>
    /// S3 client used for the folder fetch, the listing and file lookups. It is never disposed
    /// here, so its lifetime belongs to whoever supplies it.
    /// </summary>
    private readonly IAmazonS3 _amazonS3Client;

    /// <summary>
    /// Used only by TestIfFileExists, to decide whether a fetched object stands for a folder.
    /// </summary>
    private readonly IAmazonResponseHelperFactory _responseHelperFactory;

    /// <summary>
    /// Supplies the bucket name and folder location for every request. The folder location serves
    /// as the object key in IsFolderLocationValid, as the list prefix, and as the prefix for file
    /// keys.
    /// </summary>
    private readonly AmazonS3Source _storageSource;

    public AwsSdkValidator(IAmazonS3 amazonS3Client, IAmazonResponseHelperFactory amazonResponseHelperFactory,
      AmazonS3Source storageSource)
    {
      // Failing fast here makes a null dependency show up at construction instead of on the first
      // request.
      _storageSource = storageSource ?? throw new ArgumentNullException(nameof(storageSource));
      _amazonS3Client = amazonS3Client ?? throw new ArgumentNullException(nameof(amazonS3Client));
      _responseHelperFactory = amazonResponseHelperFactory ??
                               throw new ArgumentNullException(nameof(amazonResponseHelperFactory));
    }

    /// <summary>
    /// Expected failures come back as results. Cancellation still throws, both here and from the
    /// awaited SDK calls, because only AmazonServiceException and HttpRequestException are caught.
    /// </summary>
    public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      try
      {
        // This is checked before any network call, so an illegal folder name costs no request.
        if (_storageSource.IsFolderLocationIllegal())
        {
          return TestStorageFailedResponse(UiLocalizationKey.TestStorage.IllegalCharacter,
            UiLocalizationMessage.TestStorage.IllegalCharacter);
        }

        // An AmazonServiceException other than NoSuchKey, raised in this step, skips the remaining
        // steps and goes to the catch below. There it is mapped by CreateTestStorageErrorResponse.
        var isFolderLocationValid = await IsFolderLocationValid(cancellationToken).ConfigureAwait(false);
        if (!isFolderLocationValid)
        {
          return TestStorageFailedResponse(UiLocalizationKey.TestStorage.FailedFolderLocationDoesNotExist,
            UiLocalizationMessage.TestStorage.FailedFolderLocationDoesNotExist);
        }

        // The listing also runs when the folder location is blank; in that case it is not narrowed
        // to any folder.
        var result = await ListAmazonS3Objects(cancellationToken).ConfigureAwait(false);
        // Only 200 counts as success; any other status, including other 2xx codes, yields the
        // failure result.
        if (result.HttpStatusCode != HttpStatusCode.OK)
        {
          return TestStorageFailedResponse(UiLocalizationKey.TestStorage.FailedResponseDoesNotIndicateSuccess,
            UiLocalizationMessage.TestStorage.FailedResponseDoesNotIndicateSuccess);
        }

        return new StorageValidationResult
        {
          Result = StorageValidationResult.ResultType.Success
        };
      }
      catch (AmazonServiceException exception)
      {
        // For example, a NoSuchBucket error from the listing yields the FailedNoSuchBucket key,
        // together with the service's own message.
        return CreateTestStorageErrorResponse(exception);
      }
      catch (HttpRequestException ex)
      {
        // A transport-level failure carries no service error code, so the result uses a fixed key
        // and message instead of the exception text.
        ServiceLogger.LogError(LoggerName.ApiGateway, "Unable to test storage. Error: " + ex.Message);
        return new StorageValidationResult
        {
          Result = StorageValidationResult.ResultType.FailedToTestStorage,
          ResponseKey = "REST_API_MSG_CONNECTION_TO_TARGET_MACHINE_WAS_REFUSED",
          ResponseMessage = "No such host is known"
        };
      }
    }

    /// <summary>
    /// An empty or whitespace folder location means the bucket root, which needs no existence
    /// check. Only NoSuchKey is treated as "does not exist"; other service errors propagate to
    /// the caller's error mapping.
    /// </summary>
    private async Task<bool> IsFolderLocationValid(CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();
      if (_storageSource.FolderLocation.IsNullOrWhiteSpace())
      {
        return true;
      }

      try
      {
        // Fetches the folder location itself as an object key, so the check passes only when an
        // object with exactly that key exists.
        var objectRequest = new GetObjectRequest { BucketName = _storageSource.BucketName, Key = _storageSource.FolderLocation };
        // Only whether the call throws matters; the response is disposed at once and its body is
        // never read.
        using var _ = await _amazonS3Client.GetObjectAsync(objectRequest, cancellationToken).ConfigureAwait(false);
        return true;
      }
      catch (AmazonServiceException e)
      {
        if (e.ToErrorCode() == AmazonServiceExceptionCode.NoSuchKey)
        {
          return false;
        }

        // Rethrowing keeps the original stack trace and lets TestIfStorageIsValid map every other
        // error code.
        throw;
      }
    }


    private async Task<ListObjectsV2Response> ListAmazonS3Objects(CancellationToken cancellationToken)
    {
      // MaxKeys = 5 keeps the probe small. Only the response's HTTP status is inspected later,
      // never the keys it returns.
      var listRequest = new ListObjectsV2Request
      {
        BucketName = _storageSource.BucketName,
        Prefix = _storageSource.FolderLocation,
        MaxKeys = 5
      };

      var response = await _amazonS3Client.ListObjectsV2Async(listRequest, cancellationToken).ConfigureAwait(false);
      return response;
    }

    private static StorageValidationResult CreateTestStorageErrorResponse(AmazonServiceException exception)
    {
      ServiceLogger.LogError(LoggerName.ApiGateway,
        "Unable to test AmazonS3 storage. Error code: " + exception.ErrorCode + ". Error message: " + exception.Message);
      // Without an error code no specific mapping is possible, so the generic failure is returned
      // before ToErrorCode is called.
      if (string.IsNullOrWhiteSpace(exception.ErrorCode))
      {
        return CreateGenericTestStorageFailedResponse();
      }

      // The specific cases pass the service's own message through for display. Any unmatched code
      // gets the generic key and message instead.
      return exception.ToErrorCode() switch
      {
        AmazonServiceExceptionCode.InvalidAccessKeyId => TestStorageFailedResponse(
          UiLocalizationKey.TestStorage.FailedInvalidAccessKey, exception.Message),
        AmazonServiceExceptionCode.SignatureDoesNotMatch => TestStorageFailedResponse(
          UiLocalizationKey.TestStorage.FailedSignatureDoesNotMatch, exception.Message),
        AmazonServiceExceptionCode.NoSuchBucket => TestStorageFailedResponse(
          UiLocalizationKey.TestStorage.FailedNoSuchBucket, exception.Message),
        AmazonServiceExceptionCode.PermanentRedirect => TestStorageFailedResponse(
          UiLocalizationKey.TestStorage.FailedPermanentRedirect, exception.Message),
        AmazonServiceExceptionCode.NoSuchKey =>
          TestStorageFailedResponse("REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID", exception.Message),
        _ => CreateGenericTestStorageFailedResponse()
      };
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

    private static StorageValidationResult CreateGenericTestStorageFailedResponse()
    {
      return new StorageValidationResult
      {
        Result = StorageValidationResult.ResultType.FailedToTestStorage,
        ResponseKey = UiLocalizationKey.TestStorage.Failed,
        ResponseMessage = UiLocalizationMessage.TestStorage.Failed
      };
    }

    /// <summary>
    /// Succeeds only when the key exists and the helper does not report it as a folder. Service and
    /// HTTP failures are returned as results; cancellation still throws.
    /// </summary>
    public async Task<AmazonS3FileValidationResult> TestIfFileExists(string filePath,
      CancellationToken cancellationToken = default)
    {
      cancellationToken.ThrowIfCancellationRequested();
      try
      {
        // The folder location, the requested path and '/' are passed to PathHelper.PrefixPath,
        // which produces the key that is looked up in the bucket.
        var fileToScan = PathHelper.PrefixPath(_storageSource.FolderLocation, filePath, '/');
        var getObjectRequest = new GetObjectRequest { BucketName = _storageSource.BucketName, Key = fileToScan };

        // The call fetches the whole object, but only its metadata is used. The response is
        // disposed on return and its body stream is never read.
        using var getObjectResponse = await _amazonS3Client.GetObjectAsync(getObjectRequest, cancellationToken)
          .ConfigureAwait(false);
        // An object the helper classes as a folder is rejected, even though the fetch itself
        // succeeded.
        if (_responseHelperFactory.CreateGetObjectResponseHelper().IsObjectFolder(getObjectResponse))
        {
          return new AmazonS3FileValidationResult
          {
            Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
            ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
            ResponseMessage = "The specified path does not represent a valid file"
          };
        }

        // The returned S3Object is filled from response metadata only, with ContentLength used as
        // Size.
        return new AmazonS3FileValidationResult
        {
          Result = StorageValidationResult.ResultType.Success,
          File = new S3Object
          {
            Key = getObjectResponse.Key,
            ETag = getObjectResponse.ETag,
            Size = getObjectResponse.ContentLength,
            LastModified = getObjectResponse.LastModified
          }
        };
      }
      catch (AmazonServiceException exception)
      {
        // Error codes are mapped differently here than in the storage test: only NoSuchKey gets a
        // specific key.
        return CreateTestIfFileExistsErrorResponse(exception);
      }
      catch (HttpRequestException ex)
      {
        // Unlike the storage test's transport failure, this result passes the exception's own
        // message through, under a generic key.
        ServiceLogger.LogError(LoggerName.ApiGateway, "Unable to test AmazonS3 storage. Error: " + ex.Message);
        return new AmazonS3FileValidationResult
        {
          Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
          ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
          ResponseMessage = ex.Message
        };
      }
    }

    private static AmazonS3FileValidationResult CreateTestIfFileExistsErrorResponse(AmazonServiceException exception)
    {
      ServiceLogger.LogError(LoggerName.ApiGateway,
        "Unable to test if AmazonS3 file exists. Error code: " + exception.ErrorCode + ". Error message: " + exception.Message);
      // A blank error code skips ToErrorCode and returns the generic file-exists failure.
      if (string.IsNullOrWhiteSpace(exception.ErrorCode))
      {
        return CreateGenericTestIfFileExistsFailedResponse();
      }

      AmazonS3FileValidationResult resultResponse;
      var errorCode = exception.ToErrorCode();
      // Only NoSuchKey gets a specific key here; every other code falls back to the generic
      // file-exists failure.
      if (errorCode == AmazonServiceExceptionCode.NoSuchKey)
      {
        resultResponse = TestIfFileExistsFailedResponse(
          "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID", exception.Message);
      }
      else
      {
        resultResponse = CreateGenericTestIfFileExistsFailedResponse();
      }

      return resultResponse;
    }

    private static AmazonS3FileValidationResult TestIfFileExistsFailedResponse(string responseKey,
      string responseMessage)
    {
      return new AmazonS3FileValidationResult
      {
        Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
        ResponseKey = responseKey,
        ResponseMessage = responseMessage
      };
    }

    /// <summary>
    /// Fallback used for a blank error code and for every code other than NoSuchKey.
    /// </summary>
    private static AmazonS3FileValidationResult CreateGenericTestIfFileExistsFailedResponse()
    {
      return new AmazonS3FileValidationResult
      {
        Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
        ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED",
        ResponseMessage = "Failed to test if file exists. Please make sure that the data you have entered is valid"
      };
    }
  }
}
