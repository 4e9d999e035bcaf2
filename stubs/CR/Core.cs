// Stand-in for the CR library's core types (logger and cache), the maker's own library that is
// not to be had here. Only the members the program calls.
using System;
using System.Collections.Concurrent;

namespace CR.Core
{
    public interface ILogger
    {
        void Log(string message);
    }

    public interface ICacheManager
    {
        T Get<T>(string key, Func<T> acquire);
    }

    /// <summary>
    /// Keeps each value under its key for the life of the process; the first Get of a key runs
    /// acquire, later ones return what it gave.
    /// </summary>
    public class MemoryCacheManager : ICacheManager
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key, Func<T> acquire)
        {
            return (T)_values.GetOrAdd(key, k => acquire());
        }
    }
}
