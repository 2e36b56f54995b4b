using System.Collections.Generic;
using CYRINO.CORE.DAL;

namespace CYRINO.CORE.BLL
{
    /// <summary>
    /// Base of the business classes: the logging and reading helpers of BaseDAL plus value checks.
    /// </summary>
    public class BaseBLL : BaseDAL
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrEmpty<T>(ICollection<T> list)
        {
            return list == null || list.Count == 0;
        }
    }
}
