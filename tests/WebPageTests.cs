/*
 * An xUnit test hosts a small ASP.NET site in a separate application domain, renders Default.aspx
 * through it and checks the returned HTML and log file. TimeoutPage, on load, inserts the client
 * time-out script and logs an exception; SiteHost runs one request through HttpRuntime inside the
 * hosted domain.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Utilities;
using Xunit;

namespace com.quadaro.commons.Tests
{
    /// <summary>
    /// The code behind site/Default.aspx: a page with a ScriptManager.
    /// </summary>
    public class TimeoutPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            WebClientTimeOutHelper.InsertClientTimeOutScript(this, 90, "Login.aspx?expired=1");
            Logger.LogEx(new InvalidOperationException("page failure"));
        }
    }

    /// <summary>
    /// Renders a page of the site in the ASP.NET application domain.
    /// </summary>
    public class SiteHost : MarshalByRefObject
    {
        public string Render(string page, string query)
        {
            StringWriter writer = new StringWriter();
            // The response is written into the writer; the page path is resolved against the
            // host's virtual root "/".
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, writer));
            return writer.ToString();
        }
    }

    /// <summary>
    /// Shares the named xUnit collection, so these tests run serially with its other members.
    /// </summary>
    [Collection(HttpRuntimeLast.NAME)]
    public class WebPageTests
    {
        [Fact]
        public void PageGetsTheClientTimeOutScript()
        {
            string site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site");
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The hosted domain loads assemblies from site/bin, so every DLL is copied there,
            // overwriting earlier copies.
            foreach (string assembly in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(assembly, Path.Combine(site, "bin", Path.GetFileName(assembly)), true);
            }
            // Removes the log of earlier runs, so the assertions see only this request's entries.
            File.Delete(Path.Combine(site, "log.txt"));

            // SiteHost derives from MarshalByRefObject, so the call returns a proxy into the new
            // domain.
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", site);
            string html = host.Render("Default.aspx", "customer=7");

            Assert.Contains("window.location.href = 'Login.aspx?expired=1';", html);
            // The 90 seconds passed on load appear as 90000 milliseconds.
            Assert.Contains("window.setInterval('openTimeoutWindow()', 90000);", html);
            string log = File.ReadAllText(Path.Combine(site, "log.txt"));
            Assert.Contains("ERROR " + typeof(TimeoutPage).FullName, log);
            Assert.Contains("QUERYSTRING: customer=7", log);
        }
    }
}
