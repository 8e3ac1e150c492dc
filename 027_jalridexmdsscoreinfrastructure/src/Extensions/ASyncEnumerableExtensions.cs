using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.core.infrastructure.Extensions;

/// <summary>
/// Provides extension methods for asynchronous enumerables to simplify common operations
/// such as materialization into lists, arrays, and collections with declaration order preservation.
/// </summary>
public static class ASyncEnumerableExtensions
{
    /// <summary>
    /// Pairs each awaited result with its position in the source sequence; the callers here read
    /// only Element.
    /// </summary>
    readonly record struct AwaitedIndexElement<T>(int Index, T Element);

    /// <typeparam name="T">The type of elements in the source enumerable.</typeparam>
    /// <param name="source">The asynchronous enumerable to convert.</param>
    /// <returns>A new <see cref="List{T}"/> containing all elements from the source.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
    public static async Task<List<T>> ToListAsync<T>(this IEnumerable<Task<T>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        // An empty source yields an empty list, not null.
        var results = new List<T>();

        // ConfigureAwait(false) keeps continuations off any captured synchronization context.
        await foreach (var item in source.AwaitWithAwaitedIndexAsync().ConfigureAwait(false))
            results.Add(item.Element);

        return results;
    }
    public static async Task<T[]> ToArrayAsync<T>(this IEnumerable<Task<T>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var results = new List<T>();

        await foreach (var item in source.AwaitWithAwaitedIndexAsync().ConfigureAwait(false))
            results.Add(item.Element);

        return results.ToArray();
    }

    public static async Task<T[]> ToArrayAsync<T>(this IEnumerable<ValueTask<T>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var results = new List<T>();

        await foreach (var item in source.AwaitWithAwaitedIndexAsync().ConfigureAwait(false))
            results.Add(item.Element);

        return results.ToArray();
    }

    /// <summary>
    /// Asynchronously materializes the elements of an <see cref="IAsyncEnumerable{T}"/> into a <see cref="List{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of elements in the source enumerable.</typeparam>
    /// <param name="source">The asynchronous enumerable to convert.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the enumeration to complete.</param>
    /// <returns>A new <see cref="List{T}"/> containing all elements from the source.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
    /// <exception cref="OperationCanceledException">Thrown when the operation is canceled.</exception>
    public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> source, CancellationToken cancellationToken = default)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var results = new List<T>();

        // The token reaches the source's enumerator, so cancellation takes effect only where the
        // source observes it.
        await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            results.Add(item);

        return results;
    }

    /// <summary>
    /// Converts an <see cref="IAsyncEnumerable{T}"/> to a <see cref="List{T}"/> while preserving the declaration order.
    /// </summary>
    /// <typeparam name="T">The type of elements in the source enumerable.</typeparam>
    /// <param name="source">The asynchronous enumerable to convert.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the enumeration to complete.</param>
    /// <returns>A new <see cref="List{T}"/> containing all elements from the source in declaration order.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="source"/> is null.</exception>
    /// <exception cref="OperationCanceledException">Thrown when the operation is canceled.</exception>
    public static Task<List<T>> ToListWithDeclarationOrderAsync<T>(this IAsyncEnumerable<T> source, CancellationToken cancellationToken = default)
        => source.ToListAsync(cancellationToken);

    private static async IAsyncEnumerable<AwaitedIndexElement<T>> AwaitWithAwaitedIndexAsync<T>(this IEnumerable<Task<T>> source)
    {
        // Callers already check for null; inside an async iterator this throw is deferred until
        // the first MoveNextAsync.
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var index = 0;
        // Tasks are awaited one at a time in source order, so results follow source order, not
        // completion order. If the source builds tasks lazily (e.g. a deferred Select), each task
        // starts only after the previous one finished.
        foreach (var item in source)
        {
            // A faulted task throws here, so later tasks are never awaited and nothing after it is
            // collected.
            var element = await item.ConfigureAwait(false);
            yield return new AwaitedIndexElement<T>(index++, element);
        }
    }

    private static async IAsyncEnumerable<AwaitedIndexElement<T>> AwaitWithAwaitedIndexAsync<T>(this IEnumerable<ValueTask<T>> source)
    {
        if (source == null)
            throw new ArgumentNullException(nameof(source));

        var index = 0;
        foreach (var item in source)
        {
            // Each ValueTask is awaited exactly once, which is all a ValueTask permits.
            var element = await item.ConfigureAwait(false);
            yield return new AwaitedIndexElement<T>(index++, element);
        }
    }

}
