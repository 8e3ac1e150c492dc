/*
 * Fetches one object by key from the configured folder of the bucket. It returns null when the
 * object is absent, is a folder marker or is empty, and logs an error in the last two cases. Any
 * exception from the fetch or the checks is rethrown as ObjectDiscoveryException that names the
 * key.
 */
using Google.Apis.Storage.v1.Data;
using Object = Google.Apis.Storage.v1.Data.Object;
using Google.Cloud.Storage.V1;
using jalridex.mdcs.common;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class SingleObjectRetriever : ISingleObjectRetriever
    {
        public async Task<Object?> GetSingleObject(StorageClient client, GoogleCloudStorageMessage storageMessage,
            string objectKey, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The key is prefixed with the source's folder location before the lookup.
                var objectResponse =
                    await client.GetObjectAsync(storageMessage.GoogleCloudStorageSource.BucketName,
                        storageMessage.GoogleCloudStorageSource.FolderLocation.PrefixPath(objectKey), cancellationToken: cancellationToken).ConfigureAwait(false);
                if (objectResponse == null)
                    return null;

                if (objectResponse.Name.IsFolder())
                {
                    LogError(storageMessage, objectResponse, "because it is a folder");
                    return null;
                }

                // A missing size counts as 0 for the empty check.
                if (objectResponse.Size.GetValueOrDefault().ShouldIgnoreEmptyObject())
                {
                    LogError(storageMessage, objectResponse, "because it is empty");
                    return null;
                }

                return objectResponse;
            }
            catch (Exception exception)
            {
                // The message uses the key as passed in, not the prefixed object name.
                throw new ObjectDiscoveryException("Unable to retrieve object with key " + objectKey, exception);
            }
        }

        /// <summary>
        /// Joins the object and storage log templates into one message. Their data values are
        /// concatenated in the same order, object first and then storage, so each placeholder lines
        /// up with its value.
        /// </summary>
        private static void LogError(StorageMessage storageMessage, Object storageObject, string failedReason)
        {
            var logInfo = storageMessage.GetLogInfo();
            var objectLogInfo = storageObject.GetLogInfo();
            Serilog.Log.Error($"Failed to retrieve object { objectLogInfo.Template } from storage {logInfo.Template} {failedReason}", 
                objectLogInfo.DataObjects.Concat(logInfo.DataObjects).ToArray());
        }
        
    }
}
