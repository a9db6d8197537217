/*
 * Extension methods that turn loosely typed values into numbers and dates. The numeric ones
 * substitute a fixed fallback for null or unparsable input instead of throwing.
 */
using System;

namespace Dornelor
{
    public static class ConvertExt
    {
        /// <summary>
        /// Parses the value's ToString text. Null, or text that is not an integer, gives -1, so
        /// "abc" and "-1" both return -1.
        /// </summary>
        public static int ToInt(this object str)
        {
            if (str == null)
            {
                return -1;
            }
            int r = 0;
            if (int.TryParse(str.ToString(), out r) == false)
            {
                r = -1;
            }
            return r;
        }

        /// <summary>
        /// Unlike ToInt and ToLong, the fallback here is 0 rather than -1.
        /// </summary>
        public static decimal ToDecimal(this object str)
        {
            if (str == null)
            {
                return 0;
            }
            decimal r = 0;
            if (decimal.TryParse(str.ToString(), out r) == false)
            {
                return 0;
            }
            return r;
        }
        public static long ToLong(this object str)
        {
            if (str == null)
            {
                return -1;
            }
            long r = 0;
            if (long.TryParse(str.ToString(), out r) == false)
            {
                r = -1;
            }
            return r;
        }

        public static DateTime ToDateTime(this object datetime)
        {
            if (datetime == null)
            {
                return DateTime.MinValue;
            }
            // Only a boxed DateTime passes; any other non-null type throws InvalidCastException.
            return (DateTime)datetime;

        }
        /// <summary>
        /// A string argument binds to this overload rather than the object one. Blank text gives
        /// DateTime.MinValue, and other text is parsed by Convert.ToDateTime, which throws if it is
        /// not a date.
        /// </summary>
        public static DateTime ToDateTime(this String str)
        {
            if (str == null || string.IsNullOrEmpty(str.Trim()))
            {
                return DateTime.MinValue;
            }
            return Convert.ToDateTime(str);

        }

        public static string ToDateString(this object str, string format)
        {
            return ConvertHelper.getDbValueToShortDate(str, format);
        }







    }
}
