using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Common methods dealing with System.String
    /// </summary>
    public class StringFunction
    {

        /// <summary>
        /// Encapsulates each string element in a comma delimited list with single quotes. Used for SELECT IN clauses where you want to pass a string into an IN statement.
        /// For example: s variable equals etc,coa,etcd, the method output would be: 'etc','coa','etcd'
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string AddQuotes(string s)
        {
            // All spaces and quotes are removed first, so values containing them are changed.
            // Example: "a, b" gives 'a','b'.
            s = s.Replace(" ", string.Empty);
            s = s.Replace("'", string.Empty);

            return "'" + s.Replace(",", "','") + "'";
        }

        /// <summary>
        /// Returns the leftmost N characters where N = length. If N > s.Length, s is returned.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Left(string s, int length)
        {
            string returnValue = string.Empty;

            try
            {
                // A negative length throws inside the try and returns empty. So does a null
                // string.
                if (length > s.Length)
                {
                    returnValue = s;
                }
                else
                {
                    returnValue = s.Substring(0, length);
                }

            }
            catch
            {
                returnValue = string.Empty;
            }

            return returnValue;
        }

        /// <summary>
        /// This method returns a string from a position inside a string to the position asked
        /// </summary>
        /// <param name="param"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Mid(string param, int startIndex, int length)
        {
            string returnValue = string.Empty;

            try
            {
                // A startIndex equal to Length gives empty through Substring, and a negative one
                // gives empty through the catch.
                if (startIndex > param.Length)
                {
                    returnValue = "";
                }
                else if ((startIndex + length) > param.Length)
                {
                    returnValue = param.Substring(startIndex, (param.Length - startIndex));
                }
                else
                {
                    returnValue = param.Substring(startIndex, length);
                }
            }
            catch
            {
                returnValue = string.Empty;
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the single quotes on the string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveQuotes(string s)
        {
            return s.Replace("'", string.Empty);
        }


        /// <summary>
        /// Returns the rightmost N characters where N = length.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Right(string param, int length)
        {
            string returnValue = string.Empty;

            try
            {
                // A length greater than the string's length returns empty, not the whole string.
                returnValue = param.Substring(param.Length - length, length);
            }
            catch
            {
                returnValue = string.Empty;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns a string comprised of the number of blank spaces specified.
        /// </summary>
        /// <param name="nCount"></param>
        /// <returns></returns>
        public static string Space(int nCount)
        {
            return new string(' ', nCount);
        }

        /// <summary>
        /// Splits a string into an array, using the specified delimiter. Case sensitive.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sDelimiter"></param>
        /// <param name="nLimit"></param>
        /// <param name="Compare"></param>
        /// <returns></returns>
        public static string[] Split(string s, string sDelimiter, int nLimit, CompareMethod Compare)
        {
            // The Compare argument is ignored, so matching is always ordinal and case sensitive.
            ArrayList aResult = new ArrayList();
            int nIndex;

            // Make sure we aren't instructed to split by empty string
            if (sDelimiter == string.Empty)
            {
                sDelimiter = " ";
            }

            while ((nIndex = s.IndexOf(sDelimiter)) >= 0)
            {
                // With nLimit n, at most n items are returned, and the last one keeps the rest of
                // the string, delimiters included.
                if (nLimit > 0 && aResult.Count == nLimit - 1)
                {
                    // We are at the limit -- done with splitting
                    break;
                }
                aResult.Add(s.Substring(0, nIndex));
                s = s.Substring(nIndex + sDelimiter.Length);
            }

            // A trailing delimiter leaves no empty last item, except when the input has no
            // delimiter at all.
            if (aResult.Count == 0 || s.Length > 0)
            {
                // Add last string item to array
                aResult.Add(s);
            }

            return aResult.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Splits a string into an array, using the specified delimiter.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sDelimiter"></param>
        /// <returns></returns>
        public static string[] Split(string s, string sDelimiter)
        {
            // Convert.ToChar throws unless sDelimiter has exactly one character.
            return s.Split(Convert.ToChar(sDelimiter));
        }

        /// <summary>
        /// Splits a string into an array, using the specified delimiter.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sDelimiter"></param>
        /// <returns></returns>
        public static string[] Split(object s, string sDelimiter)
        {
            return s.ToString().Split(Convert.ToChar(sDelimiter));
        }

        public static List<string> Split(string s)
        {
            List<string> list = new List<string>();
            if (s != null && s.Trim().Length > 0)
            {
                // Only the first separator found in this order is used. Example: "a;b,c" gives "a"
                // and "b,c". Items are not trimmed.
                if (s.Contains(";"))
                    list = s.Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                else if (s.Contains('|'))
                    list = s.Split('|').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                else if (s.Contains(','))
                    list = s.Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                else if (s.Contains(":"))
                    list = s.Split(':').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                else
                    list = s.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
            return list;
        }

        public static string RemoveSpecialCharactersAndTrim(string s)
        {
            return RemoveSpecialCharacters(s).Trim();
        }

        public static string RemoveSpecialCharacters(string s)
        {
            // Removes everything except ASCII letters, digits and spaces, so accented letters are
            // lost.
            return Regex.Replace(s.Replace("\\", "").Replace("\"", ""), @"[^0-9a-zA-Z ]+", "");
        }

        /// <summary>
        /// Only valid if less than 128 characters and begins with a letter or underscore
        /// Consists of letters, digits, signs @, #, $, hyphen and underscore _. 
        /// </summary>
        public static bool IsValidDatabaseName(string s)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(s,
             @"^[\p{L}_][\p{L}\p{N}@$#_-]{0,127}$");
        }

        public static string GetStringFromJSON(object o, bool canReturnNull = true)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(o);

            // SerializeObject(null) gives "null". That text becomes null or an empty string
            // depending on canReturnNull.
            if (json == null || json.ToLower() == "null")
            {
                if (canReturnNull)
                    json = null;
                else
                    json = string.Empty;
            }
            return json;
        }
    }
}
