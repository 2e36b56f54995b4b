using System;


namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Methods suitable for conversion from one type to another.
    /// </summary>
    public static class LTConversions
    {
        /// <summary>
        /// Turns a string into a date time. Faster than Convert.ToDateTime (no try/catch statement like-so)
        /// No error is thrown if the date is not a valid date. No rounding is performed on the date whatsoever.
        /// </summary>
        /// <param name="s"></param>
        /// <returns>DateTime if valid date, otherwise returns DateTime.Minvalue</returns>
        public static DateTime ToDateTime(this string s)
        {
            DateTime outDateTime;
            // On failure outDateTime is DateTime.MinValue. Parsing follows the current culture.
            DateTime.TryParse(s, out outDateTime);
            return outDateTime;
        }

        /// <summary>
        /// Converts bool into int
        /// </summary>
        /// <param name="param"></param>
        /// <returns>true = 1 | false = 0</returns>
        public static int BoolToInt(bool param)
        {
            int returnValue = 0;

            try
            {
                if (param)
                {
                    returnValue = 1;
                }
            }
            catch { }

            return returnValue;
        }

        /// <summary>
        /// Returns a bool, used to convert a object back to a bool
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static bool ToBoolean(object param)
        {
            bool returnValue = false;

            try
            {
                returnValue = Convert.ToBoolean(param);
            }
            catch { }

            return returnValue;
        }

        public static bool ToBoolean(this string s)
        {
            bool boolResult = false;
            // Throws on null. The "1" and "0" checks run before the case-insensitive words.
            if (s == "1" || s.ToLower() == "y" || s.ToLower() == "yes" || s.ToLower() == "true")
            {
                boolResult = true;
            }
            else if (s == "0" || s.ToLower() == "n" || s.ToLower() == "no" || s.ToLower() == "false")
            {
                boolResult = false;
            }
            else
            {
                // Only reached for other text. Anything TryParse rejects gives false.
                Boolean.TryParse(s, out boolResult);
            }
            return boolResult;
        }

        /// <summary>
        /// Returns a decimal, used to convert a string to a decimal
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static decimal ToDecimal(this string o)
        {
            decimal returnValue = new decimal();
            try
            {
                // Uses the current culture. Failure leaves zero.
                Decimal.TryParse(o, out returnValue);
            }
            catch
            {

            }

            return returnValue;
        }

        /// <summary>
        /// Returns a decimal, used to convert an object to a decimal
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static decimal ToDecimal(object o)
        {
            decimal returnValue = new decimal();
            try
            {
                if (o != null)
                {
                    Decimal.TryParse(o.ToString(), out returnValue);
                }
            }
            catch
            {

            }

            return returnValue;
        }

        /// <summary>
        /// Returns a double, used to convert an object to a double
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static double ToDouble(object o)
        {
            double returnValue = 0.0;

            try
            {
                if (o != null)
                {
                    double.TryParse(o.ToString(), out returnValue);
                }
            }
            catch
            {

            }

            return returnValue;
        }

        /// <summary>
        /// Returns an Int32, used to convert a string to an int, default 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInt32(this string value)
        {
            int returnValue = 0;
            Int32.TryParse(value, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Returns an Int32, used to convert an object to an int, default 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInt32(object value)
        {
            int returnValue = 0;
            try
            {
                if (value != null)
                {
                    // Decimal text such as "1.5" fails and returns 0.
                    Int32.TryParse(value.ToString(), out returnValue);
                }
            }
            catch (Exception)
            {
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a Guid, used to convert a string to a Guid.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static Guid ToString(string s)
        {

            Guid returnValue;
            Guid.TryParse(s, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Returns a string, used to convert an Object to a string.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToString(object o)
        {
            string returnValue = string.Empty;

            try
            {
                // Null throws here and is caught, so null returns an empty string.
                returnValue = o.ToString();
            }
            catch
            {

            }

            return returnValue;
        }

        /// <summary>
        /// Returns Yes or No based on the bool or false
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToStringYesNo(bool value)
        {
            if (value)
                return "Yes";
            else
                return "No";
        }

        /// <summary>
        /// Returns Y or N based on the bool
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToStringYN(bool value)
        {
            if (value)
                return "Y";
            else
                return "N";
        }

        /// <summary>
        /// Converts Yes no into bool
        /// </summary>
        /// <param name="param"></param>
        /// <returns>If Yes return True, Returns False for Not Yes</returns>
        public static bool YesNoToBoolean(string param)
        {
            bool returnValue = false;

            // Throws on null because Trim runs outside the try.
            string trimmed = param.Trim().ToLower();

            try
            {
                if (trimmed == "yes" || trimmed == "y")
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }
            catch
            {

            }

            return returnValue;
        }

        public static byte[] StringToByteArray(string strValue)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // Characters outside ASCII become '?'.
            return encoding.GetBytes(strValue);
        }
    }
}
