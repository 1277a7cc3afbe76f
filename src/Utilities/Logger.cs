/*
 * Static logging facade over log4net. The static constructor configures log4net once, from the
 * connection string named "log4netConnectionString", before any member is used, and every method
 * logs through the ILog that Log4NetHelper returns for STACK_FRAME.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Data.SqlClient;


using System.Diagnostics;
using System.Web.Hosting;
using com.quadaro.commons;

namespace Utilities
{
	public class Logger
	{
        
		const string CONTEXT_CACHE_LOGGER_OBJ = "CONTEXT_CACHE_LOGGER_OBJ";

        private const int STACK_FRAME = 4;

		static Logger()
		{
            Log4NetHelper.Configure(ApplicationSettings.getConnectionString("log4netConnectionString"), String.Empty);
		}

		protected Logger()
		{
		}

		public static log4net.ILog  LogInstance
		{
			get 
            {
                return Log4NetHelper.getLogInstance(STACK_FRAME);
            }
		}


		public static void Debug(string text)
		{
			LogInstance.Debug(text);
		}

		/// <summary>
		/// Trace and Log both write at Info level.
		/// </summary>
		public static void Trace(string text)
		{
			LogInstance.Info(text);
		}

		public static void Log(string strLogTxt)
		{
			LogInstance.Info(strLogTxt);
		}

		public static void LogEx(string strLogText)
		{
			LogInstance.Error(strLogText);
		}

		public static void LogEx(Exception ex)
		{
			const string strLogX= "SOURCE: {0} \nFORM: {1} \nQUERYSTRING: {2} \nTARGETSITE: {3}";
			// Reading the request fails when there is no current HTTP context; the catch then logs
			// the secondary error's message with the original exception attached, so ex is still
			// recorded.
			try
			{
				//--- get application instanse..........
				HttpApplication objApp =HttpContext.Current.ApplicationInstance;

				string strLogTxt = string.Format(
					strLogX,
					ex.Source, 
					objApp.Request.Form.ToString(), 
					objApp.Request.QueryString.ToString(), 
					ex.TargetSite );

				LogInstance.Error(strLogTxt, ex);
			}
			catch (Exception e)
			{
				LogInstance.Error(e.Message, ex);
			}

		}
			
	}
}
