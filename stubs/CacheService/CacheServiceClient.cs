// Stand-in for the distributed cache service and the client that its service reference provides:
// the service can't be had here, so every client in the process shares one in-memory store.
using System;
using System.Runtime.Caching;

namespace CacheAPI.CacheService
{
    public class CacheServiceClient
    {
        private static readonly MemoryCache store = new MemoryCache("CacheService");

        public void Add(string key, byte[] value)
        {
            store.Set(key, value, new CacheItemPolicy());
        }

        public void Insert(string key, byte[] value, string dependencyFilePath, string priority, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            if (absoluteExpiration != DateTime.MaxValue)
                policy.AbsoluteExpiration = absoluteExpiration;
            policy.SlidingExpiration = slidingExpiration;
            if (priority == "NotRemovable")
                policy.Priority = CacheItemPriority.NotRemovable;
            if (dependencyFilePath != String.Empty)
                policy.ChangeMonitors.Add(new HostFileChangeMonitor(new[] { dependencyFilePath }));
            store.Set(key, value, policy);
        }

        public void Remove(string key)
        {
            store.Remove(key);
        }

        public byte[] Get(string key)
        {
            return (byte[])store.Get(key);
        }

        public bool Exists(string key)
        {
            return store.Contains(key);
        }
    }
}
