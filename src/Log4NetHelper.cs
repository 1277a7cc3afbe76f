using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;

namespace com.quadaro.commons
{
    /// <summary>
    /// Configures log4net and gives the logger named after the class that logs.
    /// </summary>
    public class Log4NetHelper
    {
        /// <summary>
        /// Configures log4net from a given file, or from the log4net section of the application's config file.
        /// </summary>
        /// <param name="connectionString">The connection string given to every AdoNetAppender, if not empty</param>
        /// <param name="configFile">The log4net config file, if not empty</param>
        public static void Configure(string connectionString, string configFile)
        {
            // Configuration runs first so that the appenders exist when the connection string is
            // applied below.
            if (StringHelper.IsNullOrEmpty(configFile))
            {
                XmlConfigurator.Configure();
            }
            else
            {
                XmlConfigurator.Configure(new FileInfo(configFile));
            }

            if (!StringHelper.IsNullOrEmpty(connectionString))
            {
                foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
                {
                    AdoNetAppender adoNetAppender = appender as AdoNetAppender;
                    if (adoNetAppender != null)
                    {
                        adoNetAppender.ConnectionString = connectionString;
                        // The appender opens its connection in ActivateOptions, so that is called
                        // again after the change.
                        adoNetAppender.ActivateOptions();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the logger of the class that reads it.
        /// </summary>
        public static ILog LogInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Frame 3 skips getCallingType (0), getLogInstance (1) and this getter (2) to
                // reach the code that read the property. NoInlining on all three keeps each in its
                // own frame; an inlined method would shift the count.
                return getLogInstance(3);
            }
        }

        /// <summary>
        /// Gets the logger named after the class of the method a given number of frames up the call stack.
        /// </summary>
        /// <param name="stackFrame">The frame up the call stack: 2 is the method that calls getLogInstance, 3 its caller, and so on</param>
        /// <returns>The logger of that class</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog getLogInstance(int stackFrame)
        {
            return LogManager.GetLogger(getCallingType(stackFrame));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Type getCallingType(int stackFrame)
        {
            return new StackFrame(stackFrame, false).GetMethod().DeclaringType;
        }
    }
}
