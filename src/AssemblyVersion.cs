/*
 * Answers version, build and naming questions for the web UI by module code. It combines constants
 * compiled into this class with values read from the licence and upgrade tables and from the
 * configuration rules. Module codes are upper-cased before matching, so the lookups ignore case.
 * The title, patch number, trading name and licence company name are cached in the session under
 * fixed keys, so the first value read in a session is reused for the rest of it, whatever
 * arguments later calls pass. Several reads log failures through BaseDAL and return a default
 * instead of throwing.
 */
using System;
using CYRINO.CORE.DAL;
using CYRINO.CORE.BLL;

namespace CYRINO.CORE
{
    /// <summary>
    /// We want to retrieve the version number specified with Assembly Version
    /// This is for the UI AssemblyVersion
    /// </summary>
    public class AssemblyVersion
    {

        #region Variables
        /// <summary>
        /// Being const, the value is copied into each referencing assembly when that assembly is
        /// compiled, so callers elsewhere see a change only after they are rebuilt. GetUIVersion
        /// returns it for LBO, LTT, POS, HRM, PAY, REP, EBO and LIC.
        /// </summary>
        public const string _EBOVersion = "15.00";
        /// <summary>
        /// Returned by GetUIVersion for ARV only, and subject to the same compile-time copying as
        /// _EBOVersion.
        /// </summary>
        public const string _ARVVersion = "15.00";
        #endregion


        #region Static Variables / Methods


        /// <summary>
        /// Decides the build state by module name
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetBuildType(string module)
        {
            // Stays empty for any code not listed below, so GetApplicationVersion then ends with a
            // bare dot.
            string buildType = string.Empty;

            // A null module throws NullReferenceException here and in GetUIVersion, unlike
            // GetApplicationNameByModule, which maps null to Invalid Module.
            module = module.ToUpper();

            // All GA
            if (module == "LBO" || module == "LTT" || module == "POS" || module == "HRM" || module == "PAY" || module == "REP" || module == "EBO")
            {
                buildType = string.Format("{0}", ApplicationBuildType.GA);
            }
            else if (module == "LIC")
            {
                // This format string has a space after the placeholder, so the LIC build type
                // carries a trailing space into the version string.
                buildType = string.Format("{0} ", ApplicationBuildType.GA);
            }
            else if (module == "ARV")
            {
                buildType = string.Format("{0}", ApplicationBuildType.GA);
            }
            else if (module == "AYW")
            {
                buildType = string.Format("{0}", ApplicationBuildType.GA);
            }
            else if (module == "BRANELINAPI")
            {
                buildType = string.Format("{0}", ApplicationBuildType.GA);
            }

            return buildType;
        }

        /// <summary>
        /// Get the version number by module name
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetUIVersion(string module)
        {
            // Returned unchanged for unrecognised codes, which makes GetMajorVersion return 0 for
            // them.
            string version = "0.0.0.0";
            module = module.ToUpper();

            if (module == "LBO" || module == "LTT" || module == "POS" || module == "HRM" || module == "PAY" || module == "REP" || module == "EBO" || module == "LIC")
            {
                version = AssemblyVersion._EBOVersion;
            }
            else if (module == "ARV")
            {
                version = AssemblyVersion._ARVVersion;
            }

            return version;
        }

        /// <summary>
        /// Gets the application name by module
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetApplicationNameByModule(string module)
        {

            // Module codes are matched upper case, as in GetUIVersion.
            switch (module?.ToUpper())
            {
                case "LBO":
                    return "Contoso Systems - NorvoTix";
                case "EBO":
                    return "Contoso Systems - NorvoTix";
                case "POS":
                    return "Contoso Systems - Point of Sales";
                case "HRM":
                    return "Contoso Systems - Human Resource Management";
                case "PAY":
                    return "Contoso Systems - Payroll";
                case "REP":
                    return "Contoso Systems - Reporter";
                case "LTT":
                    return "Contoso Systems - Database Tools";
                case "LIC":
                    return "Contoso Systems - Licence Portal";
                case "ARV":
                    return "Branelin Portal";
                default:
                    return "Invalid Module";
            }
        }

        /// <summary>
        /// Gets the title of the login page
        /// </summary>
        /// <param name="appliationID"></param>
        /// <returns></returns>
        public static string GetApplicationTitle(string appliationID, string companyID, bool useProcedure = true)
        {
            string title = string.Empty;
            try
            {
                // The session key includes neither the application ID nor the company ID, so once
                // it is set, this title is returned for every later call in the session.
                object cachedTitle = CYRINO.CORE.BLL.LTBaseWebBLL.SessionGet("ApplicationTitle");
                if (cachedTitle == null)
                {
                    string ruleTitle = CYRINO.CORE.DAL.ConfigurationDAL.GetConfigurationRuleValue(appliationID, companyID, "Application.Title", useProcedure);
                    // Fetched before the rule is checked, so the trading name is read and cached
                    // even when a non-empty rule value wins.
                    string tradingName = AssemblyVersion.GetCompanyTradingName(companyID);

                    if (ruleTitle.Length == 0)
                    {
                        title = tradingName;
                    }
                    else
                    {
                        title = ruleTitle;
                    }

                    CYRINO.CORE.BLL.LTBaseWebBLL.SessionAdd("ApplicationTitle", title);
                }
                else
                {
                    title = cachedTitle.ToString();
                }

            }
            catch (Exception ex)
            {
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
                // The application ID is passed as a module code, so the fallback is a display name
                // from GetApplicationNameByModule, or Invalid Module for an unknown ID. Nothing is
                // cached on this path, so the next call tries again.
                title = GetApplicationName(appliationID);
            }

            return title;
        }

        /// <summary>
        /// Gets the application version by module
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetApplicationVersion(string module)
        {
            // Joins UI version, patch number and build type with dots. For module ebo and patch
            // 012 this gives 15.00.012 followed by a dot and the GA build type text.
            return string.Format("{0}.{1}.{2}", GetUIVersion(module), GetPatchNumberFromDB(), AssemblyVersion.GetBuildType(module));
        }

        /// <summary>
        /// Gets the title and version of the webpage
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetApplicationTitleAndVersion(string module)
        {
            // Produces the display name, a colon and a space, then the dotted version from
            // GetApplicationVersion.
            return string.Format("{0}: {1}", AssemblyVersion.GetApplicationName(module), AssemblyVersion.GetApplicationVersion(module));
        }

        /// <summary>
        /// Retrieves the display name of the page
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetApplicationName(string module)
        {
            return GetApplicationNameByModule(module);
        }

        /// <summary>
        /// Return the Major Version by module name.
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static string GetMajorVersion(string module)
        {
            return (GetUIVersion(module).Split('.')[0]);
        }


        /// <summary>
        /// Get the current patch number from db
        /// </summary>
        /// <returns></returns>
        public static string GetPatchNumberFromDB()
        {
            // This default is returned when the query throws, and nothing is cached then, so the
            // next call queries again.
            string patchnumber = "000";

            try
            {
                object cachedPatchNumber = CYRINO.CORE.BLL.LTBaseWebBLL.SessionGet("PatchNumber");
                if (cachedPatchNumber == null)
                {
                    patchnumber = DAL.UtilityDAL.ExecuteSQLStringCommand("Select top(1) PatchNumber as result from LT_SYS_ApplicationLicence");
                    // An empty result is turned into 000 before caching, so later calls in the
                    // session skip the query.
                    if (patchnumber.Length == 0)
                    {
                        patchnumber = "000";
                    }
                    CYRINO.CORE.BLL.LTBaseWebBLL.SessionAdd("PatchNumber", patchnumber);
                }
                else
                {
                    patchnumber = cachedPatchNumber.ToString();
                }

            }
            catch (Exception ex)
            {
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
            }

            return patchnumber;
        }


        /// <summary>
        /// Get the module version from db
        /// </summary>
        /// <returns></returns>
        public static string GetModuleVersionFromDB()
        {
            string version = "0.0.0.0";

            try
            {
                version = DAL.UtilityDAL.ExecuteSQLStringCommand("Select top(1) version as result from LT_SYS_ApplicationLicence ");
            }
            catch (Exception ex)
            {
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
            }

            return version;
        }

        /// <summary>
        /// Compares the module version from UI against database version
        /// </summary>
        /// <returns></returns>
        public static bool ModuleVersionIsValid(string module)
        {
            string UIVersion = GetUIVersion(module);
            string DatabaseVersion = GetModuleVersionFromDB();

            if (UIVersion == DatabaseVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the script file was already applied in the database.
        /// </summary>
        /// <param name="scriptFilename"></param>
        /// <returns></returns>
        public static bool CanApplyScriptFileToDatabase(string scriptFilename)
        {
            #region Query
            // Single quotes in the name are doubled so the name stays inside the SQL literal; a
            // null name is matched as the empty string.
            string sql = string.Format("If Exists(Select 1 from LT_SYS_UpgradeLog where ScriptName = '{0}') ", (scriptFilename ?? string.Empty).Replace("'", "''"))
            + "Select 'no' as result ELSE select 'yes' as result";
            #endregion

            string returnResult = DAL.UtilityDAL.ExecuteSQLStringCommand(sql);

            // Only the exact text no, which the query returns when LT_SYS_UpgradeLog already has a
            // row for the script, gives false. Any other result, including an empty one, gives
            // true.
            if (returnResult == "no")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the Report Footer Note
        /// </summary>
        /// <returns></returns>
        public static string GetReportFooterNotes()
        {
            string footer = string.Empty;

            try
            {
                string sql = "Select TOP(1) dbo.LT_SYS_StringFormat_fx3('({0}.{1}). {2}',Version, PatchNumber, CompanyName) as result from LT_SYS_ApplicationLicence as result";
                // The query result is appended straight after the prefix with no separator. If the
                // query throws, footer stays empty rather than holding the prefix alone.
                footer = "Powered by Contoso Systems" + DAL.UtilityDAL.ExecuteSQLStringCommand(sql);

            }
            catch (Exception ex)
            {
                CYRINO.CORE.DAL.BaseDAL.LogMessage(ex);
            }

            return footer;
        }


        /// <summary>
        /// Returns the trading name of the current company
        /// </summary>
        /// <returns></returns>
        private static string GetCompanyTradingName(string companyID)
        {
            string tradingName = string.Empty;

            // Cached under a key that ignores companyID. Failures are not caught here, so they
            // reach the caller, where GetApplicationTitle switches to its name fallback.
            object cachedTradingName = CYRINO.CORE.BLL.LTBaseWebBLL.SessionGet("CompanyTradingName");
            if (cachedTradingName == null)
            {
                // Single quotes in the ID are doubled before the ID is embedded in the function
                // call, and a null ID is passed as empty.
                tradingName = DAL.UtilityDAL.ExecuteSQLStringCommand("Select dbo.LT_SYS_GetCompanyTradingName_fx('" + (companyID ?? string.Empty).Replace("'", "''") + "') as result ");
                CYRINO.CORE.BLL.LTBaseWebBLL.SessionAdd("CompanyTradingName", tradingName);
            }
            else
            {
                tradingName = cachedTradingName.ToString();
            }

            return tradingName;
        }

        /// <summary>
        /// Returns the Company Name based on the licence
        /// </summary>
        /// <returns></returns>
        public static string GetLicencedCompanyName()
        {
            object licenceCompanyName = CYRINO.CORE.BLL.LTBaseWebBLL.SessionGet("LicenceCompanyName");
            if (licenceCompanyName == null)
            {
                // Reads the licence row whose LicenceGroup is SYS. There is no try/catch here, so
                // a failed query propagates to the caller.
                licenceCompanyName = DAL.UtilityDAL.ExecuteSQLStringCommand("SELECT CompanyName AS result FROM LT_SYS_ApplicationLicence WHERE LicenceGroup = 'SYS'");
                CYRINO.CORE.BLL.LTBaseWebBLL.SessionAdd("LicenceCompanyName", licenceCompanyName);
            }

            return licenceCompanyName.ToString();
        }
        #endregion

    }
}
