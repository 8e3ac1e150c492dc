/*
 * Creates Graph clients from OneDrive credentials, from a credentials message, or from that
 * message's serialized JSON. It also checks whether the credentials can read users, groups and
 * sites. Every path ends in the private Create, which decrypts the client secret and caches one
 * ClientSecretCredential per tenant, client and encrypted secret. All clients share one
 * HttpClient. Environment variables can redirect the Graph endpoint and the sign-in authority;
 * they are read on each call, but a cached credential keeps the authority it was built with.
 */
using System.Collections.Concurrent;
using System.Net;
using Azure.Core;
using Azure.Identity;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;

namespace jalridex.mdcs.microsoft;

public sealed class GraphServiceClientFactory : IGraphServiceClientFactory
{
    /// <summary>
    /// Overrides the Graph endpoint, e.g. for a local stand-in. Kiota sends tokens only to the
    /// Graph hosts, so a stand-in on another host is called without one.
    /// </summary>
    public const string GraphBaseUrlEnv = "GRAPH_BASE_URL";

    public const string GraphAuthorityHostEnv = "GRAPH_AUTHORITY_HOST";

    private const string DefaultGraphBaseUrl = "https://graph.microsoft.com/v1.0";

    /// <summary>
    /// One credential per app registration, so its token cache is reused by every client.
    /// </summary>
    private static readonly ConcurrentDictionary<(string?, string?, string?), TokenCredential> Credentials = new();

    /// <summary>
    /// Static, so it is shared by every factory instance and created on first use; the handler
    /// chosen by whichever instance creates it is kept for all.
    /// </summary>
    private static HttpClient? _httpClient;

    private readonly IManagedAesFactory _managedAesFactory;
    /// <summary>
    /// Optional; without it a plain HttpClientHandler becomes the final handler.
    /// </summary>
    private readonly IHttpClientHandlerFactory? _httpClientHandlerFactory;

    public GraphServiceClientFactory(IManagedAesFactory managedAesFactory, IHttpClientHandlerFactory? httpClientHandlerFactory = null)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _httpClientHandlerFactory = httpClientHandlerFactory;
    }

    /// <summary>
    /// GRAPH_AUTHORITY_HOST (an https address) replaces the identity platform's public address, as GRAPH_BASE_URL does for Graph.
    /// </summary>
    private static ClientSecretCredentialOptions CredentialOptions() =>
        Environment.GetEnvironmentVariable(GraphAuthorityHostEnv) is { Length: > 0 } host
            ? new ClientSecretCredentialOptions { AuthorityHost = new Uri(host), DisableInstanceDiscovery = true }
            : new ClientSecretCredentialOptions();

    /// <summary>
    /// Trailing slashes are trimmed, so a value ending in '/v1.0/' becomes '.../v1.0', and URLs
    /// built as BaseUrl plus '/drives/...' get no double slash.
    /// </summary>
    internal static string BaseUrl =>
        (Environment.GetEnvironmentVariable(GraphBaseUrlEnv) is { Length: > 0 } url ? url : DefaultGraphBaseUrl).TrimEnd('/');

    /// <summary>
    /// Any credentials type other than OneDriveCredentials throws ArgumentException, including
    /// null; for null the message has an empty type name.
    /// </summary>
    public GraphServiceClient Create(StorageCredentials storageCredentials) => storageCredentials is OneDriveCredentials credentials
        ? Create(credentials.TenantId, credentials.ClientId, credentials.ClientSecret)
        : throw new ArgumentException($"{storageCredentials?.GetType().Name} are not Graph credentials", nameof(storageCredentials));

    public GraphServiceClient Create(GraphStorageCredentialsMessage credentials) =>
        Create(credentials.TenantId, credentials.ClientId, credentials.ClientSecret);

    /// <summary>
    /// A null string is passed on as empty, and a null parse result throws
    /// MicrosoftGraphStorageException.
    /// </summary>
    public GraphServiceClient Create(string serializedCredentials) =>
        Create(JsonParser<GraphStorageCredentialsMessage>.Deserialize(serializedCredentials ?? string.Empty) ??
               throw new MicrosoftGraphStorageException("The Graph storage credentials can't be read"));

    public async Task<bool> ValidateStoragePermissions(StorageCredentials storageCredentials, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var client = Create(storageCredentials);
            // Three minimal reads, each asking for one id, probe the rights to list users, groups
            // and sites in that order; the first refusal ends the check.
            await client.Users.GetAsync(c => { c.QueryParameters.Top = 1; c.QueryParameters.Select = ["id"]; }, cancellationToken).ConfigureAwait(false);
            await client.Groups.GetAsync(c => { c.QueryParameters.Top = 1; c.QueryParameters.Select = ["id"]; }, cancellationToken).ConfigureAwait(false);
            await client.Sites.GetAsync(c => { c.QueryParameters.Search = "*"; c.QueryParameters.Top = 1; c.QueryParameters.Select = ["id"]; }, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (ApiException e) when (e.ResponseStatusCode == (int)HttpStatusCode.Forbidden)
        {
            // Only a 403 counts as missing permissions; every other API error falls through to the
            // next handler and is rethrown wrapped.
            return false;
        }
        catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // Reached for every other exception, including a cancellation not caused by this
            // token. A cancellation of this token escapes unwrapped.
            throw new MicrosoftGraphStorageException("Unable to validate the storage permissions", e);
        }
    }

    private GraphServiceClient Create(string? tenantId, string? clientId, string? encryptedClientSecret)
    {
        // The key holds the encrypted secret, so decryption runs only when a credential is first
        // built for that key. A changed secret gets a new entry while the old one stays cached.
        var credential = Credentials.GetOrAdd((tenantId, clientId, encryptedClientSecret), key =>
            new ClientSecretCredential(key.Item1, key.Item2, _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(key.Item3), CredentialOptions()));
        // EnsureInitialized may run the factory on several threads at once, but only one
        // HttpClient is stored and used by all clients.
        var httpClient = LazyInitializer.EnsureInitialized(ref _httpClient, () => GraphClientFactory.Create(
            finalHandler: _httpClientHandlerFactory?.CreateHandler(CertificateValidationType.Default) ?? new HttpClientHandler()));
        // Tokens go only to the hosts the provider allows: Graph's own, or the one GRAPH_BASE_URL names.
        return Environment.GetEnvironmentVariable(GraphBaseUrlEnv) is { Length: > 0 }
            ? new GraphServiceClient(httpClient, new Microsoft.Kiota.Authentication.Azure.AzureIdentityAuthenticationProvider(credential,
                [new Uri(BaseUrl).Host], null, true, "https://graph.microsoft.com/.default"), BaseUrl)
            : new GraphServiceClient(httpClient, credential, null, BaseUrl);
    }
}
