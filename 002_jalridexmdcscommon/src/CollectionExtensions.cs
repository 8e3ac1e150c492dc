using Newtonsoft.Json;

namespace jalridex.mdcs.common;

public static class CollectionExtensions
{
    public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);

    public static bool EqualsString(this string? value, string? other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Runs the action on every item; for a JToken these are its children, for a dictionary its
    /// key/value pairs.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
            action(item);
    }

    /// <summary>
    /// Runs the asynchronous action on the items one after another.
    /// </summary>
    public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> action,
        CancellationToken cancellationToken = default)
    {
        foreach (var item in source)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await action(item, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Starts the task for every item with at most throttleLimit running at once and returns the
    /// results in the items' order. The first failure is rethrown after the started tasks end.
    /// </summary>
    public static async Task<TResult[]> WhenAllThrottled<T, TResult>(this IEnumerable<T> source,
        Func<T, Task<TResult>> taskFactory, int throttleLimit = 10, CancellationToken cancellationToken = default)
    {
        using var semaphore = new SemaphoreSlim(Math.Max(1, throttleLimit));
        var tasks = source.Select(async item =>
        {
            await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                return await taskFactory(item).ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }).ToList();

        return await Task.WhenAll(tasks).ConfigureAwait(false);
    }

    public static Task WhenAllThrottled<T>(this IEnumerable<T> source, Func<T, Task> taskFactory,
        int throttleLimit = 10, CancellationToken cancellationToken = default) =>
        source.WhenAllThrottled(async item =>
        {
            await taskFactory(item).ConfigureAwait(false);
            return true;
        }, throttleLimit, cancellationToken);

    /// <summary>
    /// A copy that shares no objects with the source, made through JSON; a member declared as a
    /// base type keeps its derived type.
    /// </summary>
    public static T DeepCopy<T>(this T source)
    {
        if (source is null)
            return default!;

        var settings = SerializationHelper.DefaultWithTypeNameHandling;
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, typeof(T), settings), settings)!;
    }
}
