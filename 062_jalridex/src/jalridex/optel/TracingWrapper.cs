/*
 * Wraps a System.Diagnostics Activity so callers can attach typed attributes and named events to
 * it, then end it by disposing. The wrapper owns the activity, and every write checks a disposed
 * flag first.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace jalridex.optel
{
    public sealed class TracingWrapper : ITelemetrySpanWrapper
    {
        private readonly Activity _activity;
        private bool _disposed;

        public TracingWrapper(Activity activity)
        {
            _activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        public void AddAttribute(string key, object? value)
        {
            ThrowIfDisposed();

            // Supported scalars keep their type and supported sequences are copied to arrays;
            // anything else falls to default, where null sets a null tag and other values are
            // stored as their ToString text, so a long 5L becomes the string "5".
            switch (value)
            {
                case string s:
                    _activity.SetTag(key, s);
                    break;

                case bool b:
                    _activity.SetTag(key, b);
                    break;

                case int i:
                    _activity.SetTag(key, i);
                    break;

                case double d:
                    _activity.SetTag(key, d);
                    break;

                case System.Collections.Generic.IEnumerable<string> stringArray:
                    _activity.SetTag(key, stringArray.ToArray());
                    break;

                case System.Collections.Generic.IEnumerable<int> intArray:
                    _activity.SetTag(key, intArray.ToArray());
                    break;

                case System.Collections.Generic.IEnumerable<double> doubleArray:
                    _activity.SetTag(key, doubleArray.ToArray());
                    break;

                case System.Collections.Generic.IEnumerable<bool> boolArray:
                    _activity.SetTag(key, boolArray.ToArray());
                    break;

                default:
                    _activity.SetTag(key, value?.ToString());
                    break;
            }
        }

        public void AddEvent(string eventName, params (string key, object value)[] attributes)
        {
            ThrowIfDisposed();

            var tags = new ActivityTagsCollection();
            foreach (var (key, value) in attributes)
            {
                // Indexer assignment lets a repeated key keep its last value instead of throwing.
                tags[key] = value;
            }

            _activity.AddEvent(new ActivityEvent(eventName, tags: tags));
        }

        public void Dispose()
        {
            // The flag turns repeat calls into no-ops, so the activity is disposed at most once.
            if (!_disposed)
            {
                _activity?.Dispose();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        private void ThrowIfDisposed()
        {
            // Once Dispose has run, this throws ObjectDisposedException naming this type.
            ObjectDisposedException.ThrowIf(_disposed, this);
        }
    }
}
