using System;
using System.Text.RegularExpressions;

namespace Dornelor
{
    public class ValidateHelper
    {
        public static bool IsNumber(string str)
        {
            // Accepts "+3", "1." and ".5"; rejects ".", "1e5" and "1,000". \d also matches
            // non-ASCII digits.
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[+-]?(\d+(\.\d*)?|\.\d+)$");
        }

        public static bool IsInt(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[+-]?\d+$");
        }

        public static bool IsDate(string str)
        {
            DateTime date;
            return DateTime.TryParse(str, out date);
        }
    }
}
