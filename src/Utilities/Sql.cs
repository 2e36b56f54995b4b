using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Globalization;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Methods commonly used for SQL Server.
    /// </summary>
    public class Sql
    {
        public static bool IsValidGuid(string g)
        {
            Guid outGuid;

            return Guid.TryParse(g, out outGuid);
        }

        /// <summary>
        /// Turns an object into a decimal. Null, DBNull and empty values return decimal.Zero.
        /// </summary>
        /// <param name="obj">The object to turn into a decimal.</param>
        /// <returns></returns>
        public static decimal ToDecimal(object obj)
        {
            // Null, DBNull and empty string all give zero.
            if (obj == null || obj == DBNull.Value) return decimal.Zero;
            if (obj.GetType() == Type.GetType("System.Decimal")) return Convert.ToDecimal(obj);
            string strDecimal = obj.ToString();
            if (strDecimal == string.Empty) return decimal.Zero;
            // NumberStyles.Any uses the current culture, so currency symbols, thousands separators
            // and parentheses are accepted. Any other text throws FormatException.
            return decimal.Parse(strDecimal, NumberStyles.Any);
        }

        /// <summary>
        /// Returns a System.Guid type from an object.
        /// </summary>
        /// <param name="obj">Object to extract Guid from.</param>
        /// <returns>System.Guid</returns>
        public static Guid ToGuid(object obj)
        {
            if (obj == null || obj == DBNull.Value) return Guid.Empty;
            if (obj.GetType() == Type.GetType("System.Guid")) return (Guid)obj;
            string strGuid = obj.ToString();
            
            if (strGuid == string.Empty) return Guid.Empty;

            // XmlConvert accepts only the hyphenated 8-4-4-4-12 form. Other text throws.
            return XmlConvert.ToGuid(strGuid);
        }
    }
}
