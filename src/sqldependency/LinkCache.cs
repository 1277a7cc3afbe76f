using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Web.Caching;

// Linq to SQL Caching Demonstation

namespace com.quadaro.commons.sqldependency
{
    public static class LinkCache
    {
        /// <summary>
        /// Generates a resulting List<T> object when applied to a linq queryable objeect.
        /// This method automatically caches the resulting object.
        /// </summary>
        /// <typeparam name="T">A generic type representing a linq query result set.</typeparam>
        /// <param name="q">The linq query that will generate the query set.</param>
        /// <param name="dc">An instance of a dataContext object.</param>
        /// <param name="CacheId">A string that corresponds to cache key.</param>
        /// <returns>A List<T> object.</returns>
        public static List<T> LinqCache<T>(this IQueryable<T> q, DataContext dc, string CacheId)
        {
            try
            {
                // Null when nothing is cached under CacheId. A value of another type stored under
                // this key makes the cast throw.
                List<T> objects = (List<T>)CacheHelper.Cache.Get(CacheId);

                // if we didn't find anything in the cache for this query, go fetch it from the database
                if (objects == null)
                {
                    // The query runs on a separate connection built from the DataContext's
                    // connection string, so the dependency is bound to a command this method owns.
                    var connectionString = dc.Connection.ConnectionString;
                    var commandText = dc.GetCommand(q).CommandText;

                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();

                        // create a command object
                        using (var command = new SqlCommand(commandText, connection))
                        {
                            // Only parameter names and values are copied onto the new command.
                            foreach (DbParameter param in dc.GetCommand(q).Parameters)
                            {
                                command.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                            }

                            // Runs on every cache miss and prepares the database for change
                            // notifications.
                            SqlCacheDependencyAdmin.EnableNotifications(connectionString);

                            // The table name comes from the element type's CLR name, so that name
                            // must match the database table.
                            string tableName = q.ElementType.Name;
                            if (!SqlCacheDependencyAdmin.GetTablesEnabledForNotifications(connectionString).Contains(tableName))
                            {
                                SqlCacheDependencyAdmin.EnableTableForNotifications(connectionString, tableName);
                            }

                            // create a SqlCacheDependency
                            SqlCacheDependency dependency = new SqlCacheDependency(command);

                            // tell the Linq query object to overwrite the command object so that we 
                            // don't have to execute the command twice
                            dc.Refresh(RefreshMode.OverwriteCurrentValues, q);

                            // execute the command
                            command.ExecuteNonQuery();

                            // load the actual data from the query into a list
                            objects = q.ToList();

                            // insert data into cache
                            CacheHelper.Cache.Insert(CacheId, objects, dependency);
                        }
                    }
                }

                return objects;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
