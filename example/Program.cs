/*
 * Runs the cache wrapper from a console process. It first sets up enough ASP.NET hosting for
 * HttpContext and the runtime cache to work. It then adds, reads, checks and removes a plain item.
 * Finally it adds an item tied to a temp file and waits for the item to leave when that file
 * changes. The removal callback sets a flag that the polling loop waits on.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Caching;
using CacheAPI;

class Program
{
    static void Main()
    {
        // ASP.NET's hosting part: the application's paths and a request's HttpContext
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        // The request targets the site root with an empty query, and the response writes to
        // TextWriter.Null so nothing reaches the console.
        HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));

        MyCache myCache = new MyCache();
        Console.WriteLine("BuildKey(\"greeting\") = " + myCache.BuildKey("greeting"));
        myCache.Add("greeting", "Hello, cache");
        Console.WriteLine("Get(\"greeting\") = " + myCache.Get("greeting"));
        Console.WriteLine("Exists(\"greeting\") = " + myCache.Exists("greeting"));
        myCache.Remove("greeting");
        Console.WriteLine("after Remove, Exists(\"greeting\") = " + myCache.Exists("greeting"));

        string file = Path.GetTempFileName();
        bool removed = false;
        Thread.Sleep(200); // Mono's file watchers may still report the file's creation
        // Absolute expiry is five minutes out with no sliding expiry, so within the wait only the
        // file change should remove the item.
        myCache.Add("numbers", new[] { 1, 2, 3 }, file, DateTime.Now.AddMinutes(5), Cache.NoSlidingExpiration, CacheItemPriority.High,
            (key, value, reason) => { Console.WriteLine("removal callback: key " + key + ", MD5 " + value + ", reason " + reason); removed = true; });
        Console.WriteLine("Get(\"numbers\") = " + string.Join(",", (int[])myCache.Get("numbers")));
        File.AppendAllText(file, "changed");
        // Polls up to 50 times at 100 ms, about five seconds, and stops early once the callback
        // has run and the item is gone.
        for (int i = 0; i < 50 && (!removed || myCache.Exists("numbers")); i++)
            Thread.Sleep(100);
        Console.WriteLine("after the dependency file changed, Exists(\"numbers\") = " + myCache.Exists("numbers"));
        File.Delete(file);
    }
}
