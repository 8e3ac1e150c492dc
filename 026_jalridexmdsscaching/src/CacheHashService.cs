using jalridex.mdcs.common;
using Polly;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace jalridex.mdss.caching
{
    /// <summary>
    /// Every public operation runs through a fresh retry policy and swallows failures, returning
    /// false, null or default(T). Callers therefore cannot tell a missing entry from a store
    /// failure.
    /// </summary>
    internal sealed class CacheHashService : CacheBaseService, ICacheHashService
    {
        private readonly ICacheServiceRetryPolicy _cacheServiceRetryPolicy;
        private readonly ICacheWrapper _cacheWrapper;

        internal CacheHashService(ICacheWrapper cacheWrapper, ICacheServiceRetryPolicy cacheServiceRetryPolicy)
           : base(cacheWrapper, cacheServiceRetryPolicy)
        {
            _cacheWrapper = cacheWrapper;
            _cacheServiceRetryPolicy = cacheServiceRetryPolicy;
        }

        /// <summary>
        /// Set cache item data and expiration type with expiration time span
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <param name="key">Cache item key</param>
        /// <param name="value">Cache value</param>
        /// <param name="cacheOptions">Expiration type: none/sliding/absolute</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>(bool or throw exception) true - success/false - fail</returns>
        public async Task<bool> Set<T>(string key, T value, CacheOptions cacheOptions, CancellationToken cancellationToken =  default(CancellationToken))
        {
            // Cancellation before the try propagates to the caller as an exception. Cancellation
            // during the retries is caught below and turned into false.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
               
                if (cacheOptions.SetIfNotExists)
                {
                    // With SetIfNotExists the expiry goes to the wrapper in the same call and
                    // CacheItemProcessExpiration is skipped, so ExpirationType is not consulted on
                    // this path. The result reports whether this call wrote the value, and an
                    // existing key gives false.
                    return await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                    {
                        return await _cacheWrapper.SetIfNotExists(key, JsonParser<T>.Serialize(value, null), cacheOptions.ExpirationTimeSpan);
                    }, cancellationToken);

                }

                bool isSuccess = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    await _cacheWrapper.Set(key, JsonParser<T>.Serialize(value, null));
                    return true;
                }, cancellationToken);

                // Because the delegate either returns true or throws, isSuccess is always true
                // here. Expiry is set as a second round trip after the write, so a failure between
                // the two leaves the value stored with no new expiry.
                if (isSuccess)
                    await CacheItemProcessExpiration(key, cacheOptions, cancellationToken);

                return isSuccess;
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Set");
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return false;
        }

        /// <summary>
        /// Set cache item mapping name, data and expiration type with expiration time span
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <param name="key">Cache item key</param>
        /// <param name="name">Sub cache item key</param>
        /// <param name="value">Cache value</param>
        /// <param name="cacheOptions">Expiration type: none/sliding/absolute</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>true - success/false - fail</returns>
        public async Task<bool> HashSet<T>(string key, string name, T value, CacheOptions cacheOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                bool isSuccess = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    await _cacheWrapper.HashSet(key, name, JsonParser<T>.Serialize(value, null));
                    return true;
                }, cancellationToken);

                // Expiry is applied to the entry after the field is written. HashSet only returns
                // true when both steps complete.
                if (isSuccess)
                {
                    await HashCacheItemProcessExpiration(key, name, cacheOptions, cancellationToken);
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Hash - Set");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return false;

        }

        public async Task<long?> HashDecrement(string key, string name, int value, CacheOptions cacheOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // This stays null unless the decrement and its expiry both finish, so null signals
            // failure or cancellation.
            long? currentValue = null;
            try
            {

                long decrementedValue = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    // Only the decrement is retried. Expiry is applied after the retry has
                    // finished, so a failed expiry never repeats the decrement.
                    return await _cacheWrapper.HashDecrement(key, name, value);
                }, cancellationToken);
                await HashCacheItemProcessExpiration(key, name, cacheOptions, cancellationToken);
                currentValue = decrementedValue;

            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Hash - Decrement");
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return currentValue;
        }

        public async Task<long?> HashIncrement(string key, string name, long value, CacheOptions cacheOptions, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            long? currentValue = null;
            try
            {
                var returnCurrentValue = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    return await _cacheWrapper.HashIncrement(key, name, value);
                }, cancellationToken);

                currentValue = returnCurrentValue;
                // As in HashDecrement, expiry is applied after the retry has finished, so a
                // failed expiry is never retried and the increment is not repeated. Any exception
                // here is logged and the method returns null even though the increment already
                // happened.
                await HashCacheItemProcessExpiration(key, name, cacheOptions, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Hash - Increment");
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return currentValue;
        }

        /// <summary>
        /// Get cache item mapping name data by key
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <param name="key">Cache item key</param>     
        /// <param name="name">Sub cache item key</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>Value of cache with specific key and name. Return default data type value if have any exception occurs or the value is not exists</returns>

        public async Task<T> HashGet<T>(string key, string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                string? result = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    return await _cacheWrapper.HashGet(key, name);
                }, cancellationToken);
                // A null result means the field was not found and falls through to default(T). A
                // value that cannot be deserialized throws and is logged, and the caller also gets
                // default(T), so the two cases look the same.
                if (result != null)
                {
                    return JsonParser<T>.Deserialize(result, null);
                }
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Hash - Get");
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return default(T);
        }

        /// <summary>
        /// Get cache item data by item key. The data will not change relative expiration
        /// </summary>
        /// <typeparam name="T">Data type</typeparam>
        /// <param name="key">Cache item key</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>Value of cache with specific key. Return default data type value if have any exception occurs or the value is not exists</returns>
        public async Task<T> Get<T>(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                string? result = await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async (_) =>
                {
                    return await _cacheWrapper.Get(key);
                }, cancellationToken);

                // A missing key and a value that fails to deserialize both end in default(T),
                // which for value types cannot be told apart from a stored default.
                if (result != null)
                {
                    return JsonParser<T>.Deserialize(result, null)!;
                }
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Get");
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return default(T)!;
        }

        /// <summary>
        /// Get data by item key and value with absolute expiration time span. The data will change new expiration
        /// </summary>
        /// <param name="key">Cache item key</param>
        /// <param name="timeSpan">Expiration time span</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>Value of cache with specific key and timespan. Return default data type value if have any exception occurs or the value is not exists</returns>
        public async Task<T> GetCacheItemSlideExpiration<T>(string key, TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                if (await CacheItemKeyExists(key, cancellationToken))
                {
                    // The refresh uses Absolute with the given span, so each read restarts the
                    // full span from now; this is what gives a sliding effect. Existence is
                    // checked first so that a missing key is not given an expiry.
                    await CacheItemProcessExpiration(key, new CacheOptions() { ExpirationTimeSpan = timeSpan, ExpirationType = ExpirationType.Absolute }, cancellationToken);
                }

                // Reading goes through Get, which catches its own failures, so a failed read
                // returns default here without reaching the catch blocks below.
                return await Get<T>(key, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled(nameof(GetCacheItemSlideExpiration));
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return default(T)!;
        }

        public async Task<T> GetHashCacheItemSlideExpiration<T>(string key, string name, TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                if (await HashCacheItemKeyExists(key, name, cancellationToken))
                {
                    // As in GetCacheItemSlideExpiration, each read restarts the whole span on the
                    // hash entry, and only when the field already exists.
                    await HashCacheItemProcessExpiration(key, name, new CacheOptions() { ExpirationTimeSpan = timeSpan, ExpirationType = ExpirationType.Absolute }, cancellationToken);
                }

                return await HashGet<T>(key, name, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled(nameof(GetHashCacheItemSlideExpiration));
            }
            catch (Exception exx)
            {
                LogError(exx);
            }

            return default(T)!;
        }

        /// <summary>
        /// Get all items with prefix pattern
        /// Example: pattern will get all item include prefix "np-" if value = "np-*"
        /// </summary>
        /// <param name="pattern">Prefix pattern</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>List of cache item that match the prefix pattern</returns>
        public async IAsyncEnumerable<string> GetKeysByPattern(string pattern, [EnumeratorCancellation] CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Null keys from the wrapper are dropped. Failures here are neither retried nor
            // caught, so they reach the caller while it enumerates, unlike the other methods,
            // which return defaults.
            await foreach (string key in _cacheWrapper.GetHashCacheItems(pattern).Where(key => key != null).WithCancellation(cancellationToken))
            {
                yield return key;
            }
        }

        /// <summary>
        /// Check if cache item key in fomart hash pattern is existed or not
        /// </summary>
        /// <param name="pattern">Cache item key pattern</param>
        /// <param name="cancellationToken">(Optional) The cancellation token to cancel operation.</param>
        /// <returns>Return - true: Existed false: Not existed</returns>
        public async Task<bool> AnyKeysByPattern(string pattern, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // This is the only retried call that uses the overload without a token, so
                // cancellation is checked only before the call starts. Once the retry policy is
                // running, cancelling the token does not stop it.
                return await _cacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async () =>
                {
                    return await _cacheWrapper.AnyHashCacheItemPattern(pattern);
                });
            }
            catch (OperationCanceledException)
            {
                LogOperationCanceled("Hash - AnyKeysByPattern");
            }
            catch (Exception ex)
            {
                LogError(ex);
            }

            return false;
        }
    }
}
