/*
 * Lets many cache items share one underlying CacheDependency. getInstance finds or creates a list
 * stored in the cache under "GLOD." plus the inner dependency's unique ID, inserted with the inner
 * dependency itself and with RemovedCallback, then wraps the inner dependency in a new instance
 * added to that list. When the inner dependency fires, the list entry is removed and
 * RemovedCallback makes every wrapper in it notify, which invalidates each cache item inserted
 * with a wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Caching;

namespace com.quadaro.commons.sqldependency
{
    public class ReusableCacheDependency : CacheDependency
    {
        private const string NEW_RCD = "{0} with ID {1}: New ReusableCache Dependency has been created";

        /// <summary>
        /// Guards creation of the shared list entry across threads.
        /// </summary>
        protected static object lockkey = new object();
        /// <summary>
        /// Position of this wrapper in its list at creation; it keeps unique IDs distinct among the
        /// wrappers of one inner dependency.
        /// </summary>
        private readonly int Index;
        private readonly CacheDependency InnerDependency;
        private string uniqueID;

        protected ReusableCacheDependency(CacheDependency innerDependency, int idx)
        {
            Index = idx;
            InnerDependency = innerDependency;
            // GetUniqueID is called only after Index and InnerDependency are set, because it
            // caches its result on first use.
            string message = string.Format(NEW_RCD, innerDependency.GetUniqueID(), GetUniqueID());
            Log4NetHelper.LogInstance.Debug(message);
        }

        #region Constructor overloads to pass the necessary inputs to base ReusableCacheDependency

        /// <summary>
        /// These overloads only pass their inputs to CacheDependency and leave Index and
        /// InnerDependency unset.
        /// </summary>
        protected ReusableCacheDependency(string filename)
            : base(filename)
        { }

        protected ReusableCacheDependency(string filename, DateTime start)
            : base(filename, start)
        { }

        protected ReusableCacheDependency(string[] filenames)
            : base(filenames)
        { }

        protected ReusableCacheDependency(string[] filenames, DateTime start)
            : base(filenames, start)
        { }

        protected ReusableCacheDependency(string[] filenames, string[] cachekeys)
            : base(filenames, cachekeys)
        { }

        protected ReusableCacheDependency(string[] filenames, string[] cachekeys, DateTime start)
            : base(filenames, cachekeys, start)
        { }

        protected ReusableCacheDependency(string[] filenames, string[] cachekeys, CacheDependency dependency)
            : base(filenames, cachekeys, dependency)
        { }

        protected ReusableCacheDependency(string[] filenames, string[] cachekeys, CacheDependency dependency, DateTime start)
            : base(filenames, cachekeys, dependency, start)
        { }

        #endregion


        /// <summary>
        /// Runs on any removal of a list entry, whatever reason r gives; if v is not a list of
        /// wrappers, the foreach throws and the error is logged as fatal.
        /// </summary>
        public static void RemovedCallback(String k, Object v, CacheItemRemovedReason r)
        {
            string message = String.Format("Dependency {0} with reason {1} has been removed from the cache", k, r);
            Log4NetHelper.LogInstance.Debug(message);
            try
            {
                List<ReusableCacheDependency> allSameDependencies = v as List<ReusableCacheDependency>;
                foreach (ReusableCacheDependency rcd in allSameDependencies)
                {
                    rcd.NotifyDependencyChanged(rcd, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                Log4NetHelper.LogInstance.Fatal(message, e);
            }
        }

        private static List<ReusableCacheDependency> getListOfDependencies(CacheDependency dep)
        {
            string key = getKeyOfDependency(dep);

            List<ReusableCacheDependency> allDeps = CacheHelper.Cache[key] as List<ReusableCacheDependency>;
            if (allDeps == null)
            {
                // double checked locking    
                lock (lockkey)
                {
                    // Rechecked under the lock so that two threads that both missed the entry
                    // don't both add a list; the second one reads the list already stored.
                    if (!(CacheHelper.Cache[key] is List<ReusableCacheDependency>))
                    {
                        allDeps = new List<ReusableCacheDependency>();
                        CacheItemRemovedCallback removeCallBack = new CacheItemRemovedCallback(RemovedCallback);
                        // No expiration and High priority keep the list until the inner dependency
                        // changes or the cache drops it.
                        CacheHelper.Cache.Add(key, allDeps, dep,
                                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                                        System.Web.Caching.Cache.NoSlidingExpiration,
                                        CacheItemPriority.High, removeCallBack);

                        string message = String.Format("Dependency {0} has been added to the cache", key);
                        Log4NetHelper.LogInstance.Debug(message);
                    }
                    else
                    {
                        allDeps = CacheHelper.Cache[key] as List<ReusableCacheDependency>;
                    }
                }
            }

            return allDeps;
        }

        private static string getKeyOfDependency(CacheDependency dep)
        {
            string key = String.Format("GLOD.{0}", dep.GetUniqueID());
            return key;
        }

        public static ReusableCacheDependency getInstance(CacheDependency dep)
        {
            ReusableCacheDependency result = null;
            List<ReusableCacheDependency> allDeps = getListOfDependencies(dep);

            // Locking the list keeps Count and Add together, so, for example, the third wrapper
            // for a dependency gets Index 2.
            lock (allDeps)
            {
                result = new ReusableCacheDependency(dep, allDeps.Count);
                allDeps.Add(result);
            }

            return result;
        }

        protected void NotifyDependencyChanged(Object sender, EventArgs e)
        {
            // Copies the inner dependency's change time before the base notification, so the
            // wrapper reports the same UtcLastModified.
            SetUtcLastModified(InnerDependency.UtcLastModified);
            base.NotifyDependencyChanged(sender, e);
        }

        public override string GetUniqueID()
        {
            if (uniqueID == null)
            {
                // For example, inner ID "X" with Index 2 gives "RUID.X.2".
                uniqueID = string.Format("RUID.{0}.{1}", InnerDependency.GetUniqueID(), this.Index);
            }

            return uniqueID;
        }

        /// <summary>
        /// These properties hide the base members rather than override them, so only code holding a
        /// ReusableCacheDependency reference reads the inner dependency's values.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return InnerDependency.HasChanged;
            }
        }

        public DateTime UtcLastModified
        {
            get
            {
                return InnerDependency.UtcLastModified;
            }
        }


    }
}
