using System;
using System.Configuration;
using System.Linq;

namespace com.quadaro.commons
{
    /// <summary>
    /// Static lookups into the running application's configuration file. Each returns null rather
    /// than throwing when the name is rejected or absent.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Retrieves the value of a connection string that is located in the
        /// <connectionStrings> section of an app.config
        /// </summary>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static String getConnectionString(String configName)
        {
            // Stays null unless a connection string entry with this name exists.
            String retVal = null;
            //Check that the key we’re looking for actually has a value assigned to it
            if (!StringHelper.IsNullOrEmpty(configName))
            {
                //Retrieve this value from the ConnectionStrings object in the ConfigurationManager class
                Object connstrObj = ConfigurationManager.ConnectionStrings[configName];

                if (connstrObj != null)
                {
                    // ConnectionStringSettings.ToString() yields the ConnectionString value, not
                    // the entry name or provider.
                    retVal = connstrObj.ToString();
                }
            }
            //If the key can’t be found or the key’s value doesn’t exists, we exit the function and return nothing.
            return retVal;
        }
        /// <summary>
        /// Retrieves the value of a setting in an app.config that is located in the
        /// <appSettings> section.
        /// </summary>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static String getApplicationSetting(String configName)
        {
            //Verify that the key we’re looking for actually has a value assigned to it
            if (!StringHelper.IsNullOrEmpty(configName))
            {
                //Use the ConfigurationManager class to retrieve the app.config value
                return ConfigurationManager.AppSettings[configName];
            }
            // This is the same null result as a missing key, so callers can't tell a rejected name
            // from an absent setting.
            return null;
        }
    }
}
