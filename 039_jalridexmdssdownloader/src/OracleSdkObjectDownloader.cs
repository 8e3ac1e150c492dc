/*
 * Downloads an object through the Oracle Cloud object storage SDK. The JSON credentials and source
 * in the description are parsed, and the credentials are used to build a storage client through
 * the factory. A GetObject request then combines the namespace from the credentials, the bucket
 * from the source and the object name. The response stream is returned without buffering, and any
 * failure is rethrown as DownloadObjectException.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdss.oracle;
using Serilog;

namespace jalridex.mdss.downloader
{
    internal sealed class OracleSdkObjectDownloader : IObjectDownloader
    {
        private readonly IOracleServiceClientFactory _oracleServiceClientFactory;

        public OracleSdkObjectDownloader(IOracleServiceClientFactory oracleServiceClientFactory)
        {
            _oracleServiceClientFactory = oracleServiceClientFactory;
        }

        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var downloadInformation = (OracleSdkDownloadObjectInformation)downloadObjectInformation;
            try
            {
                // A null parse result throws ArgumentException, which the catch below also wraps
                // in DownloadObjectException.
                var credentialsMessage = JsonParser<OracleSdkCredentialsMessage>.Deserialize(downloadInformation.Credentials) ?? throw new ArgumentException("Credentials");
                var source = JsonParser<OracleSdkSourceMessage>.Deserialize(downloadInformation.Source) ?? throw new ArgumentException("Source");
                var client = _oracleServiceClientFactory.CreateObjectStorageClient(credentialsMessage, cancellationToken);
                Log.Debug("Request GetObjectAsync started of object {ObjectName}", downloadInformation.ObjectName);
                // ResponseHeadersRead lets the call return once the headers arrive, leaving the
                // body on InputStream for the caller to read.
                var responseTask = await client.GetObject(new Oci.ObjectstorageService.Requests.GetObjectRequest
                {
                    NamespaceName = credentialsMessage.NamespaceName,
                    BucketName = source.BucketName,
                    ObjectName = downloadInformation.ObjectName
                }, null, cancellationToken, HttpCompletionOption.ResponseHeadersRead);

                // Length prefers the response's ContentLength and falls back to the stream's own
                // Length when that header is absent.
                return new StreamContentData
                {
                    Content = responseTask.InputStream,
                    Length = responseTask.ContentLength ?? responseTask.InputStream.Length,
                    ObjectContentDataStatus = ObjectContentDataStatus.Valid
                };
            }
            catch (Exception e)
            {
                // Only messages containing this phrase, compared case-insensitively, are logged
                // here; every exception, including cancellation, is still wrapped.
                if (e.Message.Contains("Resource temporarily unavailable", StringComparison.OrdinalIgnoreCase))
                    Log.Error(e, "OracleSdk service is temporary unavailable, unable to download file with key {ObjectKey}", downloadInformation.ObjectName);
                throw new DownloadObjectException(e);
            }
        }
    }
}
