/*
 * Reads and checks values for ASP.NET pages. The Get methods pull text from a standard TextBox or
 * from DevExpress editors, choosing a branch by the runtime type's simple class name, so a derived
 * control with another class name yields an empty string. The Is methods test objects or strings
 * for dates, numbers, decimals, GUIDs and emptiness, several of them by trying a parse under the
 * current culture and treating failure as false. Round rounds midpoints away from zero.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ServiceModel.Configuration;
using System.Text.RegularExpressions;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Helper utility class. Contains methods helpful to .aspx and .aspx.cs pages
    /// </summary>
    public class LTHelper
    {
        /// <summary>
        /// Returns the text associated with the object this method is called on
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetObjectText(object obj)
        {
            string returnValue = string.Empty;

            if (obj == null)
            {
                // Null gives the text Not Selected, unlike GetValue, which gives an empty string.
                return "Not Selected";
            }

            // Matches the exact runtime class name, so any other control, including a TextBox
            // subclass, falls through and returns empty.
            if (obj.GetType().Name == "TextBox")
            {
                returnValue = ((TextBox)obj).Text;
            }
            // DEVEXPRESS
            else if (obj.GetType().Name == "ASPxComboBox")
            {
                DevExpress.Web.ASPxComboBox aspxCombo = ((DevExpress.Web.ASPxComboBox)obj);
                // With no selection the result is empty; Not Selected is returned only for a null
                // control.
                if (aspxCombo.SelectedItem == null)
                {
                    returnValue = string.Empty;
                }
                else
                {
                    returnValue = aspxCombo.SelectedItem.Text;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the value associated with the object this method is called on
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetObjectValue(object obj)
        {
            string returnValue = string.Empty;

            if (obj == null)
            {
                return "Not Selected";
            }

            if (obj.GetType().Name == "TextBox")
            {
                returnValue = ((TextBox)obj).Text;
            }
            // DEVEXPRESS
            else if (obj.GetType().Name == "ASPxComboBox")
            {
                DevExpress.Web.ASPxComboBox aspxCombo = ((DevExpress.Web.ASPxComboBox)obj);
                if (aspxCombo.SelectedItem == null)
                {
                    returnValue = string.Empty;
                }
                else
                {
                    // Unlike GetObjectText, this returns the item's Value converted to text, not
                    // its displayed Text.
                    returnValue = aspxCombo.SelectedItem.Value.ToString();
                }
            }

            return returnValue;
        }


        public static string GetValue(object obj)
        {
            string returnValue = string.Empty;

            if (obj == null)
            {
                // Here null gives empty, so callers test the result for emptiness rather than
                // comparing it with Not Selected.
                return string.Empty;
            }

            if (obj.GetType().Name == "TextBox")
            {
                returnValue = ((TextBox)obj).Text;
            }
            else if (obj.GetType().Name == "ASPxSpinEdit")
            {
                // Only this method handles spin editors; GetObjectText and GetObjectValue return
                // empty for them.
                returnValue = ((DevExpress.Web.ASPxSpinEdit)obj).Text;
            }
            // DEVEXPRESS
            else if (obj.GetType().Name == "ASPxComboBox")
            {
                DevExpress.Web.ASPxComboBox aspxCombo = ((DevExpress.Web.ASPxComboBox)obj);
                if (aspxCombo.SelectedItem == null)
                {
                    returnValue = string.Empty;
                }
                else
                {
                    returnValue = aspxCombo.SelectedItem.Value.ToString();
                }
            }

            return returnValue;
        }

        public static bool IsDate(object o)
        {
            if (o == null)
            {
                return false;
            }
            // A boxed DateTime counts as a date, and any other non-string type, such as
            // DateTimeOffset, returns false.
            if (o is DateTime)
            {
                return true;
            }
            if (o is String)
            {
                try
                {
                    // Parsed under the current culture, so whether a day-month text is accepted
                    // depends on that culture's date order. A parse failure is swallowed and
                    // yields false.
                    DateTime.Parse(o as string);
                    return true;
                }
                catch
                {

                }
            }
            return false;
        }

        /// <summary>
        /// Validates if the string input is valid decimal value
        /// </summary>
        /// <param name="str">String</param>
        /// <returns>boolean</returns>
        public static bool IsValidDecimal(string str)
        {
            decimal result;
            // Uses the current culture's number format, so the accepted decimal separator follows
            // the running culture.
            return Decimal.TryParse(str, out result);
        }

        public static bool IsNumeric(object o)
        {
            if (o == null || o is DateTime)
            {
                return false;
            }

            // These boxed types return true without parsing. Other numeric types, such as byte,
            // take the parse path below.
            if (o is short || o is int || o is long || o is decimal || o is float || o is double)
            {
                return true;
            }

            try
            {
                if (o is string)
                {
                    double.Parse(o as string);
                }
                else
                {
                    // Any other object is judged by its ToString text parsed as a double, so true
                    // fails because True is not a number, while 1e3 passes. Parse errors are
                    // swallowed.
                    double.Parse(o.ToString());
                }

                return true;
            }
            catch { }

            return false;
        }

        public static bool IsEmpty(object o)
        {
            if (o == null)
            {
                return true;
            }
            // Only null and the zero-length string count as empty. Whitespace such as a single
            // space returns false, and so does DBNull.Value, because it is not a string.
            if (o is string && o.ToString() == "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method to check numeric value using Regular Expression.
        /// </summary>        
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNumeric(string s)
        {
            // Needs one or more ASCII digits and nothing else: 123 passes, while -5, 1.5 and the
            // empty string fail, and null throws ArgumentNullException. A value typed as string
            // binds to this overload rather than the object one, so 1.5 is numeric there but not
            // here.
            Regex r = new Regex("^[0-9]+$");
            return r.IsMatch(s);
        }

        /// <summary>
        /// Validates if the string input is valid GUID
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsValidGuid(string str)
        {
            Guid outGuid;

            // TryParse accepts the standard GUID text layouts, with or without hyphens, braces or
            // parentheses.
            return Guid.TryParse(str, out outGuid);
        }

        /// <summary>
        /// Rounds to the given number of decimal places, midpoints away from zero.
        /// </summary>
        /// <param name="AmountToRound"></param>
        /// <returns></returns>
        public static decimal Round(decimal AmountToRound, int decimalPlaces)
        {
            // Midpoints round away from zero, so 2.345 to two places gives 2.35 and -2.345 gives
            // -2.35, where banker's rounding would give 2.34 and -2.34.
            return decimal.Round(AmountToRound, decimalPlaces, MidpointRounding.AwayFromZero);
        }        
    }    
}
