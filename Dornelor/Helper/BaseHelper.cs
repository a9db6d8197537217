/*
 * Turns a date into a Chinese weekday name with a day-number formula, and strips HTML tags from
 * text. CaculateWeekDay depends on CaculateWeekDayINT returning 1 for Monday through 7 for Sunday.
 */
using System.Text.RegularExpressions;
using System;

namespace Dornelor
{
    //小工具
    public class BaseHelper
    {
        //返回日期星期
        public static string CaculateWeekDay(DateTime date)
        {
            int iWeekDay = CaculateWeekDayINT(date);
            string strWeek = "";
            switch (iWeekDay)
            {
                case 1: strWeek = "星期一"; break;
                case 2: strWeek = "星期二"; break;
                case 3: strWeek = "星期三"; break;
                case 4: strWeek = "星期四"; break;
                case 5: strWeek = "星期五"; break;
                case 6: strWeek = "星期六"; break;
                case 7: strWeek = "星期日"; break;
            }
            return strWeek;
        }
        //返回星期几的数字
        public static int CaculateWeekDayINT(DateTime date)
        {
            int year = date.Year;
            int month = date.Month;
            int day = date.Day;
            // January and February count as months 13 and 14 of the previous year, so month 1
            // becomes 13 and the year drops by one before the sum.
            if (month == 1 || month == 2)
            {
                month += 12;
                year--;
            }
            // The sum mod 7 gives 0 for Monday up to 6 for Sunday, and the +1 moves it into the
            // 1-7 range the switch above expects.
            int iWeek = (day + 2 * month + 3 * (month + 1) / 5 + year + year / 4 - year / 100 + year / 400) % 7 + 1;
            return iWeek;
        }
        public static string GetHtmlText(string html)
        {
            //第一部，过滤HTML标记
            html = Regex.Replace(html, "<\\/*[^<>]*>", "", RegexOptions.IgnoreCase);
           
            // Removes CRLF pairs, lone CR, the &nbsp; entity and every ordinary space; a lone LF
            // stays in the text.
            html = html.Replace("\r\n", "").Replace("\r", "").Replace("&nbsp;", "").Replace(" ", "");
            return html;
        }
      
    }
}
