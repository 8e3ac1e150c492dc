/*
 * Builds one scan's object information from a blob item; the container name is passed separately.
 */
using Azure.Storage.Blobs.Models;

namespace jalridex.mdss.discovery.azureblob.service;

internal interface IObjectEntryHandler
{
    ObjectInformation CreateObjectInformation(BlobItem blobItem, string scanId, string containerName, string objectId = default);
}
