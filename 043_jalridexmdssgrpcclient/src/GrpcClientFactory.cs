/*
 * Creates discovery clients that call the agent's ShareDiscovery gRPC service for one share. The
 * factory opens a new channel to the SMB downloader address and converts the credentials and
 * source messages into the Share that every request carries. It also takes a fresh retry policy
 * for each client. The client wraps each call in that policy and maps the ShareObjectResponse
 * messages to SmbObject. Disposing the client disposes its channel, so a client must be disposed
 * once it is no longer used.
 */
using System.Runtime.CompilerServices;
using Grpc.Core;
using Grpc.Net.Client;
using Polly;

namespace jalridex.mdss.grpc.client;

/// <summary>
/// A discovery client on one share: lists folders, reads single objects and tests the share
/// through the agent's Discovery service. Paths are relative to the share path.
/// </summary>
public interface IGrpcDiscoveryClient : IAsyncDisposable
{
    IAsyncEnumerable<SmbObject> ListFolder(string folderPath, CancellationToken cancellationToken = default);

    /// <summary>Null when the agent answers that the object does not exist.</summary>
    Task<SmbObject?> GetObject(string objectPath, CancellationToken cancellationToken = default);

    Task<bool> TestShare(CancellationToken cancellationToken = default);
}

public interface IGrpcClientFactory
{
    IGrpcDiscoveryClient CreateGrpcDiscoveryClient(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage);
}

/// <summary>
/// The agent is the one that serves the SMB downloads (GRPC_SMB_DOWNLOADER_URL); each client owns
/// its channel. Calls run under the retry policy of the factory.
/// </summary>
public sealed class GrpcClientFactory : IGrpcClientFactory
{
    private readonly IGrpcApiRetryPolicyFactory _retryPolicyFactory;
    private readonly IStorageToShareConverter _storageToShareConverter;

    public GrpcClientFactory(IGrpcApiRetryPolicyFactory retryPolicyFactory, IStorageToShareConverter storageToShareConverter)
    {
        _retryPolicyFactory = retryPolicyFactory ?? throw new ArgumentNullException(nameof(retryPolicyFactory));
        _storageToShareConverter = storageToShareConverter ?? throw new ArgumentNullException(nameof(storageToShareConverter));
    }

    public IGrpcDiscoveryClient CreateGrpcDiscoveryClient(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage)
    {
        // GetDownloaderAddress throws InvalidOperationException when the variable is unset, before
        // any channel is opened. The channel always goes to the SMB address, whatever the source
        // message holds.
        var channel = GrpcDownloaderFactory.CreateChannel(GrpcDownloaderFactory.GetDownloaderAddress(GrpcClientType.Smb));
        return new GrpcDiscoveryClient(new ShareDiscovery.ShareDiscoveryClient(channel), _storageToShareConverter.ConvertToShare(credentialsMessage, sourceMessage),
                                       _retryPolicyFactory.CreateGrpcApiRetryPolicy(), channel);
    }

    private sealed class GrpcDiscoveryClient(ShareDiscovery.ShareDiscoveryClient client, Share share, IAsyncPolicy retryPolicy, GrpcChannel channel) : IGrpcDiscoveryClient
    {
        /// <summary>
        /// [EnumeratorCancellation] lets a token supplied through WithCancellation reach the call,
        /// as well as one passed as an argument.
        /// </summary>
        public async IAsyncEnumerable<SmbObject> ListFolder(string folderPath, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The whole response stream is collected inside the policy. A retry therefore restarts
            // the listing from the first entry, and the caller never receives entries from a
            // failed attempt. The cost is that nothing is yielded until the last response arrives,
            // and the full list is held in memory.
            var objects = await retryPolicy.ExecuteAsync(async ct =>
            {
                // The call is disposed when each attempt ends, including a failed one, before the
                // policy tries again.
                using var call = client.ListFolder(new ShareListFolderRequest { Share = share, FolderPath = folderPath }, cancellationToken: ct);
                var list = new List<ShareObjectResponse>();
                await foreach (var response in call.ResponseStream.ReadAllAsync(ct).ConfigureAwait(false))
                {
                    list.Add(response);
                }

                return list;
            }, cancellationToken).ConfigureAwait(false);

            foreach (var response in objects)
            {
                yield return ToSmbObject(response);
            }
        }

        public async Task<SmbObject?> GetObject(string objectPath, CancellationToken cancellationToken = default)
        {
            try
            {
                // The NotFound filter sits outside the policy, so it sees only what the policy
                // lets escape. Any other RpcException, or any failure raised by the policy itself,
                // propagates to the caller.
                var response = await retryPolicy.ExecuteAsync(ct => client.GetObjectAsync(new ShareObjectRequest { Share = share, ObjectPath = objectPath }, cancellationToken: ct).ResponseAsync,
                                                              cancellationToken).ConfigureAwait(false);
                return ToSmbObject(response);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the agent's IsSuccessful flag. A transport failure that outlasts the retries
        /// throws rather than returning false.
        /// </summary>
        public async Task<bool> TestShare(CancellationToken cancellationToken = default) =>
            (await retryPolicy.ExecuteAsync(ct => client.TestShareAsync(new ShareTestRequest { Share = share }, cancellationToken: ct).ResponseAsync,
                                            cancellationToken).ConfigureAwait(false)).IsSuccessful;

        public ValueTask DisposeAsync()
        {
            channel.Dispose();
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Timestamps that the agent leaves unset become DateTime.MinValue instead of null, so
        /// MinValue stands for an unknown time. IsFolder alone decides between Folder and File.
        /// </summary>
        private static SmbObject ToSmbObject(ShareObjectResponse response) =>
            new(response.Name, response.Path, response.Hash, response.Size,
                response.LastModified?.ToDateTime() ?? DateTime.MinValue, response.Created?.ToDateTime() ?? DateTime.MinValue,
                response.LastAccess?.ToDateTime() ?? DateTime.MinValue, response.IsFolder ? ObjectTypeStat.Folder : ObjectTypeStat.File);
    }
}
