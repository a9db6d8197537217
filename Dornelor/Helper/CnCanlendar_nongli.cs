using System;
using System.Globalization;

namespace Dornelor
{
    /// <summary>
    /// 农历
    /// </summary>
    public class CnCanlendar_nongli
    {
        private static readonly ChineseLunisolarCalendar _calendar = new ChineseLunisolarCalendar();
        private const string TianGan = "甲乙丙丁戊己庚辛壬癸";
        private const string DiZhi = "子丑寅卯辰巳午未申酉戌亥";
        private static readonly string[] MonthNames = { "正", "二", "三", "四", "五", "六", "七", "八", "九", "十", "冬", "腊" };
        private static readonly string[] DayNames =
        {
            "初一", "初二", "初三", "初四", "初五", "初六", "初七", "初八", "初九", "初十",
            "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十",
            "廿一", "廿二", "廿三", "廿四", "廿五", "廿六", "廿七", "廿八", "廿九", "三十"
        };

        /// <summary>
        /// 农历日期，如“甲辰年冬月初十”
        /// </summary>
        public static string GetChineseDateTime(DateTime date)
        {
            int year = _calendar.GetYear(date);
            int month = _calendar.GetMonth(date);
            int day = _calendar.GetDayOfMonth(date);
            // In a leap year ChineseLunisolarCalendar numbers months 1–13, and the leap month gets
            // the number after the month it repeats.
            int leapMonth = _calendar.GetLeapMonth(year);
            bool isLeap = leapMonth > 0 && month == leapMonth;
            // Months from the leap month on shift down by one. Example: GetLeapMonth 5 turns month
            // 5 into 闰四月 and month 6 into 五月.
            if (leapMonth > 0 && month >= leapMonth)
            {
                month--;
            }
            int sexagenary = _calendar.GetSexagenaryYear(date);
            // Stem and branch indices are 1-based, hence the -1 into the 0-based strings.
            string ganZhi = TianGan[_calendar.GetCelestialStem(sexagenary) - 1].ToString() + DiZhi[_calendar.GetTerrestrialBranch(sexagenary) - 1];
            return ganZhi + "年" + (isLeap ? "闰" : "") + MonthNames[month - 1] + "月" + DayNames[day - 1];
        }
    }
}
