/*
 * xUnit theories run each scenario against both MyCache and SimpleCache, built by reflection and
 * called through dynamic so both take the same calls. The tests check the "Tests_" key prefix,
 * value round trips, and that the shared service sees the prefixed key. They also check that a
 * file change or an absolute expiry removes the item from both the wrapper and HttpRuntime.Cache.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Caching;
using CacheAPI;
using Xunit;

/// <summary>
/// BinaryFormatter rejects types without this attribute.
/// </summary>
[Serializable]
public class Point { public int X, Y; }

public class CacheTests
{
    // Does ASP.NET's hosting part, as the example does; HttpContext.Current must be set in the test itself.
    static dynamic Create(Type type)
    {
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        return Activator.CreateInstance(type);
    }

    /// <summary>
    /// Checks up to 100 times with 50 ms pauses, about five seconds, then returns one last check so
    /// a condition met during the final sleep still passes.
    /// </summary>
    static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }

    [Theory]
    [InlineData(typeof(MyCache))]
    [InlineData(typeof(SimpleCache))]
    public void AddGetExistsRemove(Type type)
    {
        dynamic cache = Create(type);
        // The store behind CacheServiceClient is static and shared, so each type gets its own key
        // to avoid collisions.
        string key = type.Name;
        Assert.Equal("Tests_" + key, cache.BuildKey(key));
        Assert.Null(cache.Get(key));
        Assert.False(cache.Exists(key));
        foreach (object value in new object[] { "text", new[] { 1, 2 }, new Point { X = 3, Y = 4 } })
        {
            cache.Add(key, value);
            // Strict equivalence compares by members, since arrays and Point come back as new
            // objects.
            Assert.Equivalent(value, cache.Get(key), true);
            Assert.True(cache.Exists(key));
            Assert.True(MyCache.cacheService.Exists("Tests_" + key));
        }
        cache.Remove(key);
        Assert.Null(cache.Get(key));
        Assert.False(cache.Exists(key));
    }

    [Theory]
    [InlineData(typeof(MyCache))]
    [InlineData(typeof(SimpleCache))]
    public void ItemLeavesBothCachesWhenItsFileChanges(Type type)
    {
        dynamic cache = Create(type);
        string key = type.Name + "File", file = Path.GetTempFileName();
        CacheItemRemovedReason? reason = null;
        Thread.Sleep(200); // Mono's file watchers may still report the file's creation
        cache.Add(key, "value", file, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5), CacheItemPriority.AboveNormal,
            (CacheItemRemovedCallback)((k, v, r) => reason = r));
        // HttpRuntime.Cache holds the MD5 hash of the value under the unprefixed key, not the
        // value itself.
        Assert.Equal(ObjectUtility.CalculateMD5Hash("value"), HttpRuntime.Cache[key]);
        Assert.Equal("value", cache.Get(key));
        File.AppendAllText(file, "changed");
        Assert.True(Eventually(() => reason == CacheItemRemovedReason.DependencyChanged && !cache.Exists(key)));
        Assert.Null(HttpRuntime.Cache[key]);
        File.Delete(file);
    }

    [Theory]
    [InlineData(typeof(MyCache))]
    [InlineData(typeof(SimpleCache))]
    public void ItemWithoutFileLeavesBothCachesWhenItExpires(Type type)
    {
        dynamic cache = Create(type);
        string key = type.Name + "Expiring";
        // A null file path leaves only a one-second absolute expiry, with no callback.
        cache.Add(key, "value", (string)null, DateTime.Now.AddSeconds(1), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
        Assert.True(cache.Exists(key));
        Assert.NotNull(HttpRuntime.Cache[key]);
        Assert.True(Eventually(() => !cache.Exists(key) && HttpRuntime.Cache[key] == null));
    }
}
