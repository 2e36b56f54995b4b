/*
 * Static helpers for ASP.NET WebForms pages that wrap the current HttpContext's session,
 * application cache, query string, cookies and redirects, and build on them for login state,
 * per-menu access checks, configuration lookup, report file paths and DevExpress grid event
 * handlers. Most getters read through a cache: they look up a session or cache key, and on a miss
 * load the value from the membership user, the DAL or configuration, then store it under the same
 * key. The user getters cast the session value "UserInfo" to a MembershipUser. When it is absent
 * they return an empty string and, unless told not to, redirect to the login page with a message
 * stored in session. ClearSession and ClearAllCache reset this state, and LTURLExtensions rewrites
 * query parameters on absolute URLs.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.SessionState;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using CYRINO.CORE.DAL;
using CYRINO.CORE.Entities;
using CYRINO.CORE.Utilities;
using System.Collections.Generic;

using System.Web;
using CrystalDecisions.CrystalReports.Engine;
using System.Web.Caching;
using DevExpress.Web;
using DevExpress.Web.ASPxHtmlEditor;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// These methods are Web specific and not for the base LTBLL class
    /// </summary>
    public class LTBaseWebBLL
    {
        /// <summary>
        /// Sets six keys to null rather than removing them; SessionGet treats null as missing, so
        /// the next getter reloads them. UserInfo, UserName and LoggedInUserID are not among these
        /// keys, so GetUserName and GetUserID still return their cached values afterwards.
        /// </summary>
        public static void ClearSession() // Used to logout from the system
        {
            SessionAdd("CompanyID",null);  
            SessionAdd("DefaultCompany", null);  
            SessionAdd("LoggedInCEID",null);  
            SessionAdd("SelectedCEID",null);  
            SessionAdd("MenuEntity",null);      
            SessionAdd("ApplicationTitle", null);  
        }

        /// <summary>
        /// The form name is not used; the call behaves exactly like the parameterless overload.
        /// </summary>
        public static void InitialiseSession(string FormName) // Used to initialise 
        {
            InitialiseSession();
        }
        /// <summary>
        /// Each getter is called only to fill its session cache, and the return values are
        /// discarded. GetUserName and GetUserID redirect to login when no user is in session, so a
        /// page calling this without a login never gets past this point.
        /// </summary>
        public static void InitialiseSession()
        {
            GetApplicationName();
            GetUserName();
            GetUserCompany();
            GetUserID();

            SessionAdd("ApplicationID", GetApplicationID());
            SessionAdd("DefaultCompany", ReadConfig("DefaultCompany"));
        }
        #region Redirection/Login
        /// <summary>
        /// During a DevExpress callback, a plain Response.Redirect cannot be used, so
        /// ASPxWebControl.RedirectOnCallback is used instead.
        /// </summary>
        public static void RedirectToLoginPage(string url, bool isCallback)
        {
            if (isCallback)
                ASPxWebControl.RedirectOnCallback(url);
            else
                HttpContext.Current.Response.Redirect(url);
        }

        /// <summary>
        /// Does nothing when there is no HttpContext, for example when called from a background
        /// thread.
        /// </summary>
        public static void RedirectToLoginWithMessage(string errorMessage, bool endResponse = true, bool isCallback = false, string url = "~/Account/login.aspx")
        {


            if (HttpContext.Current != null)
            {
                // The message is stored first so that the login page can read it after the
                // redirect. The path check compares the last 10 characters in lower case, so
                // "/Account/Login.aspx" gives "login.aspx" and no redirect happens, which keeps
                // the login page from redirecting to itself.
                SessionAdd("SystemErrorMessageText", errorMessage);

                // if we are already on the login page, then do not redirect, stay
                if (StringFunction.Right(HttpContext.Current.Request.Url.AbsolutePath, 10).ToLower() != "login.aspx")
                    try
                    {

                        // With endResponse true, Response.Redirect ends the request by throwing a
                        // ThreadAbortException. The empty catch swallows that exception and any
                        // other redirect error.
                        if (isCallback)
                            ASPxWebControl.RedirectOnCallback(url);
                        else
                            HttpContext.Current.Response.Redirect(url, endResponse);

                    }
                    catch (Exception) { }
            }



        }
        #endregion
        /// <summary>
        /// Meant to be attached to a SqlDataSource command event, so that every command it runs
        /// uses the timeout from BaseDAL instead of the default.
        /// </summary>
        public static void SETDataSourceCommandTimeout(object sender, SqlDataSourceCommandEventArgs e) // Points to Command timeout
        {
            e.Command.CommandTimeout = BaseDAL.GetCommandTimeout();
        }
        public static bool IsHTTPContext()
        {
            if (HttpContext.Current == null)
                return false;

            return true;
        }

        #region User Management

        /// <summary>
        /// Returns an empty string when no user is logged in. Otherwise it returns the
        /// MembershipUser's name, cached in session under "UserName" after the first call. When
        /// redirectToLogin is true, the redirect ends the response, so callers only see the empty
        /// string if that redirect does not happen.
        /// </summary>
        public static string GetUserName(bool redirectToLogin = true) // useful for the asp.net forms authentication
        {
            string sUserName = string.Empty;
            object objLoggedInUser = SessionGet("UserInfo");

            if (objLoggedInUser == null)
            {
                if (redirectToLogin)
                    RedirectToLoginWithMessage("Access Denied. User not logged in.", true);
            }
            else
            {
                sUserName = SessionGetString("UserName");

                if (sUserName == "")
                {
                    sUserName = ((MembershipUser)objLoggedInUser).UserName;
                    SessionAdd("UserName", sUserName);
                }
            }
            return sUserName;
        }

        /// <summary>
        /// Returns the membership provider user key as a string, cached under "LoggedInUserID".
        /// </summary>
        public static string GetUserID(bool redirectToLogin = true) // useful for the asp.net forms authentication
        {
            // Same pattern as GetUserName: with no "UserInfo" it returns an empty string and
            // optionally redirects; otherwise it reads the session cache and falls back to the
            // membership key.
            string sUserID = string.Empty;
            object objLoggedInUser = SessionGet("UserInfo");

            if (objLoggedInUser == null)
            {
                if (redirectToLogin)
                    RedirectToLoginWithMessage("Access Denied. User not logged in.", true);
            }
            else
            {
                sUserID = SessionGetString("LoggedInUserID");

                if (sUserID == "")
                {
                    sUserID = ((MembershipUser)objLoggedInUser).ProviderUserKey.ToString();
                    SessionAdd("LoggedInUserID", sUserID);
                }
            }
            return sUserID;
        }

        public static string GetApplicationName()
        {
            return GetAppConfig("ApplicationName");
        }

		/// <summary>
		/// SessionValueIsNull treats an empty string as missing, so a setting whose configured
		/// value is empty is read from configuration again on every call.
		/// </summary>
		public static string GetAppConfig(string flag)
		{
			string flagValue = string.Empty;
			if (SessionValueIsNull(flag))
			{
				flagValue = BaseDAL.ReadConfig(flag);
				SessionAdd(flag, flagValue);
			}
			else
			{
				flagValue = SessionGet(flag).ToString();
			}
			return flagValue;
		}

        // Software licence management
        public static void ValidateLicence()
        {
            // The licence result is cached in session, so the check runs once per session. Any
            // result other than "valid licence" (compared case-insensitively) is passed to the
            // login page as the error text. Because endResponse is false, the current request
            // keeps running after the redirect is issued.
            object objValid = SessionGet("NorvoTixLicenceIsValid");

            if (objValid == null)
            {
                objValid = System2018BLL.ValidateLicenceByUser(GetUserID());
                SessionAdd("NorvoTixLicenceIsValid", objValid);
            }

            if (objValid.ToString().ToLower() != "valid licence")
                RedirectToLoginWithMessage(objValid.ToString(), false);

        }

        /// <summary>
        /// The full access list for the user is loaded once per session under
        /// "UserAccessEntity-&lt;user ID&gt;", and later calls for any menu search that cached
        /// list. If menuCode is missing from it, the method redirects with the response ended, or
        /// returns null when redirectToLogin is false. For example, with cached codes "A" and "B",
        /// a call for "C" with redirectToLogin false gives null. The nested if/else binds to the
        /// inner if.
        /// </summary>
        public static UserAccessEntity GetUserAccessEntity(string menuCode, bool redirectToLogin=true)
        {
            List<UserAccessEntity> ItemList = new List<UserAccessEntity>();

            #region User Access Settings
            // Security stuff

            string sLoggedInUserID = GetUserID();

            // GetUserID returns an empty string only when no user is in session, and it has
            // normally redirected already by then.
            if (sLoggedInUserID == "")
                RedirectToLoginWithMessage("Access Denied. User not logged in.");

            // The user ID is part of the session key, so a different user in the same session
            // would get a separate list.
            string sessionKey = "UserAccessEntity-" + sLoggedInUserID;

            if (SessionGet(sessionKey) == null)
            {
                ItemList = SecurityDAL.GetUserAccess(sLoggedInUserID);
                SessionAdd(sessionKey, ItemList);
            }
            else
                ItemList = (List<UserAccessEntity>)SessionGet(sessionKey);

            if (ItemList.Find(x => x.MenuCode == menuCode) == null)
                if(redirectToLogin)
                    RedirectToLoginWithMessage("Access Denied. User [" + GetUserName() + "] does not have access to menu: [" + menuCode + "]");
                else
                    return null;

            // Also reached when the redirect above is swallowed or skipped on the login page, in
            // which case Find returns null.
            return ItemList.Find(x => x.MenuCode == menuCode);

            #endregion
        }


        /// <summary>
        /// Both a missing entry and an inactive entry redirect to login. The inactive case names
        /// the menu description as well as the code.
        /// </summary>
        public static void CheckUserAccess(string menuCode)
        {
            UserAccessEntity item = GetUserAccessEntity(menuCode);

            if (item == null)
                RedirectToLoginWithMessage("Access Denied. User [" + GetUserName() + "] does not have access to menu: [" + menuCode + "]");
            else
               if (!item.Active)
                RedirectToLoginWithMessage("Access Denied. User [" + GetUserName() + "] does not have access to menu: [" + item.MenuDescription + "(" + item.MenuCode + ")]");

        }
        /// <summary>
        /// Only an entry that is present and has AllowEdit false causes a redirect here.
        /// </summary>
        public static void CheckUserEditAccess(string menuCode)
        {
            UserAccessEntity item = GetUserAccessEntity(menuCode);

            if(item == null)
                return; // to get this to work with _Layout.aspx

            if (!item.AllowEdit)
                RedirectToLoginWithMessage("Access Denied. User [" + GetUserName() + "] does not have access to EDIT. Menu: [" + item.MenuDescription + "(" + item.MenuCode + ")]");
        }

        /// <summary>
        /// Returns false for a missing or inactive entry. With redirectToLogin true, a missing
        /// entry redirects before false is returned.
        /// </summary>
        public static bool UserHasAccessToMenu(string menuCode, bool redirectToLogin = true)
        {
            UserAccessEntity item = GetUserAccessEntity(menuCode, redirectToLogin);

            if (item == null)
                return false;

            return item.Active;

        }
        #endregion

        public static string GetCompanyCode(bool redirectToLogin = true)
		{
			return GetUserCompany(redirectToLogin);
		}

		/// <summary>
		/// With no logged-in user, the company comes from the DefaultCompany setting and is not
		/// cached. Otherwise it is cached in session under "CompanyID" after one lookup in
		/// LT_SYS_User_vw. The user ID is embedded in the SQL with single quotes doubled, so "a'b"
		/// is sent as 'a''b'. ClearSession resets CompanyID, so the next call queries the view
		/// again.
		/// </summary>
		public static string GetUserCompany(bool redirectToLogin = true) // useful for the asp.net forms authentication
        {
            string sResult = string.Empty;
            string sLoggedInUserID = GetUserID(redirectToLogin);

            if (sLoggedInUserID.Trim().Length == 0)
                sResult = AppConfig.ReadConfig("DefaultCompany");
            else
            {
                sResult = SessionGetString("CompanyID");

                if (sResult == "")
                {
                    sResult = UtilityDAL.ExecuteSQLStringCommand("Select DefaultCompanyID as result from LT_SYS_User_vw where ID = '" + sLoggedInUserID.Replace("'", "''") + "'");
                    SessionAdd("CompanyID", sResult);
                }
            }

            return sResult;
        }

        /// <summary>
        /// True when there is no context, no session, no value, or a value whose ToString is an
        /// empty string.
        /// </summary>
        public static bool SessionValueIsNull(string tagName)
        {
            if (HttpContext.Current == null ||
                HttpContext.Current.Session == null ||
                HttpContext.Current.Session[tagName] == null)
                return true;
            
            if (HttpContext.Current.Session[tagName].ToString() == "")
                return true;
         
            return false;
        }
        /// <summary>
        /// Silently does nothing outside a request or session. Session.Add overwrites an existing
        /// key, and storing null makes SessionGet report the key as missing.
        /// </summary>
        public static void SessionAdd(string tagName, object value)
        {
            if (HttpContext.Current != null &&
                HttpContext.Current.Session != null)
                HttpContext.Current.Session.Add(tagName, value);

        }
        public static object SessionGet(string tagName)
        {
            if (SessionIsValid() && HttpContext.Current.Session[tagName] != null)
                return HttpContext.Current.Session[tagName];
            else
                return null;
        }

        public static bool SessionIsValid()
        {
            if (HttpContext.Current == null ||
                HttpContext.Current.Session == null)
                return false;

            return true;     
 
        }
        /// <summary>
        /// Turns a missing or null session value into an empty string.
        /// </summary>
        public static string SessionGetString(string key)
        {
            string sResult;
            if (SessionGet(key) != null)
                sResult = SessionGet(key).ToString();
            else
                sResult = string.Empty;

            return sResult;
        }

        #region String Methods GetParameter/QueryString with types
        /// <summary>
        /// GetQueryString returns an empty string, not null, for a missing key, so the empty check
        /// below is what supplies Guid.Empty: "?id=" and no id both give Guid.Empty. A value that
        /// is not a GUID makes Guid.Parse throw a FormatException.
        /// </summary>
        public static Guid GetQuerystringAsEmptyGUID(string key)
        {
            string sResult = string.Empty;

            if (GetQueryString(key) != null)
                sResult = GetQueryString(key).ToString();
            else
                sResult = Guid.Empty.ToString();

            if (sResult == string.Empty)
                sResult = Guid.Empty.ToString();

            return Guid.Parse(sResult);
        }

        /// <summary>
        /// Same as above, but a missing or empty key gives a new random GUID on every call, so two
        /// calls can return different values.
        /// </summary>
        public static Guid GetQuerystringAsNewGUID(string key)
        {
            string sResult = string.Empty;

            if (GetQueryString(key) != null)
                sResult = GetQueryString(key).ToString();
            else
                sResult = Guid.NewGuid().ToString();

            if (sResult == string.Empty)
                sResult = Guid.NewGuid().ToString();

            return Guid.Parse(sResult);
        }

        /// <summary>
        /// Needs HttpContext.Current and returns an empty string when the key is absent.
        /// </summary>
        public static string GetQueryString(string key)
        {
            string sResult;
            if (HttpContext.Current.Request.QueryString[key] != null)
                sResult = HttpContext.Current.Request.QueryString[key].ToString();
            else
                sResult = string.Empty;

            return sResult;

        }
	    /// <summary>
	    /// The first non-empty value wins: the sender grid's master row field named key, then the
	    /// query string or session value for key, then the "ModuleName" query string or session
	    /// value. With no sender, the grid step is skipped.
	    /// </summary>
	    public static string GetQueryStringKeyOrMasterRowKey(string key, object sender = null)
	    {
		    string sResult = string.Empty;

			if (sender != null)
				sResult = GetMasterRowKeyValue(sender, key);

		    if (sResult == string.Empty)
			    sResult = GetQueryStringOrSessionValue(key);

		    if (sResult == string.Empty)
			    sResult = GetQueryStringOrSessionValue("ModuleName");

		    return sResult;

	    }

        /// <summary>
        /// The query string takes precedence over session. A key present but empty in the query
        /// string, such as "?k=", gives an empty string without consulting session.
        /// </summary>
        public static string GetQueryStringOrSessionValue(string key)
        {
            string sResult = string.Empty;

            if (HttpContext.Current.Request.QueryString[key] != null)
                sResult = HttpContext.Current.Request.QueryString[key].ToString();
            else if (SessionGet(key) != null)
                sResult = SessionGet(key).ToString();

            return sResult;

        }
        /// <summary>
        /// When sender is not an ASPxGridView, grid is null, the call throws inside the try, and
        /// the result is an empty string. The same happens for any other failure, and when the
        /// master value is null.
        /// </summary>
        public static string GetMasterRowKeyValue(object sender, string key = null)
        {
            var grid = sender as ASPxGridView;
            // The master key value can be obtained by several ways:

            if (!string.IsNullOrEmpty(key))
            {
                try
                {
                    var fieldValue = grid.GetMasterRowFieldValues(key);
                    if (fieldValue != null) return fieldValue.ToString();
                }
                catch (Exception ex)
                {
                }
            }
            // the GetMasterRowKeyValue method retrieves the key value for the master record. this method doesn't require the master grid name.
            else
            {
                try
                {
                    var keyValue = grid.GetMasterRowKeyValue();
                    if (keyValue != null) return keyValue.ToString();
                }
                catch (Exception ex)
                {
                }
            }

            return string.Empty;
        }

        #endregion

        #region Cache Methods

        /// <summary>
        /// Insert replaces any entry with the same key. With no expiry, an entry stays until
        /// ClearAllCache removes it or the cache evicts it.
        /// </summary>
        public static void SaveToCache(string sKey, string sValue)
        {
            // Error message for debugging purposes
            if (sValue.Length > 3 && sValue.Substring(0, 3) == "***")
                return;

            // sKey could be like CompanyID-UserID-Flag
            HttpContext.Current.Cache.Insert(sKey, sValue, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration);
        }
        #endregion
        
        public static void HtmlEditor_HtmlCorrecting(object sender, HtmlCorrectingEventArgs e)
        {
        }
        /// <summary>
        /// Removes every application cache entry for all users, not only the current one. It then
        /// clears and abandons the session and signs out of forms authentication. Any exception is
        /// swallowed, so a failure part way through leaves the remaining steps undone.
        /// </summary>
        public static void ClearAllCache()
        {
            try
            {

                if (HttpContext.Current != null)
                {
                    //Enumerate the cache and remove everything
                    foreach (System.Collections.DictionaryEntry cacheEntry in HttpContext.Current.Cache)
                    {
                        HttpContext.Current.Cache.Remove((string)cacheEntry.Key);
                    }

                    //Destroy the SESSION for old site
                    HttpContext.Current.Session.Clear();
                    HttpContext.Current.Session.Abandon();
                    FormsAuthentication.SignOut();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #region Cookie Access

        /// <summary>
        /// Method to save cookies
        /// </summary>
        /// <param name="_key">Key value to store in the cookie</param>
        /// <param name="_value">Value entered for the key</param>
        /// <param name="_expiresInDays">How many days the cookie should be alive</param>
        /// 
        public static void SaveCookie(string _key, string _value, int _expiresInDays)
        {

            // The expiry is now plus _expiresInDays. A negative number gives a past date, which
            // makes the browser drop the cookie. Any error, including a failure to encrypt, is
            // swallowed and no cookie is written.
            try
            {
                var obj = new CookieEntity
                {
                    Value = _value,
                    ExpiryDate = DateTime.Now.AddDays(_expiresInDays)
                };

                // The cookie holds an encrypted JSON CookieEntity, not the raw value. GetCookie
                // decrypts it and returns the value.
                HttpCookie cookie = new HttpCookie(_key, CryptorEngineBLL.Encrypt(JsonConvert.SerializeObject(obj)));
                cookie.Expires = obj.ExpiryDate;

                // Add is used when the browser did not send this cookie, and Set when it did, so a
                // response carries one cookie per key.
                if (HttpContext.Current.Request.Cookies[_key] == null)
                    HttpContext.Current.Response.Cookies.Add(cookie);
                else
                    HttpContext.Current.Response.Cookies.Set(cookie);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Gets the value of a key 
        /// </summary>
        /// <param name="_key">Name of the key</param>
        /// <returns></returns>
        /// 
        public static string GetCookie(string _key)
        {
            // Returns an empty string when the cookie is absent. A value that fails to decrypt or
            // deserialize throws to the caller. The ExpiryDate inside the payload is not checked
            // here, only the browser's own expiry.
            HttpCookie cookie = HttpContext.Current.Request.Cookies[_key];

            if (cookie != null)
                return JsonConvert.DeserializeObject<CookieEntity>(CryptorEngineBLL.Decrypt(cookie.Value)).Value;

            return "";
        }


        #endregion

        /// <summary>
        /// Logs first, because the redirect that follows ends the response.
        /// </summary>
        public static void LogMessageAndLogOut(Exception ex)
        {
	        BaseDAL.LogMessage(ex);

            RedirectToLoginWithMessage("An error has occurred in the system, Please contact your systems Administrator. Error message: " + ex.Message);

        }

        public static void LogMessage(Exception ex)
        {
            // This is the message of the ThreadAbortException thrown by Response.Redirect with
            // endResponse true, so normal redirects are not logged as errors.
            if (ex.Message == "Thread was being aborted.")
                return;

			BaseDAL.LogMessage(ex);

        }

        public static void LogMessage(string sMsg, string sModule, string sStatus)
        {
			BaseDAL.LogMessage(sMsg, sModule, sStatus, null, null, null);
        }
        #region login and reporting specific methods for forms

        #region Report Methods

        /// <summary>
        /// Adds the current user name to the call. GetUserName may redirect to login when no user
        /// is in session.
        /// </summary>
        public static ReportDocument SetParameterValues(ReportDocument report, ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            try
            {
                string sUserName = GetUserName();
                return ReporterBLL.SetParameterValues(report, rpt, rpv, sUserName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void SetReportConnection(ReportDocument report)
        {                    
            ReporterBLL.SetReportConnection(report);
        }

        #endregion
        #endregion
        public static string GetLocalisation(string sFlag)
        {
            return GetDBConfigurationValue(sFlag);
        }


        /// <summary>
        /// Returns the instructions of the first cached menu item whose ModuleName equals the
        /// "ModuleName" query value. It returns an empty string when the menu list is not in
        /// session or no item matches.
        /// </summary>
        public static string GetMenuInstructions()
        {
            string sResult = string.Empty;

            if (SessionGet("MenuEntity") != null)
            {
                List<NavBarMenuEntity> aList = (List<NavBarMenuEntity>)SessionGet("MenuEntity");
                string moduleName = GetQueryString("ModuleName");
                NavBarMenuEntity item = aList.Find(x => x.ModuleName == moduleName);

                if (item != null)
                    sResult = item.MenuInstructions;
            }

            return sResult;

        }

		/// <summary>
		/// Cached per company, user and key, for example "ACME-{user ID}-Flag", in the application
		/// cache without expiry. Changes in the database show only after ClearAllCache.
		/// </summary>
		public static string GetDBConfigurationValue(string skey)
		{
			string sResult = string.Empty;
			// Company and user ID are read through their session caches; each may redirect to
			// login when no user is present.
			string sCompany = GetUserCompany();
			string sUserID = GetUserID();
			string sKeyCache = sCompany + "-" + sUserID + "-" + skey;

			Object objCachedValue = HttpContext.Current.Cache[sKeyCache];

			// SaveToCache skips values starting with "***", so such a result is fetched from the
			// database again on every call instead of being served from the cache.
			if (objCachedValue == null)
			{
				sResult = GetDBConfigurationValue(sCompany, skey, GetApplicationName(), sUserID);
				SaveToCache(sKeyCache, sResult);
			}
			else
			{
				sResult = objCachedValue.ToString();
			}
			return sResult;
		}

		/// <summary>
		/// Reads straight from the database with no caching. Errors are logged here and then thrown
		/// again to the caller.
		/// </summary>
		public static string GetDBConfigurationValue(string sCompany, string sFlag, string sApplication, string sUserID = null)
		{
			string sResult = string.Empty;
			try
			{
				sResult = ConfigurationDAL.GetConfigurationRuleValue(sApplication, sCompany, sFlag, true, sUserID);
			}
			catch (Exception ex)
			{
				BaseDAL.LogMessage(ex);
				throw ex;
			}
			return sResult;
		}

        /// <summary>
        /// The ID of the membership provider's application is read from aspnet_Applications, with a
        /// null name treated as empty and single quotes doubled. It is cached in session under
        /// "ApplicationId". On a database error, the error is logged, an empty string is returned,
        /// and nothing is cached, so the next call tries again.
        /// </summary>
        public static string GetApplicationID()
        {
            string sResult = string.Empty;

            try
            {
                Object objApplicationID = SessionGet("ApplicationId");

                if (objApplicationID == null)
                {
                    LinkMembershipProvider link = (LinkMembershipProvider)LinkMembershipProvider.GetMembership();
                    sResult = UtilityDAL.ExecuteSQLStringCommand(String.Format("SELECT ApplicationId as result FROM aspnet_Applications WHERE ApplicationName='{0}'", (link.ApplicationName ?? string.Empty).Replace("'", "''")));
                    SessionAdd("ApplicationId", sResult);
                }
                else
                    sResult = objApplicationID.ToString();

            }
            catch (Exception ex)
            {
                BaseDAL.LogMessage(ex);
            }

            return sResult;
        }

        /// <summary>
        /// Like GetAppConfig, but a whitespace-only cached value also counts as missing, because of
        /// the Trim, and causes the setting to be read again.
        /// </summary>
        public static string GetApplicationConfigurationValue(string sAppConfigName)
        {
            string sResult = string.Empty;

            if (SessionGet(sAppConfigName) != null)
            {
                sResult = SessionGet(sAppConfigName).ToString();

                if (sResult.Trim() == "")
                {
                    sResult = BaseDAL.ReadConfig(sAppConfigName);
                    SessionAdd(sAppConfigName, sResult);
                }
            }
            else
            {
                sResult = BaseDAL.ReadConfig(sAppConfigName);
                SessionAdd(sAppConfigName, sResult);
            }

            return sResult;
        }


        public static string ReadConfig(string key)
        {
            return BaseDAL.ReadConfig(key);
        }

        /// <summary>
        /// Stores the master row key of a detail grid in session for its data source to read. The
        /// Level variants write to separate keys, MasterID_Level1 to MasterID_Level3, so nested
        /// detail grids at different depths do not overwrite each other's key. A grid with no
        /// master key leaves the previous value in place.
        /// </summary>
        public static void GridView_BeforePerformDataSelect(object sender, EventArgs e)
        {

            ASPxGridView aGridView = sender as ASPxGridView;

            if (aGridView != null)
            {
                object oMaster = aGridView.GetMasterRowKeyValue();
                if (oMaster != null)
                    SessionAdd("MasterID", oMaster.ToString());
            }
        }
        public static void GridView_BeforePerformDataSelect_Level1(object sender, EventArgs e)
        {

            ASPxGridView aGridView = sender as ASPxGridView;

            if (aGridView != null)
            {
                object oMaster = aGridView.GetMasterRowKeyValue();
                if (oMaster != null)
                    SessionAdd("MasterID_Level1", oMaster.ToString());
            }
        }

        public static void GridView_BeforePerformDataSelect_Level2(object sender, EventArgs e)
        {

            ASPxGridView aGridView = sender as ASPxGridView;

            if (aGridView != null)
            {
                object oMaster = aGridView.GetMasterRowKeyValue();
                if (oMaster != null)
                    SessionAdd("MasterID_Level2", oMaster.ToString());
            }
        }

        public static void GridView_BeforePerformDataSelect_Level3(object sender, EventArgs e)
        {

            ASPxGridView aGridView = sender as ASPxGridView;

            if (aGridView != null)
            {
                object oMaster = aGridView.GetMasterRowKeyValue();
                if (oMaster != null)
                    SessionAdd("MasterID_Level3", oMaster.ToString());
            }
        }


        /// <summary>
        /// This handler and the ones below pass straight through to LTDevExpressBLL, so pages can
        /// wire events to this class.
        /// </summary>
        public static void GridView_DataBound(object sender, EventArgs e)
        {
            LTDevExpressBLL.ApplyGridviewFormatting(sender);
        }
		public static void GridView_AfterPerformCallback(Object sender, ASPxGridViewAfterPerformCallbackEventArgs e)
		{
			LTDevExpressBLL.ApplyGridviewFormatting(sender);
		}
		public static void GridView_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
        {
            LTDevExpressBLL.GridView_CommandButtonInitialize(sender, e);
        }
        public static void GridView_HtmlRowPrepared(object sender, ASPxGridViewTableRowEventArgs e)
        {
            LTDevExpressBLL.GridView_HtmlRowPrepared(sender, e);
        }

        public static void GridView_CellEditorInitialize(object sender, ASPxGridViewEditorEventArgs e)
        {
            LTDevExpressBLL.GridView_CellEditorInitialize(sender, e);
        }
        public static void GridView_FormatAutoGenerateColumns(object sender, EventArgs e)
        {
            LTDevExpressBLL.GridView_FormatAutoGenerateColumns(sender, e);
        }

        /// <summary>
        /// A sender that is not an ASPxGridView is passed on as null.
        /// </summary>
        public static void GridView_Load(object sender, EventArgs e, bool encodeHTML = true)
        {
            LTDevExpressBLL.GridView_Load(sender as ASPxGridView, encodeHTML);
        }
        public static string GetReportNameWithPath(ReporterEntity rpt)
        {
            return (String.Format("{0}\\{1}", GetReportPath(), rpt.Reportname));
        }

        public static string GetPDFFileNameWithTempPath(string fileName)
        {
            return (String.Format("{0}\\{1}", GetTempFilePath(), fileName));
        }

        public static string GetPDFFileName(ReporterEntity rpt, ReportParameterValuesEntity rpv)
        {
            return GetPDFFileName(rpt, rpv, "Admin");
        }

        /// <summary>
        /// The timestamp has millisecond precision, so repeated calls give distinct names. For
        /// report "Invoice.rpt" and user "Admin", the result is
        /// "Invoice-Admin-&lt;timestamp&gt;.pdf" once ".rpt" is removed. With attachment
        /// description "Statement", it is "Invoice-Statement-Admin&lt;timestamp&gt;.pdf".
        /// </summary>
        public static string GetPDFFileName(ReporterEntity rpt, ReportParameterValuesEntity rpv, string userName)
        {
            string sPDFFileName = string.Empty;
            string sDateTimeNow = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            if (rpv.AttachmentValues == null)
            {
                sPDFFileName = string.Format("{0}-{1}-{2}.pdf", rpt.Reportname, userName, sDateTimeNow);
            }
            else
            {
                // An empty description is replaced by the report description on the passed-in rpv
                // itself, so the caller sees the change.
                if (rpv.AttachmentValues.AttachmentFileDescription == "")
                    rpv.AttachmentValues.AttachmentFileDescription = rpt.Description;

                sPDFFileName = string.Format("{0}-{1}-{2}{3}.pdf", rpt.Reportname, rpv.AttachmentValues.AttachmentFileDescription, userName, sDateTimeNow);
            }

            // .rpt is in the middle so need to make sure it is removed...happens from the email service because of the attachment being saved first
            return sPDFFileName.Replace(".rpt", string.Empty);

        }


        public static string GetReportPath()
        {
            // ReportPath is appended directly to the mapped folder, so any separator must be part
            // of the configured value.
            return HttpContext.Current.Server.MapPath(GetApplicationConfigurationValue("ServerMapPathMethod")) + GetApplicationConfigurationValue("ReportPath");
        }
        public static string GetTempFilePath()
        {
            return GetPath("~/App_Data/Attachments");
        }

        public static string GetAttachmentFilePath()
        {
            return GetPath("~/App_Data/Attachments");
        }

        /// <summary>
        /// Maps a virtual path to a physical one. If the first MapPath throws, one more attempt is
        /// made whose exception is not caught.
        /// </summary>
        private static string GetPath(string path)
        {
            string result = string.Empty;

            try
            {
                result = HttpContext.Current.Server.MapPath(path);

                if (result == null || result.Length == 0)
                    result = HttpContext.Current.Server.MapPath(path);

            }
            catch (Exception ex)
            {
                result = HttpContext.Current.Server.MapPath(path);
            }

            return result;
        }
        /// <summary>
        /// Throws InvalidCastException when sender is not an ASPxButton.
        /// </summary>
        public static void ASPXButton_ClientEnable(object sender, bool enabled = true)
        {
			((ASPxButton)sender).ClientEnabled = enabled;
        }

    }

    public static class LTURLExtensions
    {
        /// <summary>
        /// new Uri requires an absolute URL, so a relative one such as "page.aspx?a=1" throws a
        /// UriFormatException.
        /// </summary>
        public static string SetUrlParameter(this string url, string paramName, string value)
        {
            return new Uri(url).SetParameter(paramName, value).ToString();
        }

        public static Uri SetParameter(this Uri url, string paramName, string value)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            query[paramName] = value;
            return new Uri(url.AbsoluteUriExcludingQuery() + "?" + query.ToString() + url.Fragment);
        }

        public static string AbsoluteUriExcludingQuery(this Uri url)
        {
            // GetLeftPart(UriPartial.Path) keeps the scheme, authority and path and drops the
            // query and fragment.
            return url.GetLeftPart(UriPartial.Path);
        }
    }
}
