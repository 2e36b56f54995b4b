// The in-process ASP.NET host the web tests run in: Mono's own runtime, as the web pages have it.
// Once per test process, ApplicationHost.CreateApplicationHost starts it on <temp>/cyrino-web-<pid>,
// a folder holding this test output in bin/ and a web.config made of the test App.config
// (connection strings, app settings, mail settings, ...) plus the web part: LinkMembershipProvider
// as the membership provider, InProc session state, WebHandler for every path, and the app settings
// ServerMapPathMethod and ReportPath (httpRuntime's free-thread minimums are 0, or Mono queues a
// request for later when few pool threads are free). Each Run is one SimpleWorkerRequest through
// HttpRuntime.ProcessRequest on a thread of that domain, so session, cache, MapPath, query string,
// cookies and redirects are the runtime's own.
//
//   var web = new WebHost("jdoe", userId);      // one browser; new WebHost() = nobody logged in
//   string s = web.Run(() => LTBaseWebBLL.GetUserName(), "menu=AB1");   // page "Default.aspx"
//   web.Status, web.Location                    // of the last response, e.g. 302, "/Account/login.aspx"
//
// The action runs inside the request, in the ASP.NET AppDomain, so it is a lambda that captures
// nothing (or a static method): values go in by the query string (LTBaseWebBLL.GetQueryString reads
// them) and come back as the string it returns. Run returns null when the response ended first
// (Response.Redirect ends it), and throws when the action threw. Cookies a response sets, the
// session cookie among them, go with the browser's next request. The cache is the application's,
// shared by every browser of the test run (WebTests calls ClearAllCache, which empties it). With a
// user name, the browser's first request puts a MembershipUser of the configured provider (that
// name, provider user key userId) in session "UserInfo", as the login page does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.SessionState;
using System.Xml.Linq;

namespace CYRINO.CORE.Tests
{
    public class WebHost
    {
        private const string WebPart =
            "<system.web><sessionState mode='InProc' /><httpRuntime minFreeThreads='0' minLocalRequestFreeThreads='0' />" +
            "<membership defaultProvider='LinkMembershipProvider'><providers><clear />" +
            "<add name='LinkMembershipProvider' type='CYRINO.CORE.BLL.LinkMembershipProvider, CYRINO.CORE' connectionStringName='LinkConnection' applicationName='{0}' />" +
            "</providers></membership>" +
            "<httpHandlers><add verb='*' path='*' type='CYRINO.CORE.Tests.WebHandler, CYRINO.CORE.Tests' /></httpHandlers></system.web>";

        private static readonly Lazy<WebRunner> Runner = new Lazy<WebRunner>(Start);
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();
        private string userName;
        private readonly Guid userId;

        public WebHost(string userName = null, Guid userId = default(Guid))
        {
            this.userName = userName;
            this.userId = userId;
        }

        public int Status { get; private set; }
        public string Location { get; private set; }

        public string Run(Func<string> action, string query = "", string page = "Default.aspx")
        {
            string cookie = string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
            string[] r = Runner.Value.Run(page, query, cookie, userName, userId, action);
            userName = null;
            Status = int.Parse(r[0]);
            Location = r[1];
            foreach (string c in r[2].Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string pair = c.Split(';')[0];
                int eq = pair.IndexOf('=');
                cookies[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1);
            }
            if (r[4] != null)
                throw new Exception(r[4]);
            return r[3];
        }

        private static WebRunner Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cyrino-web-" + Process.GetCurrentProcess().Id);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            EventHandler remove = (s, e) => { try { Directory.Delete(dir, true); } catch (Exception) { } };
            AppDomain.CurrentDomain.DomainUnload += remove;
            AppDomain.CurrentDomain.ProcessExit += remove;
            foreach (string f in Directory.GetFiles(bin, "*.dll"))
                File.Copy(f, Path.Combine(dir, "bin", Path.GetFileName(f)), true);

            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XElement settings = config.Root.Element("appSettings");
            string appName = settings.Elements().First(e => (string)e.Attribute("key") == "ApplicationName").Attribute("value").Value;
            settings.Add(Setting("ServerMapPathMethod", "~/App_Data"), Setting("ReportPath", "/Reports"));
            config.Root.Add(XElement.Parse(string.Format(WebPart, appName)));
            config.Save(Path.Combine(dir, "web.config"));
            return (WebRunner)ApplicationHost.CreateApplicationHost(typeof(WebRunner), "/", dir);
        }

        private static XElement Setting(string key, string value)
        {
            return new XElement("add", new XAttribute("key", key), new XAttribute("value", value));
        }
    }

    /// <summary>Lives in the ASP.NET AppDomain and hands each request to the runtime.</summary>
    public class WebRunner : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string[] Run(string page, string query, string cookie, string userName, Guid userId, Func<string> action)
        {
            var wr = new WebWorkerRequest(page, query) { Cookie = cookie, UserName = userName, UserId = userId, Action = action };
            // A thread of this domain: Response.End may abort it, which must not reach the caller's.
            new Thread(() => HttpRuntime.ProcessRequest(wr)).Start();
            if (!wr.Done.WaitOne(TimeSpan.FromMinutes(2)))
                throw new TimeoutException("The ASP.NET runtime did not end the request for " + page);
            return new[] { wr.Status.ToString(), wr.Location, wr.SetCookie, wr.Value, wr.Error };
        }
    }

    public class WebWorkerRequest : SimpleWorkerRequest
    {
        public string Cookie, UserName, Location, SetCookie = "", Value, Error;
        public Guid UserId;
        public Func<string> Action;
        public int Status;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public WebWorkerRequest(string page, string query) : base(page, query, new StringWriter())
        {
        }

        public override string GetKnownRequestHeader(int index)
        {
            return index == HeaderCookie ? Cookie : base.GetKnownRequestHeader(index);
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Status = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderLocation)
                Location = value;
            if (index == HeaderSetCookie)
                SetCookie += value + "\n";
        }

        public override void EndOfRequest()
        {
            Done.Set();
        }
    }

    /// <summary>Handles every path: logs the browser's user in if asked, then runs the action.</summary>
    public class WebHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var wr = (WebWorkerRequest)((IServiceProvider)context).GetService(typeof(HttpWorkerRequest));
            try
            {
                if (wr.UserName != null)
                    context.Session["UserInfo"] = new MembershipUser(Membership.Provider.Name, wr.UserName, wr.UserId, "", "", "",
                        true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now);
                wr.Value = wr.Action();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                wr.Error = ex.ToString();
            }
        }
    }
}
