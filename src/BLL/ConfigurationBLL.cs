/*
 * The two typed getters both go through GetConfigurationValue, which always passes the
 * stored-procedure flag as true. They then turn its string result into an int or a decimal with
 * LTConversions.
 */
using CYRINO.CORE.DAL;
using CYRINO.CORE.Utilities;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Configuration rule values for the current application, company and user, resolved as
    /// LTBaseWebBLL.GetDBConfigurationValue does.
    /// </summary>
    public class ConfigurationBLL
    {
        public static string GetConfigurationValue(string ruleCode, bool useProcedure = true)
        {
            return ConfigurationDAL.GetConfigurationRuleValue(LTBaseWebBLL.GetApplicationName(), LTBaseWebBLL.GetUserCompany(false), ruleCode, useProcedure, LTBaseWebBLL.GetUserID(false));
        }

        public static int GetConfigurationValueInt32(string ruleCode)
        {
            return LTConversions.ToInt32(GetConfigurationValue(ruleCode));
        }

        public static decimal GetConfigurationValueDecimal(string ruleCode)
        {
            return LTConversions.ToDecimal(GetConfigurationValue(ruleCode));
        }
    }
}
