using System.Web;
using System.Web.Caching;
using System.Collections;


namespace com.quadaro.commons
{
    /// <summary>
    /// Provides a way to manage cached items.
    /// </summary>
    public class CacheHelper
    {
        /// <summary>
        /// Set on first access and then kept for the life of the process, so later calls return
        /// this same cache even from code running outside a request.
        /// </summary>
        protected static Cache currentCache = null;

        /// <summary>
        /// Gets the current cache object.
        /// If it is triggered from an aspx page or other web service
        /// the cache of the current context is used. Otherwise the
        /// cache of the current application is used.
        /// </summary>
        public static Cache Cache
        {
            get
            {
                if (currentCache == null)
                {
                    // Outside a request HttpContext.Current is null, so the runtime cache is used
                    // instead.
                    currentCache = (HttpContext.Current == null)
                                    ? HttpRuntime.Cache
                                    : HttpContext.Current.Cache;
                }
                return currentCache;
            }
        }

        /// <summary>
        /// Removes all items in cache
        /// </summary>
        public static void Clear()
        {
            lock (Cache)
            {
                // Keys are copied first so that nothing is removed from the cache while it is
                // being enumerated.
                ArrayList cacheKeys = new ArrayList();

                // Retrieve application Cache enumerator.
                IDictionaryEnumerator enumerator = Cache.GetEnumerator();

                // Copy the cache keys into an array.
                while (enumerator.MoveNext())
                    cacheKeys.Add(enumerator.Key.ToString());

                // Delete every cache object.
                foreach (string cacheKey in cacheKeys)
                    Cache.Remove(cacheKey);
            }
        }

    }
}
