/*
 * Wraps a downloaded object's body so callers get one disposable shape, whether the data comes as
 * a plain Stream or as a gRPC server stream of DownloadResponse messages. Each variant carries the
 * declared Length, a status and an optional Exception. Each turns itself into an HttpContent with
 * an octet-stream type and that length, and releases its source in DisposeAsync. The Get…Invalid
 * factories build Error instances around an empty source with length 0, so failed downloads can
 * still be disposed and converted without null checks.
 */
using Grpc.Core;

using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.downloader
{
    /// <summary>
    /// GrpcStreamHttpContent consumes Content. DisposeAsync first stops the stream and then
    /// disposes OwningResource, so the object that produced the stream outlives it.
    /// </summary>
    public sealed class AsyncStreamReaderContentData : ContentData
    {
        public required IAsyncStreamReader<DownloadResponse> Content { get; init; }
        /// <summary>
        /// Disposed in the finally block of DisposeAsync after the stream is stopped, whether or
        /// not stopping it failed. It may be null, as in the invalid instance.
        /// </summary>
        public IAsyncDisposable? OwningResource { get; init; }

        public static AsyncStreamReaderContentData GetInvalidAsyncEnumerableContentData(Exception ex)
            => new()
            {
                Content = new EmptyAsyncStreamReader(),
                Length = 0,
                Exception = ex,
                ObjectContentDataStatus = ObjectContentDataStatus.Error
            };

        public override async ValueTask DisposeAsync()
        {
            try
            {
                // Reading once with an already-cancelled token makes a live call end instead of
                // waiting for more data. A Cancelled RpcException is the expected outcome and is
                // swallowed, while other failures are mapped by status to dispose exceptions. With
                // EmptyAsyncStreamReader, MoveNext simply returns false and nothing is thrown.
                await Content.MoveNext(new CancellationToken(true));
            }
            catch (InvalidOperationException ex)
            {
                throw new InternalDisposeException("An error has occurred during disposing grpc stream", ex);
            }
            catch (RpcException rpcEx) when (rpcEx.StatusCode == StatusCode.Cancelled)
            {
                // fine, finished when stream was cancelled
            }
            catch (RpcException rpcEx) when (rpcEx.StatusCode == StatusCode.Internal && rpcEx.Message.Contains("PROTOCOL_ERROR"))
            {
                // The match relies on the message text, so only an Internal status whose message
                // contains PROTOCOL_ERROR maps to InternalDisposeException. Other Internal errors
                // fall through to the generic RpcException case.
                throw new InternalDisposeException("An internal error occured, most likely there is a problem with the connection", rpcEx);
            }
            catch (RpcException rpcEx) when (rpcEx.StatusCode == StatusCode.Unavailable)
            {
                throw new UnavailableDisposeException("The grpc server is unavailable", rpcEx);
            }
            catch (RpcException rpcEx)
            {
                throw new AsyncStreamReaderContentDataDisposeException("An error has occurred during disposing grpc stream", rpcEx);
            }
            finally
            {
                if (OwningResource is not null)
                {
                    await OwningResource.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Length feeds both the content wrapper and the Content-Length header; for the invalid
        /// instance that value is 0.
        /// </summary>
        public override HttpContent ToHttpContent()
            => new GrpcStreamHttpContent(Content, Length)
            {
                Headers =
                {
                    ContentLength = Length,
                    ContentType = new MediaTypeHeaderValue(MediaTypeNames.Application.Octet),
                }
            };
    }

    [Serializable]
    public abstract class ContentData : IAsyncDisposable
    {
        public abstract ValueTask DisposeAsync();

        public abstract HttpContent ToHttpContent();


        public required ObjectContentDataStatus ObjectContentDataStatus { get; init; }
        public required long Length { get; init; }
        /// <summary>
        /// The invalid factories set this to the failure behind an Error status. It is left null on
        /// the Valid instances built in this document.
        /// </summary>
        public Exception? Exception { get; init; }
    }

    /// <summary>
    /// Reader used by failed gRPC results. It never yields a message, and Current is a fixed
    /// unsuccessful response with an empty buffer.
    /// </summary>
    internal sealed class EmptyAsyncStreamReader : IAsyncStreamReader<DownloadResponse>
    {
        internal EmptyAsyncStreamReader() => Current = new DownloadResponse
        {
            IsSuccessful = false,
            ByteBuffer = Google.Protobuf.ByteString.Empty
        };

        public Task<bool> MoveNext(CancellationToken cancellationToken)
            => Task.FromResult(false);

        public DownloadResponse Current { get; }
    }

    public sealed class StreamContentData : ContentData
    {
        /// <summary>
        /// The getter is private, so only DisposeAsync and ToHttpContent in this class reach the
        /// stream.
        /// </summary>
        public required Stream Content { private get; init; }

        public static StreamContentData GetInvalidStreamContentData(Exception ex)
            => new()
            {
                Content = Stream.Null,
                Length = 0,
                Exception = ex,
                ObjectContentDataStatus = ObjectContentDataStatus.Error
            };

        public override ValueTask DisposeAsync() => Content.DisposeAsync();

        /// <summary>
        /// StreamContent reads from the stream as it is handed over. The header uses Length as
        /// given, not a measured size.
        /// </summary>
        public override HttpContent ToHttpContent()
            => new StreamContent(Content)
            {
                Headers =
                {
                    ContentLength = Length,
                    ContentType = new MediaTypeHeaderValue(MediaTypeNames.Application.Octet),
                }
            };
    }
}
