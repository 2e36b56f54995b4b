using System;
using System.Threading;

namespace CYRINO.CORE.Utilities
{
    /// <summary>
    /// Helper methods for common manipulations and operations on System.DateTime.
    /// </summary>
    public class LTDateTime
    {
        /// <summary>
        /// Returns the days in the month of the value passed
        /// </summary>
        /// <returns></returns>    
        public static int DaysInMonth(DateTime value)
        {
            return DateTime.DaysInMonth(value.Year, value.Month);
        }

        /// <summary>
        /// Retrives the first day of the month based on the value passed
        /// </summary>
        /// <returns></returns>
        public static DateTime FirstDayOfMonth(DateTime value)
        {
            return new DateTime(value.Year, value.Month, 1);
        }

        /// <summary>
        /// Retrives the first day of the month with the current year
        /// </summary>
        /// <returns></returns>
        public static DateTime FirstDayOfMonth()
        {
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        }

        /// <summary>
        /// Retrieves the first day of this week
        /// </summary>
        /// <returns></returns>
        public static DateTime FirstDayOfWeek()
        {
            DayOfWeek firstDay = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDayInWeek = DateTime.Today;
            // Adding 7 keeps the result from going negative. Example: Tuesday(2) with a Monday(1)
            // start gives 1, so one day back.
            int daysSinceFirstDay = ((int)firstDayInWeek.DayOfWeek - (int)firstDay + 7) % 7;
            return firstDayInWeek.AddDays(-daysSinceFirstDay);
        }

        /// <summary>
        /// Gets the first day of the year
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime FirstDayOfYear(DateTime value)
        {
            return new DateTime(value.Year, 1, 1);
        }

        public static DateTime FirstDayOfYear(int value)
        {
            return new DateTime(value, 1, 1);
        }

        /// <summary>
        /// Gets the first day of the current year
        /// </summary>
        /// <returns></returns>
        public static DateTime FirstDayOfYear()
        {
            return new DateTime(DateTime.Now.Year, 1, 1);
        }

        /// <summary>
        /// Gets the last day of the year
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime LastDayOfYear(DateTime value)
        {
            // Midnight at the start of 31 December, not the end of the day.
            return new DateTime(value.Year, 12, 31);
        }

        /// <summary>
        /// Gets the last day of the year
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime LastDayOfYear(int value)
        {
            return new DateTime(value, 12, 31);
        }

        /// <summary>
        /// Gets the last day of the current year
        /// </summary>
        /// <returns></returns>
        public static DateTime LastDayOfYear()
        {
            return new DateTime(DateTime.Now.Year, 12, 31);
        }

        /// <summary>
        /// Retrieves the last day of the month based on the value passed
        /// </summary>
        /// <returns></returns>
        public static DateTime LastDayOfMonth(DateTime value)
        {
            return new DateTime(value.Year, value.Month, DaysInMonth(value));
        }

        /// <summary>
        /// Retrieves the last day of the month for the current year
        /// </summary>
        /// <returns></returns>
        public static DateTime LastDayOfMonth()
        {
            // This sets 23:59:59, the end of the day, unlike the midnight of the overload that takes
            // a date.
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DaysInMonth(DateTime.Now),23,59,59);
        }
        
        /// <summary>
        /// Retrieves the last day of this week
        /// </summary>
        /// <returns></returns>
        public static DateTime LastDayOfWeek()
        {
            return FirstDayOfWeek().AddDays(6);
        }

        /// <summary>
        /// Returns the time elapsed since the provided start in minutes from now.
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        public static string GetTimeElapsedInMinutes(DateTime start)
        {
            // Rounds to whole seconds. A start in the future gives a negative count and "< 1 min".
            int secondsElapsed = Convert.ToInt32(DateTime.Now.Subtract(start).TotalSeconds);

            if (secondsElapsed < 60)
            {
                return "< 1 min";
            }

            // Integer division. Example: 119 seconds shows as "1 min".
            return string.Format("{0} min", secondsElapsed / 60);
        }
    }
}
