using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using Polly;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Creates the retry policy once per factory; every request it builds shares it. The Graph client
/// is made when a request runs, so a credentials failure surfaces from Execute.
/// </summary>
public abstract class GraphRequestsFactoryBase
{
    private readonly IGraphServiceClientFactory _graphServiceClientFactory;
    private readonly IAsyncPolicy _retryPolicy;

    protected GraphRequestsFactoryBase(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
    {
        _graphServiceClientFactory = graphServiceClientFactory ?? throw new ArgumentNullException(nameof(graphServiceClientFactory));
        _retryPolicy = (graphApiRetryPolicyFactory ?? throw new ArgumentNullException(nameof(graphApiRetryPolicyFactory))).CreateRetryPolicy();
    }

    protected Func<GraphServiceClient> Client(StorageCredentials storageCredentials) => () => _graphServiceClientFactory.Create(storageCredentials);

    protected Func<GraphServiceClient> Client(string serializedCredentials) => () => _graphServiceClientFactory.Create(serializedCredentials);

    protected IGraphApiRequest<T> Request<T>(Func<GraphServiceClient> client, string operation,
        Func<GraphServiceClient, CancellationToken, Task<T>> action,
        Func<string, Exception, MicrosoftGraphStorageException>? wrapException = null) =>
        new GraphApiRequest<T>(_retryPolicy, operation, token => action(client(), token),
            wrapException ?? ((message, e) => new MicrosoftGraphStorageException(message, e)));

    /// <summary>Every item of the first page and of the pages after it.</summary>
    internal static async Task<IEnumerable<T>> AllPages<T, TCollection>(GraphServiceClient client, TCollection? firstPage, CancellationToken cancellationToken)
        where TCollection : IParsable, IAdditionalDataHolder, new()
    {
        var items = new List<T>();
        if (firstPage is null) return items;
        var iterator = PageIterator<T, TCollection>.CreatePageIterator(client, firstPage, item =>
        {
            items.Add(item);
            return true;
        });
        await iterator.IterateAsync(cancellationToken).ConfigureAwait(false);
        return items;
    }

    /// <summary>A 404 gives the fallback value instead of failing the request.</summary>
    internal static async Task<T> OrIfNotFound<T>(Task<T> request, T fallback)
    {
        try
        {
            return await request.ConfigureAwait(false);
        }
        catch (ApiException e) when (e.ResponseStatusCode == 404)
        {
            return fallback;
        }
    }

    internal static string[]? Select(string? select) =>
        string.IsNullOrWhiteSpace(select) ? null : select.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    /// <summary>Quotes a value for an OData filter.</summary>
    internal static string Quote(string value) => $"'{value.Replace("'", "''")}'";
}
