// Stand-in for DevExpress.Utils (DefaultBoolean), DevExpress.Data.Extensions (FindIndex) and
// DevExpress.Spreadsheet (imported only; this file just makes the namespace exist).
using System;
using System.Collections.Generic;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}

namespace DevExpress.Data.Extensions
{
    public static class EnumerableExtensions
    {
        // Index of the first item that matches, or -1.
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> match)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (match(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}

namespace DevExpress.Spreadsheet
{
    internal static class Placeholder
    {
    }
}
