using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Data.SqlClient;
using System.Configuration;

namespace com.quadaro.commons.sqldependency
{
    /// <summary>
    /// Stores and retrieves cached object. 
    /// 
    /// This version requires that a table be passed to the methods
    /// in order to make the request more specific to the cache invalidation.
    /// </summary>
    public class SQLCacheHelper : CacheHelper
    {
        private const string ERROR_MESSAGE = "Initiating SQLCacheHelper warning, connection string: {0}";

        /// <summary>
        /// Connection strings whose notification setup has already run.
        /// </summary>
        static HashSet<string> activeConnections = new HashSet<string>();
        static object startLock = new object();

        static SQLCacheHelper()
        {
            // Each configured connection is started separately, and a failure is only logged, so
            // one bad string does not stop the rest.
            foreach (ConnectionStringSettings connectionStringSettings in ConfigurationManager.ConnectionStrings)
            {
                try
                {
                    string connectionString = connectionStringSettings.ToString();
                    startDependency(connectionString);
                }
                catch (Exception ex)
                {
                    Log4NetHelper.LogInstance.Warn(string.Format(ERROR_MESSAGE, connectionStringSettings.Name), ex);
                }
            }
        }

        /// <summary>
        /// Start the dependency notification, if it's not running
        /// </summary>
        /// <param name="connStr">the connection string to pass</param>
        public static void startDependency(string connStr)
        {
            // using the HashSet object to check if the dependency is active for the connectionString
            if (!activeConnections.Contains(connStr))
            {
                // if it's not running, lock and start
                lock (startLock)
                {
                    if (!activeConnections.Contains(connStr))
                    {
                        // IMPORTANT: must be executed to make the sql change notification mechanism "append" the RequestIdentifier
                        // to the Service Broker Service on the database.
                        // The implicit parameter queueName is null, which means that an unique name will be created as the queue name, 
                        // and a Queue and Service named SqlChangeNotification with default contracts will be created automatically.
                        // If the SqlChangeNotification already exists, just appends it with a new RequestIdentifier.
                        // Learn more at: http://www.sqlmag.com/blog/blog/44413
                        SqlDependency.Start(connStr);

                        try
                        {
                            SqlCacheDependencyAdmin.EnableNotifications(connStr);
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        activeConnections.Add(connStr);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a Cache with a Dependency prepared.
        /// </summary>
        public static void AddDependencyCache(string CacheId, SqlCacheDependency dep, object values, TimeSpan slidingExpiration)
        {
            // The old entry is removed first so its wrapper is released before the new one is
            // inserted.
            if (CacheHelper.Cache[CacheId] != null)
            {
                CacheHelper.Cache.Remove(CacheId);
            }

            // A fresh wrapper per entry lets several cache entries depend on the same SQL
            // dependency.
            ReusableCacheDependency rcd = ReusableCacheDependency.getInstance(dep);

            CacheHelper.Cache.Insert(CacheId, values, rcd,
                System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// Creates cache object linked to a given table and index
        /// </summary>
        /// <param name="CacheId">Cache Identifier</param>
        /// <param name="command">The command object marked for dependency</param>
        /// <param name="values">The values to be cached</param>
        public static SqlCacheDependency AddDependencyCache(string CacheId, System.Data.Common.DbCommand command, object values)
        {
            // Uses no sliding expiration, so the entry lives until the dependency changes or the
            // cache evicts it.
            return AddDependencyCache(CacheId, command, values, System.Web.Caching.Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// Creates cache object linked to a given table and index
        /// </summary>
        /// <param name="CacheId">Cache Identifier</param>
        /// <param name="values">The values to be cached</param>
        /// <param name="command">the command object to check for dependency</param>
        /// <param name="slidingExpiration">the sliding expiration of the cache object</param>
        /// <returns>the sqlcachedependency or the reusable dependency notification</returns>
        public static SqlCacheDependency AddDependencyCache(string CacheId, System.Data.Common.DbCommand command, object values, TimeSpan slidingExpiration)
        {
            SqlCacheDependency result;

            try
            {
                // command.Connection must be set. Only its connection string is reused, on a new
                // SqlConnection.
                string connectionString = command.Connection.ConnectionString;
                string commandText = command.CommandText;

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // create a command object to create a new dependency in the LINQ Command executetion
                    using (SqlCommand sqlCommand = new SqlCommand(commandText, connection))
                    {
                        foreach (System.Data.Common.DbParameter param in command.Parameters)
                        {
                            // Only parameter names and values are copied, not type, size or
                            // direction.
                            sqlCommand.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                        }

                        // using the HashSet object to check if the dependency is active for the connectionString
                        if (!activeConnections.Contains(connectionString))
                        {
                            // if it's not running, lock and start
                            lock (startLock)
                            {
                                if (!activeConnections.Contains(connectionString))
                                {
                                    // Here the string is recorded before starting and removed on
                                    // failure. The failure is swallowed, so the dependency below
                                    // is still created.
                                    activeConnections.Add(connectionString);

                                    try
                                    {
                                        SqlDependency.Start(connectionString);
                                        SqlCacheDependencyAdmin.EnableNotifications(connectionString);
                                    }
                                    catch (Exception)
                                    {
                                        activeConnections.Remove(connectionString);
                                    }
                                }
                            }
                        }

                        // Create a SQL dependency linked to the command objec
                        SqlCacheDependency dep = new SqlCacheDependency(sqlCommand);

                        // Execute the dependency creation
                        sqlCommand.ExecuteNonQuery();

                        string message = string.Format("Dependency ID {0} has been created for command {1}"
                            , dep.GetUniqueID(), commandText);
                        Log4NetHelper.LogInstance.Debug(message);

                        AddDependencyCache(CacheId, dep, values, slidingExpiration);

                        result = dep;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
    }

}
