using System;
using System.Collections.Concurrent;

namespace CaltaVex.Classes.Cache
{
    /// <summary>
    /// A small thread-safe in-memory key/value store. An entry may carry an expiry; an expired
    /// entry reads as missing and is dropped on that read.
    /// </summary>
    public class MemoryCacheClient
    {
        private readonly ConcurrentDictionary<string, Entry> _entries = new ConcurrentDictionary<string, Entry>();

        /// <summary>
        /// Returns the stored value, or default(T) when the key is missing or expired.
        /// </summary>
        public T Get<T>(string key)
        {
            Entry entry;
            if (!_entries.TryGetValue(key, out entry))
                return default(T);

            if (entry.ExpiresUtc.HasValue && entry.ExpiresUtc.Value <= DateTime.UtcNow)
            {
                _entries.TryRemove(key, out entry);
                return default(T);
            }

            return (T)entry.Value;
        }

        public void Set<T>(string key, T value)
        {
            _entries[key] = new Entry(value, null);
        }

        public void Set<T>(string key, T value, TimeSpan expiresIn)
        {
            _entries[key] = new Entry(value, DateTime.UtcNow.Add(expiresIn));
        }

        public void Remove(string key)
        {
            Entry entry;
            _entries.TryRemove(key, out entry);
        }

        private class Entry
        {
            public Entry(object value, DateTime? expiresUtc)
            {
                Value = value;
                ExpiresUtc = expiresUtc;
            }

            public object Value { get; private set; }
            public DateTime? ExpiresUtc { get; private set; }
        }
    }
}
