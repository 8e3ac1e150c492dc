/*
 * Wraps list and sorted-set operations on a cache in a retry policy and turns failures into logged
 * fallbacks instead of exceptions. Each method first throws if the token is already cancelled. It
 * then runs its wrapper call through a policy newly created from CacheServiceRetryPolicy, and
 * catches cancellation and other exceptions so the caller gets a default value: an empty sequence,
 * an empty string or false. After a successful write, the two push methods also apply the key's
 * expiration from CacheOptions. The only state is the base class's wrapper and policy, so the
 * calls are independent and need no order.
 */
using Polly;
using System.Runtime.CompilerServices;

namespace jalridex.mdss.caching
{
    internal sealed class CacheListService : CacheBaseService, ICacheListService
    {
        internal CacheListService(ICacheWrapper cacheWrapper, ICacheServiceRetryPolicy cacheServiceRetryPolicy) : base(cacheWrapper, cacheServiceRetryPolicy)
        {
        }

        public async Task RightPush(string key, string value, CacheOptions cacheOptions, CancellationToken cancellationToken = default)
        {
            // This check sits outside the try, so a token that is already cancelled on entry
            // throws OperationCanceledException to the caller instead of being logged; a
            // cancellation raised inside the try is logged and swallowed.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    // A null or whitespace value skips the write, yet the expiration step below
                    // still runs for the key.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        await CacheWrapper.ListRightPush(key, value);
                    }
                }, cancellationToken);

                // Runs only after the retried push completes; if the push still fails after
                // retrying, the exception skips this step and is logged.
                await CacheItemProcessExpiration(key, cacheOptions, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - RightPush");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        public async Task PushSortedSet(string key, string value, int score, CacheOptions cacheOptions, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        await CacheWrapper.PushToSortedSet(key, value, score);
                    }
                }, cancellationToken);

                await CacheItemProcessExpiration(key, cacheOptions, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - RightPush");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }
        }

        public async Task<IEnumerable<string>> Get(string key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var result = await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    return await CacheWrapper.ListRange(key);
                }, cancellationToken);

                if (result is not null)
                {
                    // Null elements are dropped lazily, when the caller enumerates; a null range
                    // result falls through to the empty sequence at the end.
                    return result.Where(o => o is not null);
                }
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - Get");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return Enumerable.Empty<string>();
        }

        public async Task<IAsyncEnumerable<IEnumerable<string>>> GetPaginatedSortedSet(string key, int objectsPerIteration = 1000, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The sequence is returned without being enumerated, so errors raised while the
                // caller iterates it happen after this method returns and are not caught by these
                // handlers.
                return CacheWrapper.GetSortedSetPaginatedRange(key, objectsPerIteration);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - Get");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            // Gives the async method an await on this fallback path; the task is already complete,
            // so nothing is suspended.
            await Task.CompletedTask;
            return AsyncEnumerable.Empty<IEnumerable<string>>();
        }

        public async Task<string> GetLast(string key, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var result = await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    return await CacheWrapper.ListGetLastElementByIndex(key);
                }, cancellationToken);

                if (result is not null)
                {
                    return result;
                }
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - GetLast");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            // A null from the wrapper and any caught failure both end here, so callers cannot tell
            // a missing element from an empty one.
            return string.Empty;
        }

        public async Task<bool> RemoveElement(string key, string value, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var result = await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    // The count from ListRemove becomes a bool: 2 removed entries gives true, 0
                    // gives false.
                    return await CacheWrapper.ListRemove(key, value) > 0;
                }, cancellationToken);

                return result;
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - RemoveElement");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return false;
        }

        public async Task<bool> RemoveSortedSetElement(string key, string value, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var result = await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
                {
                    // The wrapper's bool is returned unchanged, and a failure that persists after
                    // retrying yields false below, the same result as nothing removed.
                    return await CacheWrapper.RemoveFromSortedSet(key, value);
                }, cancellationToken);

                return result;
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("List - RemoveElement");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return false;
        }
    }
}
