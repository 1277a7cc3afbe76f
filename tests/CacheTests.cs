/*
 * Exercises the cache helpers: reading, writing and clearing CacheHelper.Cache; one
 * CacheDependency shared by several entries through ReusableCacheDependency; SQLCacheHelper tying
 * an entry to a query run against a SqlServerStandIn; and LinqCache returning an entry that is
 * already cached. The class belongs to the HttpRuntimeLast.NAME collection, so these tests run
 * after the other collections. All of them share the one CacheHelper.Cache, so each test uses its
 * own keys.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.Caching;
using com.quadaro.commons.sqldependency;
using com.quadaro.commons.stubs;
using Xunit;

namespace com.quadaro.commons.Tests
{
    [Collection(HttpRuntimeLast.NAME)]
    public class CacheTests
    {
        [Fact]
        public void CacheAccessAndClearing()
        {
            CacheHelper.Cache.Insert("cache test", "value");
            Assert.Equal("value", CacheHelper.Cache["cache test"]);
            // Clear is expected to empty the whole cache, not just this key, so Count drops to 0.
            // Test parallelization is disabled for the assembly, so no other test can insert
            // entries in between.
            CacheHelper.Clear();
            Assert.Null(CacheHelper.Cache["cache test"]);
            Assert.Equal(0, CacheHelper.Cache.Count);
        }

        [Fact]
        public void OneDependencySharedByManyEntries()
        {
            // GetTempFileName creates a real empty file for the CacheDependency to watch, and the
            // finally block deletes it even when an assertion fails.
            string file = Path.GetTempFileName();
            try
            {
                CacheDependency shared = new CacheDependency(file);
                // Both entries get their dependency from getInstance on the same CacheDependency.
                // The test then expects that removing the entry keyed "GLOD." plus that
                // dependency's unique ID evicts both of them.
                CacheHelper.Cache.Insert("first entry", 1, ReusableCacheDependency.getInstance(shared));
                CacheHelper.Cache.Insert("second entry", 2, ReusableCacheDependency.getInstance(shared));
                Assert.Equal(2, CacheHelper.Cache["second entry"]);

                CacheHelper.Cache.Remove("GLOD." + shared.GetUniqueID());
                Assert.Null(CacheHelper.Cache["first entry"]);
                Assert.Null(CacheHelper.Cache["second entry"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CacheEntriesTiedToASqlServerQuery()
        {
            // Port 0 lets the listener take a free port, which is read back through Port.
            // Pooling=false keeps the connection out of the pool, so no pooled connection outlives
            // this server.
            using (SqlServerStandIn server = new SqlServerStandIn(0))
            using (SqlConnection connection = new SqlConnection("Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=secret;Pooling=false"))
            {
                SqlCommand command = new SqlCommand("SELECT Name FROM dbo.Customers WHERE Id = @id", connection);
                command.Parameters.AddWithValue("@id", 7);
                List<string> values = new List<string> { "Ana" };

                // Assert.Same expects the cache to hold the very list that was passed in, not a
                // copy.
                SqlCacheDependency dependency = SQLCacheHelper.AddDependencyCache("customer 7", command, values);
                Assert.NotNull(dependency);
                Assert.Same(values, CacheHelper.Cache["customer 7"]);
                Assert.Contains("SELECT Name FROM dbo.Customers WHERE Id = @id", server.Statements);
                // the dependency listener was started on the command's connection
                Assert.Contains(server.Statements, s => s.Contains("is_broker_enabled"));
            }
        }

        [Fact]
        public void LinqQueryResultsAlreadyCachedAreReturned()
        {
            List<string> cached = new List<string> { "Ana", "Luis" };
            CacheHelper.Cache.Insert("customer names", cached);
            // The connection only allows a one-second connect timeout, so any query that did reach
            // the database would fail quickly instead of hanging.
            using (DataContext context = new DataContext("Data Source=127.0.0.1,1;Connect Timeout=1"))
            {
                // LinqCache is expected to return the cached list for the key rather than the
                // results of the queryable it is called on.
                Assert.Same(cached, new[] { "other" }.AsQueryable().LinqCache(context, "customer names"));
            }
        }
    }
}
