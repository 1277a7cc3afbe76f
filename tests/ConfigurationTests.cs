/*
 * Checks the code that reads the test assembly's config file: ApplicationSettings lookups,
 * Logger's static start, which configures log4net and gives the configured connection string to
 * the AdoNetAppender, and SQLCacheHelper's static start. Memory forces Logger's static constructor
 * to run before it looks up the memory appender, so each test finds log4net configured whichever
 * test ran first; ReflectionHelperTests calls it as well. These tests are not in the
 * HttpRuntimeLast collection, so they run before any test that touches HttpRuntime.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using com.quadaro.commons.sqldependency;
using log4net;
using log4net.Appender;
using log4net.Core;
using Utilities;
using Xunit;

namespace com.quadaro.commons.Tests
{
    /// <summary>
    /// What reads the config file: ApplicationSettings, and the static start of Logger and SQLCacheHelper.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// This must match the config value of log4netConnectionString, since both the settings
        /// test and the appender test compare against it.
        /// </summary>
        private const string LOG4NET_CONNECTION_STRING = "Data Source=localhost,1;Connect Timeout=1";

        /// <summary>
        /// The memory appender of the tests' log4net section, once Logger has configured log4net.
        /// </summary>
        internal static MemoryAppender Memory()
        {
            // The runtime runs a static constructor at most once, so calling this from several
            // tests is harmless. Single throws unless the configuration declares exactly one
            // MemoryAppender.
            RuntimeHelpers.RunClassConstructor(typeof(Logger).TypeHandle);
            return LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single();
        }

        [Fact]
        public void ApplicationSettingsReadTheConfigFile()
        {
            Assert.Equal("commons tests", ApplicationSettings.getApplicationSetting("applicationName"));
            Assert.Equal(LOG4NET_CONNECTION_STRING, ApplicationSettings.getConnectionString("log4netConnectionString"));
            // A missing key, a whitespace-only name and a null name are all expected to give null
            // rather than throw.
            Assert.Null(ApplicationSettings.getApplicationSetting("missing"));
            Assert.Null(ApplicationSettings.getConnectionString("missing"));
            Assert.Null(ApplicationSettings.getApplicationSetting(" "));
            Assert.Null(ApplicationSettings.getConnectionString(null));
        }

        [Fact]
        public void LoggerEntriesCarryTheCallingClassName()
        {
            MemoryAppender memory = Memory();
            // Clearing drops events logged by earlier tests, so the sequence below holds only
            // these five.
            memory.Clear();
            Logger.Debug("debug text");
            Logger.Trace("trace text");
            Logger.Log("log text");
            Logger.LogEx("error text");
            Logger.LogEx(new InvalidOperationException("failure"));

            LoggingEvent[] events = memory.GetEvents();
            // Trace and Log are both expected at Info. LogEx is expected at Error for both a
            // string and an exception, and the events follow the order of the calls.
            Assert.Equal(new[] { Level.Debug, Level.Info, Level.Info, Level.Error, Level.Error }, events.Select(e => e.Level));
            // Every event is expected under the calling class's name, not under Logger.
            Assert.All(events, e => Assert.Equal(typeof(ConfigurationTests).FullName, e.LoggerName));
            Assert.Equal("error text", events[3].RenderedMessage);
            Assert.Equal("failure", events[4].ExceptionObject.Message);
        }

        [Fact]
        public void LoggerGivesTheConnectionStringToTheAdoNetAppender()
        {
            // Called only so that Logger's static constructor configures log4net before the
            // appender is looked up.
            Memory();
            AdoNetAppender database = LogManager.GetRepository().GetAppenders().OfType<AdoNetAppender>().Single();
            Assert.Equal(LOG4NET_CONNECTION_STRING, database.ConnectionString);
        }

        [Fact]
        public void SQLCacheHelperStartsEachConfiguredConnection()
        {
            MemoryAppender memory = Memory();
            // The appender is not cleared here, so a second warning logged earlier by any test
            // would make Single throw.
            RuntimeHelpers.RunClassConstructor(typeof(SQLCacheHelper).TypeHandle);

            // no server answers the configured connection: its start is logged as a warning
            LoggingEvent warning = memory.GetEvents().Single(e => e.Level == Level.Warn);
            Assert.Equal(typeof(SQLCacheHelper).FullName, warning.LoggerName);
            // The logged message names the configuration key, not the connection string it stands
            // for.
            Assert.Equal("Initiating SQLCacheHelper warning, connection string: log4netConnectionString", warning.RenderedMessage);

            // a connection whose start failed is started again
            Assert.Throws<SqlException>(() => SQLCacheHelper.startDependency(LOG4NET_CONNECTION_STRING));
        }
    }
}
