/*
 * Caches values in a remote cache service, storing each value as a byte array under a key prefixed
 * by the configured ClientId. The longer Add overload also puts an MD5 hash of the value into the
 * ASP.NET in-process cache under the unprefixed key, together with the dependency, expiration,
 * priority and callback. Remove clears both stores, while Get and Exists query only the remote
 * service.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Caching;
using CacheAPI.CacheService;

namespace CacheAPI
{
    public class SimpleCache
    {
        /// <summary>
        /// Shared by all instances and set by the first constructor call, which needs a current
        /// HttpContext.
        /// </summary>
        public static Cache cache;
        public static CacheServiceClient cacheService = new CacheServiceClient();

        public SimpleCache()
        {
            if (cache==null)
            {
                cache = HttpContext.Current.Cache;
            }
        }

        public void Add(string Key, object Value)
        {
            Key = BuildKey(Key); //加入ClientId验证
            var md5Hash = ObjectUtility.CalculateMD5Hash(Value);
            cacheService.Add(Key, ObjectUtility.ObjectToByteArray(Value)); 
        }

        public void Add(string Key, object Value, string dependencyFilePath, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority, CacheItemRemovedCallback onRemoveCallback)
        {
            // The service gets a name for the priority: AboveNormal becomes High, BelowNormal
            // becomes Low and Normal becomes None, while other values keep their enum name.
            string priorityStr = priority.ToString();
            if (priority == CacheItemPriority.AboveNormal)
            {
                priorityStr = "High";
            }
            else if (priority == CacheItemPriority.BelowNormal)
            {
                priorityStr = "Low";
            }
            else if (priority == CacheItemPriority.Normal)
            {
                priorityStr = "None";
            }
            dependencyFilePath = (dependencyFilePath == null) ? string.Empty : dependencyFilePath;
            CacheDependency dependencies = new CacheDependency(dependencyFilePath);
            if (absoluteExpiration == Cache.NoAbsoluteExpiration)
            {
                absoluteExpiration = DateTime.MaxValue;
            }
            if (slidingExpiration == Cache.NoSlidingExpiration)
            {
                slidingExpiration = TimeSpan.Zero;
            }
            var md5Hash=ObjectUtility.CalculateMD5Hash(Value);
            // Uses the raw key, because the ClientId prefix is only applied on the next line.
            cache.Add(Key, md5Hash, dependencies, absoluteExpiration, slidingExpiration, priority, onRemoveCallback);
            Key = BuildKey(Key); //加入ClientId验证
            cacheService.Insert(Key, ObjectUtility.ObjectToByteArray(Value), dependencyFilePath, priorityStr, absoluteExpiration, slidingExpiration);
        }

        public void Remove(string Key)
        {
            // The local cache holds the unprefixed key, so it is saved before prefixing.
            var localKey = Key;
            Key = BuildKey(Key); //加入ClientId验证
            cacheService.Remove(Key);
            cache.Remove(localKey);
        }

        public object Get(string Key)
        {
            Key = BuildKey(Key); //加入ClientId验证
            return ObjectUtility.ByteArrayToObject(cacheService.Get(Key));
        }

        public string BuildKey(string Key)
        {
            var ClientId = ConfigurationManager.AppSettings["ClientId"];
            // For ClientId "A1" and key "user" this gives "A1_user", and with no setting the key
            // is unchanged.
            Key = ClientId == null ? Key : string.Format("{0}_{1}", ClientId, Key);
            return Key;
        }

        public bool Exists(string Key)
        {
            Key = BuildKey(Key); //加入ClientId验证
            return cacheService.Exists(Key);
        }
    }
}
