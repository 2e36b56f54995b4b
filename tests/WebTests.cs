/*
 * Runs the static helpers of LTBaseWebBLL inside simulated ASP.NET requests through WebHost and
 * checks session, cookie, cache, query-string, path and PDF-name behaviour. Each WebHost keeps
 * session and cookies between its Run calls, so repeated calls act as consecutive requests of one
 * visitor, while a new WebHost is a separate visitor. Run returns the lambda's string and exposes
 * Status and Location of the last response. Users made with SecurityTests.AddUser carry the
 * instance tag so Dispose can remove them.
 */
using System;
using System.Web;
using CYRINO.CORE.BLL;
using CYRINO.CORE.Entities;
using Xunit;
using static CYRINO.CORE.BLL.LTBaseWebBLL;

namespace CYRINO.CORE.Tests
{
    // J7: LTBaseWebBLL's session and navigation calls, run inside requests of the ASP.NET host.
    public class WebTests : IDisposable
    {
        /// <summary>
        /// Eight hex characters of a fresh Guid keep user names, company codes and cache keys from
        /// clashing between tests and runs.
        /// </summary>
        private readonly string tag = "w" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            // xUnit builds a new instance per fact and disposes it afterwards, so each test's rows
            // are removed here.
            SecurityTests.Cleanup(tag);
        }

        [Fact]
        public void LoggedInUserSessionAndCookieLastAcrossRequests()
        {
            Guid id = SecurityTests.AddUser(tag + "u", tag + "C");
            var web = new WebHost(tag + "u", id);
            // The expected "1001" for DefaultCompany shows that the session default is not the
            // user's own company, which GetUserCompany returns.
            string first = web.Run(() =>
            {
                InitialiseSession();
                SessionAdd("Basket", GetQueryString("basket"));
                SaveCookie("Theme", "dark", 1);
                return string.Join("|", GetUserName(), GetUserID(), GetUserCompany(), SessionGet("ApplicationID"), SessionGet("DefaultCompany"));
            }, "basket=b42");
            // ApplicationID must equal whatever Guid the database holds for LinkWeb, so it is read
            // rather than fixed.
            object appId = TestDb.Scalar("SELECT ApplicationId FROM aspnet_Applications WHERE ApplicationName = 'LinkWeb'");
            Assert.Equal(string.Join("|", tag + "u", id, tag + "C", appId, "1001"), first);

            // A second Run on the same host must still see the Basket session value and the Theme
            // cookie written by the first.
            string[] second = web.Run(() => SessionGetString("Basket") + "|" + GetCookie("Theme")).Split('|');
            Assert.Equal("b42", second[0]);
            Assert.Equal("dark", second[1]);
            // SetUrlParameter replaces an existing value, appends a new one with & and keeps the
            // #fragment last; the next line shows a URL without a query gets ? first.
            Assert.Equal("https://h.test/p?a=2&b=x#top", "https://h.test/p?a=1#top".SetUrlParameter("a", "2").SetUrlParameter("b", "x"));
            Assert.Equal("https://shop.test/cart?page=2#top", "https://shop.test/cart#top".SetUrlParameter("page", "2"));
        }

        [Fact]
        public void NotLoggedInRedirectsToLoginWithTheMessage()
        {
            var web = new WebHost();
            // Passing false suppresses the redirect: name and ID come back empty, the company
            // falls back to 1001 and the status stays 200.
            Assert.Equal("||1001", web.Run(() => GetUserName(false) + "|" + GetUserID(false) + "|" + GetUserCompany(false)));
            Assert.Equal(200, web.Status);

            // Without false, an anonymous call answers 302 to the login page.
            web.Run(() => GetUserID());
            Assert.Equal(302, web.Status);
            Assert.Equal("/Account/login.aspx", web.Location);
            // On the login page itself the message is kept but there is no redirect.
            Assert.Equal("Access Denied. User not logged in.", web.Run(() => { GetUserName(); return SessionGetString("SystemErrorMessageText"); }, "", "Account/login.aspx"));
            Assert.Equal(200, web.Status);
        }

        [Fact]
        public void EmptySessionValuesCountAsUnsetAndTheCompanyStaysCachedUntilClearSession()
        {
            Guid id = SecurityTests.AddUser(tag + "u", tag + "A");
            var web = new WebHost(tag + "u", id);
            Assert.Equal(tag + "A", web.Run(() => GetUserCompany()));
            // The user's default company changes in the database between requests.
            TestDb.Execute("UPDATE LT_SYS_User SET DefaultCompanyID = @p1 WHERE ID = @p0", id, tag + "B");
            // The session keeps the cached company A until ClearSession, after which
            // GetUserCompany reloads B.
            Assert.Equal(tag + "A", web.Run(() => GetCompanyCode()));
            Assert.Equal(tag + "B", web.Run(() => { ClearSession(); return GetUserCompany(); }));

            // An empty session string counts as unset and falls back to LinkWeb, but "  " is
            // returned unchanged; an empty UserName is rebuilt from the logged-in user.
            Assert.Equal("LinkWeb|  |LinkWeb|" + tag + "u", web.Run(() =>
            {
                SessionAdd("ApplicationName", "");
                string empty = GetAppConfig("ApplicationName");
                SessionAdd("ApplicationName", "  ");
                string blank = GetAppConfig("ApplicationName");
                SessionAdd("UserName", "");
                return string.Join("|", empty, blank, GetApplicationConfigurationValue("ApplicationName"), GetUserName());
            }));
        }

        [Fact]
        public void CacheIsSharedUntilClearAllCacheWhichAlsoEndsTheSession()
        {
            Guid id = SecurityTests.AddUser(tag + "u", "1001");
            var web = new WebHost(tag + "u", id);
            string query = "k=" + tag;
            // A fresh WebHost reads the first entry, so the cache is application-wide; the entry
            // saved as "***failed" reads back empty.
            web.Run(() => { SaveToCache(GetQueryString("k"), "v1"); SaveToCache(GetQueryString("k") + "e", "***failed"); return ""; }, query);
            Assert.Equal("v1|", new WebHost().Run(() => HttpContext.Current.Cache[GetQueryString("k")] + "|" + HttpContext.Current.Cache[GetQueryString("k") + "e"], query));

            // ClearAllCache empties the cache and also the session and login, shown by three empty
            // parts on the next request.
            web.Run(() => { SessionAdd("Basket", "b1"); ClearAllCache(); return ""; });
            Assert.Equal("||", web.Run(() => HttpContext.Current.Cache[GetQueryString("k")] + "|" + SessionGetString("Basket") + "|" + GetUserName(false), query));
        }

        [Fact]
        public void QueryStringReadersFallBackAsDocumented()
        {
            string id = Guid.NewGuid().ToString();
            string[] r = new WebHost().Run(() =>
            {
                SessionAdd("q", "session");
                SessionAdd("s", "session");
                // Missing or blank keys give Guid.Empty, a missing key gives a new Guid per call,
                // the query beats the session, and a missing row key falls back to ModuleName.
                return string.Join("|", GetQuerystringAsEmptyGUID("none"), GetQuerystringAsEmptyGUID("blank"), GetQuerystringAsEmptyGUID("id"),
                    GetQuerystringAsNewGUID("none") != GetQuerystringAsNewGUID("none"), GetQueryStringOrSessionValue("q"),
                    GetQueryStringOrSessionValue("s"), GetQueryStringKeyOrMasterRowKey("none"), GetQueryStringOrSessionValue("none"));
            }, "id=" + id + "&q=query&blank=&ModuleName=HR").Split('|');
            Assert.Equal(new[] { Guid.Empty.ToString(), Guid.Empty.ToString(), id, "True", "query", "session", "HR", "" }, r);
            // A value that is not a Guid surfaces as an exception naming FormatException.
            Exception e = Assert.ThrowsAny<Exception>(() => new WebHost().Run(() => GetQuerystringAsNewGUID("id").ToString(), "id=xyz"));
            Assert.Contains("FormatException", e.Message);
        }

        [Fact]
        public void PathsMapInsideTheSiteAndPdfNamesCarryReportUserAndTime()
        {
            string[] p = new WebHost().Run(() => string.Join("|", HttpContext.Current.Server.MapPath("~/App_Data"), GetReportPath(),
                GetTempFilePath(), GetAttachmentFilePath(), GetPDFFileNameWithTempPath("a.pdf"))).Split('|');
            // Reports sit under App_Data/Reports; temp and attachment paths share
            // App_Data/Attachments, and the temp PDF name joins with a backslash.
            Assert.Equal(p[0] + "/Reports", p[1]);
            Assert.Equal(p[0] + "/Attachments", p[2]);
            Assert.Equal(p[2], p[3]);
            Assert.Equal(p[2] + "\\a.pdf", p[4]);

            var rpt = new ReporterEntity { Reportname = "Sales.rpt", Description = "Monthly" };
            // Without AttachmentValues the name is the report base, Admin and a 17-digit stamp;
            // with them, the Description and the given user appear, the user directly before the
            // stamp.
            Assert.Matches(@"^Sales-Admin-\d{17}\.pdf$", GetPDFFileName(rpt, new ReportParameterValuesEntity()));
            var rpv = new ReportParameterValuesEntity { AttachmentValues = new AttachmentValueEntity { AttachmentFileDescription = "" } };
            Assert.Matches(@"^Sales-Monthly-ann\d{17}\.pdf$", GetPDFFileName(rpt, rpv, "ann"));
        }
    }
}
