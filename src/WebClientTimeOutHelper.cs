/*
 * Adds a client-side inactivity timer to a page that redirects the browser after a set time
 * without clicks.
 */
using System.Web.UI;
using System.Text;

namespace com.quadaro.commons
{
    public class WebClientTimeOutHelper
    {

        public static void InsertClientTimeOutScript(TemplateControl clientObject, int timeoutInSeconds, string urlRedirectionAfterTimeout)
        {
            // Registered under the fixed key "TimeoutInfoScript" with the control's type, and the
            // final true makes ScriptManager wrap the text in script tags.
            ScriptManager.RegisterStartupScript(clientObject
                                   , clientObject.GetType()
                                   , "TimeoutInfoScript"
                                   , createScriptContent(timeoutInSeconds, urlRedirectionAfterTimeout)
                                   , true);
        }

        private static string createScriptContent(int timeoutInSeconds, string urlRedirectionAfterTimeout)
        {
            StringBuilder scriptContent = new StringBuilder();

            scriptContent.AppendLine("var hTimeoutHandle = null;");
            scriptContent.AppendLine("function stopTimer() { if (hTimeoutHandle != null) { window.clearInterval(hTimeoutHandle); } }");
            scriptContent.AppendLine("function openTimeoutWindow() { window.location.href = '" + urlRedirectionAfterTimeout + "';}");
            // Seconds become milliseconds, so 300 gives 300000; setInterval fires repeatedly, but
            // the first tick already navigates away.
            scriptContent.AppendLine("function startTimer() { stopTimer(); hTimeoutHandle = window.setInterval('openTimeoutWindow()', " + (timeoutInSeconds * 1000).ToString() + ");} ");
            // Uses jQuery's $; each click anywhere in the document clears and restarts the
            // countdown.
            scriptContent.AppendLine("$(document).ready(function() { startTimer(); });  $(document).click(function() { startTimer(); });");

            return scriptContent.ToString();
        }

    }


}
