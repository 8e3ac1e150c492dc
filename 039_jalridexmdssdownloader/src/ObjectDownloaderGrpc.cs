/*
 * Downloads an object as a gRPC server stream for one client type fixed at construction. It parses
 * the credentials and source JSON, asks the factory for a downloader client and opens the response
 * stream. The stream is returned inside AsyncStreamReaderContentData together with the client, so
 * disposing that result later disposes the client too. If opening fails, the client is disposed
 * here and the error is rethrown as OperationCanceledException for a cancelled call, or as
 * DownloadObjectException otherwise.
 */
using Grpc.Core;

using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;

using System;
using System.Threading;
using System.Threading.Tasks;

using static jalridex.mdcs.common.JsonParser<jalridex.mdss.grpc.client.GrpcCredentialsMessage>;

namespace jalridex.mdss.downloader
{
    internal sealed class ObjectDownloaderGrpc : IObjectDownloader
    {
        private readonly IGrpcDownloaderFactory _downloaderFactory;
        private readonly GrpcClientType _grpcClientType;

        public ObjectDownloaderGrpc(IGrpcDownloaderFactory downloaderFactory, GrpcClientType grpcClientType)
        {
            _downloaderFactory = downloaderFactory;
            _grpcClientType = grpcClientType;
        }

        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Any other DownloadObjectInformation subtype fails this cast before anything is
            // parsed.
            var grpcDownloadObjectInformation = (GrpcDownloadObjectInformation)downloadObjectInformation;

            var credentialsMessage = Deserialize(grpcDownloadObjectInformation.CredentialsMessage);
            var sourceMessage = JsonParser<GrpcSourceMessage>.Deserialize(grpcDownloadObjectInformation.SourceMessage);

            // If either JSON document fails to parse, the download stops before any client is
            // created, so there is nothing to dispose.
            if (sourceMessage is null || credentialsMessage is null)
            {
                throw new DownloadObjectException(new Exception($"Credentials and source data could not be deserialized in order to download {grpcDownloadObjectInformation.ObjectPath} using gRPC"));
            }

            IGrpcDownloaderClient? downloaderService = null;
            try
            {
                downloaderService = _downloaderFactory.CreateDownloadClient(credentialsMessage, sourceMessage, _grpcClientType);

                // The stream is only requested here. Reading happens later through the returned
                // content, so errors raised while reading reach its consumer, not these catch
                // blocks.
                var responseStream = downloaderService.DownloadObjectAsGrpcStream(grpcDownloadObjectInformation.ObjectPath, grpcDownloadObjectInformation.Length, cancellationToken);
                // Ownership of the client passes to the result, whose DisposeAsync then closes
                // both the stream and the client.
                return
                    new AsyncStreamReaderContentData
                    {
                        Content = responseStream,
                        Length = downloadObjectInformation.Length,
                        ObjectContentDataStatus = ObjectContentDataStatus.Valid,
                        OwningResource = downloaderService
                    };

            }
            catch (RpcException rpcEx)
            {
                if (downloaderService is not null)
                {
                    await downloaderService.DisposeAsync();
                }

                // A cancelled call becomes a plain OperationCanceledException that does not carry
                // the RpcException as its inner exception.
                if (rpcEx.StatusCode == StatusCode.Cancelled)
                {
                    throw new OperationCanceledException();
                }

                throw new DownloadObjectException(rpcEx);
            }
            catch (Exception ex)
            {
                // Also reached when the factory itself fails; downloaderService is still null
                // then, so nothing is disposed.
                if (downloaderService is not null)
                {
                    await downloaderService.DisposeAsync();
                }

                throw new DownloadObjectException(ex);
            }
        }
    }
}
