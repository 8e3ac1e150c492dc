/*
 * Keeps a set of string keys, each stamped with the UTC time it was added, and drops keys once
 * they reach the expiration age. The constructor starts a System.Timers timer whose Elapsed
 * handler runs HandleTimer on a pool thread each interval, so sweeps run alongside TryAdd and
 * ContainsKey on the shared ConcurrentDictionary. A key's timestamp is never refreshed, so adding
 * an existing key fails until a sweep has removed it. Dispose disposes the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace jalridex.mdcs.common
{
    public sealed class CacheDictionary : ICacheDictionary, IDisposable
    {
        private const int TenSeconds = 10000;
        private readonly TimeSpan _expiration;
        private readonly System.Timers.Timer _timer;
        private readonly ConcurrentDictionary<string, DateTime> _dictionary = new ConcurrentDictionary<string, DateTime>();
        
        public CacheDictionary(TimeSpan expiration, TimeSpan? timerInterval = null)
        {
            _expiration = expiration;
            // With no interval given, the sweep runs every 10000 ms, so a key lives from
            // expiration up to expiration plus one interval; for example, a 30 s expiration gives
            // a key a life of 30 to 40 s.
            _timer = new System.Timers.Timer(timerInterval?.TotalMilliseconds ?? TenSeconds);
            _timer.Elapsed += (_, _) => HandleTimer();
            _timer.Start();
        }

        public int Count => _dictionary.Count;
        public bool TryAdd(string key)
        {
            if (ContainsKey(key))
            {
                return false;
            }
            
            // The check above and this add are separate steps, so two callers can both pass the
            // check; only one add succeeds, and the other is logged and returns false.
            if (_dictionary.TryAdd(key, DateTime.UtcNow))
            {
                return true;
            }
            
            ServiceLogger.LogError(LoggerName.CommonLibrary, $"Failed to add key: {key}");
            return false;
        }

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        private void HandleTimer()
        {
            var currentTime = DateTime.UtcNow;
            _dictionary.ForEach(pair =>
            {
                var (key, time) = pair;
                // The comparison is >=, so a key whose age equals the expiration exactly is also
                // removed.
                if (currentTime.Subtract(time) >= _expiration)
                {
                    TryRemove(key);
                }
            });
        }

        private void TryRemove(string key)
        {
            // A failed removal is logged and the sweep carries on with the next key.
            if (!_dictionary.TryRemove(key, out _))
            {
                ServiceLogger.LogError(LoggerName.CommonLibrary, $"Failed to remove key: {key}");
                return;
            }
            
            ServiceLogger.Log(LoggerName.CommonLibrary, $"Removed key: {key}", LogLevel.Debug);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
