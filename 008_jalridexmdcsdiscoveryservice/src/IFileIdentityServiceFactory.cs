/*
 * Supplies one identity service per storage kind, typed by that storage's own object. Each service
 * reports whether an object's identity is new and records it when it is.
 */
using Amazon.S3.Model;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

public interface IFileIdentityServiceFactory
{
    IFileIdentityService<S3Object> CreateAmazonS3FileIdentityService();
    IFileIdentityService<AzureBlobFile> CreateAzureBlobFileIdentityService();
    IFileIdentityService<Box.V2.Models.BoxFile> CreateBoxFileIdentityService();
    IFileIdentityService<OneDriveFile> CreateOneDriveFileIdentityService();
    IFileIdentityService<SmbFile> CreateSmbFileIdentityService();
}
