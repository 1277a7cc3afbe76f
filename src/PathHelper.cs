/*
 * Resolves file paths against the application base folder or the user's application data folder.
 */
using System;
using System.Security;
using System.Management;
using System.Security.Principal;
using System.IO;

namespace com.quadaro.commons
{
    public class PathHelper
    {
       
        public static string LocateServerPath(string path)
        {
            // Rooted paths are returned unchanged; relative ones are joined to the base directory
            // of the current application domain.
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, path);
            }
            return path;
        }

        public static string LocateClientPath(string path)
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string clientPath = Path.Combine(appDataFolder, path);
            return clientPath;
        }

    }
}
