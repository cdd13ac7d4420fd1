using System;
using System.Linq;
using System.Web;
using System.Web.Caching;
using CacheAPI.CacheService;
using System.Configuration;

namespace CacheAPI
{
    /// <summary>
    /// Pairs the ASP.NET cache on this server with the remote cache service, which holds the
    /// serialized values.
    /// </summary>
    public class MyCache
    {
        #region Fields
        public static Cache cache;
        public static CacheServiceClient cacheService = new CacheServiceClient();
        #endregion

        #region Constructor
        public MyCache()
        {
            // The first instance binds the shared static cache, so it must be created while an
            // HTTP request is in progress.
            if (cache == null)
                cache = HttpContext.Current.Cache;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an object to the distributed cache
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        public void Add(string Key, Object Value)
        {
            Key = BuildKey(Key);
            string hash = ObjectUtility.CalculateMD5Hash(Value);
            cacheService.Add(Key, ObjectUtility.ObjectToByteArray(Value));
        }

        /// <summary>
        /// Adds local and distributed data cache item by the specified key and value.
        /// </summary>
        /// <param name="Key">The cache item key used to reference the item.</param>
        /// <param name="Value">The cache item as an Object.</param>
        /// <param name="dependencyFilePath">A file path to a file("physical path") on disk that is to be monitored by the CacheDependency object for changes.
        /// When this object changes, the cache item associated with the CacheDependency is removed from the cache.
        /// If there are no file dependencies to monitor, pass the String.Empty.</param>
        /// <param name="absoluteExpiration">A DateTime object for distributed cache to bound local cache item,</param>
        /// <param name="slidingExpiration">This is the stated expire time for local cache item</param>
        /// <param name="priority">Cache item priority for cache eviction</param>
        /// <param name="onRemoveCallback">A delegate that, when the item is removed from the cache, lets you reasons why the item was removed. This parameter can be null.</param>
        public void Add(string Key, Object Value, string dependencyFilePath, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority, CacheItemRemovedCallback onRemoveCallback)
        {
            // Maps the priority onto the service's names: AboveNormal to High, BelowNormal to Low,
            // Normal to None; other values keep their enum name.
            string sPriority = priority.ToString();
            if (priority == CacheItemPriority.AboveNormal)
                sPriority = "High";
            if (priority == CacheItemPriority.BelowNormal)
                sPriority = "Low";
            if (priority == CacheItemPriority.Normal)
                sPriority = "None";

            // A null path becomes empty so that CacheDependency and the service both get a string.
            dependencyFilePath = dependencyFilePath == null ? String.Empty : dependencyFilePath;
            CacheDependency cacheDependency = new CacheDependency(dependencyFilePath);
            if (absoluteExpiration == Cache.NoAbsoluteExpiration)
                absoluteExpiration = DateTime.MaxValue;
            if (slidingExpiration == Cache.NoSlidingExpiration)
                slidingExpiration = TimeSpan.Zero;

            //add to local cache
            string hash = ObjectUtility.CalculateMD5Hash(Value);
            // The local entry holds only the MD5 hash under the unprefixed key, while the value
            // itself goes to the service.
            cache.Add(Key, hash, cacheDependency, absoluteExpiration, slidingExpiration, priority, onRemoveCallback);

            //add to service
            Key = BuildKey(Key);

            // The service entry uses the client-prefixed key.
            cacheService.Insert(
                    Key,
                    ObjectUtility.ObjectToByteArray(Value),
                    dependencyFilePath,
                    sPriority,
                    absoluteExpiration,
                    slidingExpiration);
        }

        /// <summary>
        /// Deletes a local and distributed object cache item from the Cache.
        /// </summary>
        /// <param name="Key">The identifier for the cache item to delete.</param>
        public void Remove(string Key)
        {
            // The local entry was stored without the prefix, so the raw key is kept for it.
            string localKey = Key;
            Key = BuildKey(Key);
            cacheService.Remove(Key);
            cache.Remove(localKey);
        }

        /// <summary>
        /// Gets the specified cache item from the Cache.
        /// </summary>
        /// <param name="Key">The cache item key used to reference the item.</param>
        /// <returns></returns>
        public object Get(string Key)
        {
            Key = BuildKey(Key);
            // Reads only the service, because the local entry holds a hash, not the value.
            return ObjectUtility.ByteArrayToObject(cacheService.Get(Key));
        }

        /// <summary>
        /// AppendClientIdToKey
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string BuildKey(string Key)
        {
            // The setting is read on every call. With ClientId "A1", key "user" becomes "A1_user";
            // without the setting the key is unchanged.
            string clientId = ConfigurationManager.AppSettings["ClientId"];
            Key = clientId == null ? Key : string.Format("{0}_{1}", clientId, Key);
            return Key;
        }


        /// <summary>
        /// Check for existence of cache item in the distributed Cache
        /// </summary>
        /// <param name="Key">The cache item key used to reference the item.</param>
        /// <returns>True if the objects exists, else False</returns>
        public bool Exists(string Key)
        {
            Key = BuildKey(Key);
            return cacheService.Exists(Key);
        }

        #endregion
    }
}
