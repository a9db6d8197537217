/*
 * Converts database values and text into .NET types and into display strings. Most methods catch a
 * failed conversion and return a fallback instead: the nullable variants give null, the
 * WithMinValue and WithOutNull variants give a type's minimum, and the date formatters give an
 * empty string for null, DBNull, DateTime.MinValue and two fixed dates. The DataRow overloads look
 * the column up by name and then apply the same rules as the matching object overload. ToDataTable
 * builds a DataTable from a list by reflection, using GetCoreType and IsNullable to turn Nullable
 * property types into plain column types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;

namespace Dornelor
{
    public class ConvertHelper
    {
        /// <summary>
        /// string 转 int
        /// </summary>
        /// <param name="intStr"></param>
        /// <returns></returns>
        public static int stringToInt(string intStr)
        {
            // An empty string yields 0. Text that fails to parse, including null, makes int.Parse
            // throw and yields int.MinValue, so callers can tell a blank value from bad input;
            // e.g. "" → 0, "12" → 12, "1.5" → int.MinValue.
            if (intStr == "")
            {
                return 0;
            }
            try
            {
                return int.Parse(intStr);
            }
            catch (Exception)
            {
                return int.MinValue;
            }
        }
        /// <summary>
        /// string 转 double
        /// </summary>
        /// <param name="doubleStr"></param>
        /// <returns></returns>
        public static double stringToDouble(string doubleStr)
        {
            // Empty and unparseable input both give 0, so a result of 0 cannot tell a blank field
            // from a real zero or from bad text. Parsing follows the current culture's number
            // format.
            if (doubleStr == "")
            {
                return 0;
            }
            try
            {
                return double.Parse(doubleStr);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// string 转 DateTime
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime stringToDateTime(string dateStr)
        {
            // Any failure, including null or text that is not a date, yields DateTime.MinValue.
            // The getDbValueToShortDate overloads later render that value as an empty string.
            try
            {
                return DateTime.Parse(dateStr);
            }
            catch (Exception)
            {

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 日期转换成的字符器
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string getDbValueToShortDate(DateTime dt)
        {

            // DateTime.MinValue and the two fixed dates compared here all count as "no date" and
            // become "". Any other value is formatted as year-month-day, e.g. 5 March 2020 →
            // "2020-03-05".
            if (dt == DateTime.MinValue || dt.ToString("yyyy-MM-dd") == "1899-12-30" || dt.ToString("yyyy-MM-dd") == "1900-01-01")
            {
                return "";
            }
            return dt.ToString("yyyy-MM-dd");
        }

        public static string getDbValueToShortDate(object dbvalue)
        {
            // null and DBNull both give an empty string. Any other value must be a boxed DateTime,
            // because the cast below throws for anything else, a date string included.
            if (dbvalue == null)
            {
                return string.Empty;
            }
            else if (dbvalue == DBNull.Value)
            {
                return "";
            }
            else
            {
                DateTime dt = (DateTime)dbvalue;
                // Uses the same "no date" rule as the DateTime overload: the two fixed dates and
                // DateTime.MinValue all map to "".
                if (dt.ToString("yyyy-MM-dd") == "1900-01-01" || dt.ToString("yyyy-MM-dd") == "1899-12-30")
                {
                    return "";
                }
                else
                {
                    if (dt == DateTime.MinValue)
                    {
                        return "";
                    }
                    return dt.ToString("yyyy-MM-dd");
                }
            }

        }

        public static string getDbValueToShortDate(object dbvalue, string format)
        {
            // Handles null, DBNull and "no date" the same way as the one-argument overload, but
            // formats a real date with the caller's format string instead of year-month-day.
            if (dbvalue == null)
            {
                return string.Empty;
            }
            else if (dbvalue == DBNull.Value)
            {
                return "";
            }
            else
            {
                DateTime dt = (DateTime)dbvalue;
                if (dt.ToString("yyyy-MM-dd") == "1900-01-01" || dt.ToString("yyyy-MM-dd") == "1899-12-30")
                {
                    return "";
                }
                else
                {
                    if (dt == DateTime.MinValue)
                    {
                        return "";
                    }
                    return dt.ToString(format);
                }
            }

        }

        public static string GetStandardTimeString(object dbvalue)
        {
            // Uses the same empty-value rules as getDbValueToShortDate, but with a 24-hour
            // date-and-time format, e.g. 5 March 2020 14:07:09 → "2020-03-05 14:07:09".
            if (dbvalue == null)
            {
                return string.Empty;
            }
            else if (dbvalue == DBNull.Value)
            {
                return "";
            }
            else
            {
                DateTime dt = (DateTime)dbvalue;
                if (dt.ToString("yyyy-MM-dd") == "1900-01-01" || dt.ToString("yyyy-MM-dd") == "1899-12-30")
                {
                    return "";
                }
                else
                {
                    if (dt == DateTime.MinValue)
                    {
                        return "";
                    }
                    return dt.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

        }

        public static string stringToShortDateString(string dateStr)
        {
            // When parsing fails this returns DateTime.MinValue's short date string rather than
            // "", so the result is never empty. Both branches use the current culture's short date
            // pattern.
            try
            {
                DateTime dt = DateTime.Parse(dateStr);
                return dt.ToShortDateString();
            }
            catch (Exception)
            {

                DateTime dt = DateTime.MinValue;
                return dt.ToShortDateString();
            }
        }

        /// <summary>
        /// 把提醒的时间 进行装换 返回一个字符串
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string Getshorttimestring(object time)
        {
            // Only null yields "". DBNull or any value that is not a DateTime makes the cast
            // throw. Unlike getDbValueToShortDate, this formats DateTime.MinValue and the fixed
            // "no date" values as ordinary dates.
            if (time != null)
            {
                return ((DateTime)time).ToString("yyyy-MM-dd");
            }
            return "";
        }
        /// <summary>
        /// 把DataBase(sql) 数据格式的值转为 int 类型
        /// </summary>
        /// <param name="dbvalue">sql 数据对象</param>
        /// <returns></returns>
        public static int DbValueToInt(object dbvalue)
        {
            // DBNull maps to int.MinValue as a no-value marker. Other values go through
            // Convert.ToInt32, so null gives 0, and a value that cannot be converted throws
            // instead of falling back.
            if (dbvalue == DBNull.Value)
            {
                return int.MinValue;
            }
            return Convert.ToInt32(dbvalue);
        }
        /// <summary>
        /// 把DataBase(sql) 数据格式的值转为 char 类型
        /// </summary>
        /// <param name="dbvalue">sql 数据对象</param>
        /// <returns></returns>
        public static char DbValueToChar(object dbvalue)
        {
            // DBNull maps to the '\0' character. Other values go through Convert.ToChar, which
            // throws for values it cannot convert.
            if (dbvalue == DBNull.Value)
            {
                return '\0';
            }

            return Convert.ToChar(dbvalue);

        }
        /// <summary>
        /// 把字符串转为Html
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string StringToHtml(string text)
        {
            // HTML encoding runs before the replacements, so the inserted &nbsp; and <br /> are
            // not escaped themselves. Only the two-character "\r\n" becomes a break, and a lone
            // "\n" is left as it is; e.g. "a b\r\nc" → "a&nbsp;b<br />c".
            return System.Web.HttpUtility.HtmlEncode(text).Replace(" ", "&nbsp;").Replace("\r\n", "<br />");
        }

        /// <summary>
        /// 将泛型集合类转换成DataTable
        /// </summary>
        /// <typeparam name="T">集合项类型</typeparam>
        /// <param name="items">集合</param>
        /// <returns>数据集(表)</returns>
        public static DataTable ToDataTable<T>(List<T> items)
        {
            //创建表
            var tb = new DataTable(typeof(T).Name);
            //获取所有的属性
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // Adds one column per public instance property, in the order GetProperties returns
            // them. GetCoreType unwraps Nullable<T> into its underlying type, so an int? property
            // becomes an Int32 column.
            foreach (PropertyInfo prop in props)
            {

                Type t = GetCoreType(prop.PropertyType);
                tb.Columns.Add(prop.Name, t);
            }
            // Each row's values array is filled in the same property order used for the columns,
            // so every value lands in its own column. An empty list yields a table with columns
            // and no rows.
            foreach (T item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {

                    values[i] = props[i].GetValue(item, null);
                }
                tb.Rows.Add(values);
            }
            return tb;
        }

        /// <summary>
        /// 确定指定的类型是否可为 null（引用类型或 System.Nullable）
        /// </summary>
        /// <param name="t">类型</param>
        /// <returns></returns>
        public static bool IsNullable(Type t)
        {
            // Returns true for every reference type and for Nullable<T>, and false for other value
            // types, e.g. string → true, int? → true, int → false.
            return !t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
        }
        /// <summary>
        /// 确定指定的类型是否为 System.Nullable，如果为System.Nullable，则返回其基类型
        /// </summary>
        /// <param name="t">类型</param>
        /// <returns></returns>
        public static Type GetCoreType(Type t)
        {
            // Nullable<T> returns T. Reference types, plain value types and null come back
            // unchanged, e.g. int? → int, string → string, int → int.
            if (t != null && IsNullable(t))
            {
                if (!t.IsValueType)
                {
                    return t;
                }
                else
                {
                    return Nullable.GetUnderlyingType(t);
                }
            }
            else
            {
                return t;
            }
        }

        public static int? ConvertToInt(DataRow dr, string colname)
        {
            return ConvertToInt(dr[colname]);
        }
        /// <summary>
        /// 转换带null的int
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static int? ConvertToInt(object dataObj)
        {

            // DBNull and text that int.Parse rejects both give null. A null argument also ends as
            // null, because its ToString call throws inside the try. Parsing goes through the
            // value's text, so a boxed 3.0 gives "3" → 3, while 3.5 gives null.
            if (dataObj == DBNull.Value)
            {
                //返回为空
                return null;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回为空
                try
                {
                    return int.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return null;
                }
            }
        }

        /// <summary>
        /// 转换带null的int
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static int ConvertToIntWithMinValue(object dataObj)
        {

            // Here null, not DBNull, is the no-value case, and it gives int.MinValue. DBNull
            // reaches int.Parse as "", fails, and also ends as int.MinValue.
            if (dataObj == null)
            {
                //返回min
                return int.MinValue;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回min
                try
                {
                    return int.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return int.MinValue;
                }
            }
        }



        /// <summary>
        /// 转换带null的int
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static int ConvertToIntWithOutNull(object dataObj)
        {
            // Follows the same rules as ConvertToIntWithMinValue: null, DBNull and unparseable
            // text all give int.MinValue.
            if (dataObj == null)
            {
                //返回min
                return int.MinValue;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回min
                try
                {
                    return int.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return int.MinValue;
                }
            }
        }

        public static double? ConvertToDouble(DataRow dr, string colname)
        {
            return ConvertToDouble(dr[colname]);
        }

        /// <summary>
        /// 转换带null的double
        /// <para>如果为异常的话  返回  -2147483648</para>
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static double ConvertToDoubleWithOutNull(object dataObj)
        {
            // The fallback is int.MinValue widened to double, -2147483648, not the double.MinValue
            // that ConvertToDoubleWithMinValue returns. Callers must test against the marker that
            // matches the method they called.
            if (dataObj == null)
            {
                //返回min
                return int.MinValue;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回min
                try
                {
                    return double.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return int.MinValue;
                }
            }
        }

        /// <summary>
        /// 转换带null的Long
        /// <para>如果为异常的话  返回  long.MinValue</para>
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static Int64 ConvertToLongWithOutNull(object dataObj)
        {
            // null, DBNull (whose text is "") and unparseable text all give long.MinValue.
            if (dataObj == null)
            {
                //返回min
                return long.MinValue;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回min
                try
                {
                    return long.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return long.MinValue;
                }
            }
        }



        /// <summary>
        /// 转换带null的double
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static double ConvertToDoubleWithMinValue(object dataObj)
        {
            // null and any parse failure give double.MinValue. DBNull takes the failure path,
            // because its text is empty.
            if (dataObj == null)
            {
                return double.MinValue;
            }
            else
            {
                // 如果不为空 则尝试转换 出错则返回min
                try
                {
                    return double.Parse(dataObj.ToString());
                }
                catch (Exception)
                {
                    return double.MinValue;
                }
            }
        }

        /// <summary>
        /// 转换带null的double
        /// </summary>
        /// <param name="dataObj"></param>
        /// <returns></returns>
        public static double? ConvertToDouble(object dataObj)
        {
            // DBNull, null (its ToString throws inside the try) and unparseable text all give
            // null. Other values are parsed from their current-culture text.
            if (dataObj == DBNull.Value)
            {
                return null;
            }
            else
            {
                try
                {
                    return double.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return null;
                }
            }
        }


        public static decimal? ConvertToDecimal(object dataObj)
        {
            // Follows the same rules as ConvertToDouble: DBNull, null and text that decimal.Parse
            // rejects give null. A boxed double is converted through its string form.
            if (dataObj == DBNull.Value)
            {
                return null;
            }
            else
            {
                try
                {
                    return decimal.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return null;
                }
            }
        }

        public static decimal ConvertToDecimalWithMinValue(object dataObj)
        {
            // null, DBNull (whose text is empty) and unparseable text all give decimal.MinValue.
            if (dataObj == null)
            {
                return decimal.MinValue;
            }
            else
            {
                try
                {
                    return decimal.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return decimal.MinValue;
                }
            }
        }

        public static string ConvertToString(DataRow dr, string colname)
        {
            return ConvertToString(dr[colname]);
        }
        public static string ConvertToString(object dataObj)
        {
            // null gives string.Empty, and DBNull's own text is also empty, so both missing cases
            // read as "".
            if (dataObj == null)
            {
                return string.Empty;
            }
            else
            {
                return dataObj.ToString();
            }
        }

        public static DateTime? ConvertToDataTime(DataRow dr, string colname)
        {
            // Follows the same rules as the object overload below: DBNull, and text that
            // DateTime.Parse rejects, give null.
            object dataObj = dr[colname];
            if (dataObj == DBNull.Value)
            {
                return null;
            }
            else
            {
                try
                {
                    return DateTime.Parse(dataObj.ToString());
                }
                catch (Exception)
                {

                    return null;
                }
            }
        }

        public static DateTime? ConvertToDataTime(object value)
        {
            // DBNull, null (its ToString throws inside the try) and text that DateTime.Parse
            // rejects give null. A boxed DateTime goes through its default string form and back,
            // which drops fractions of a second.
            if (value == DBNull.Value)
            {
                return null;
            }
            else
            {
                try
                {
                    return DateTime.Parse(value.ToString());
                }
                catch (Exception)
                {

                    return null;
                }
            }
        }

        public static DateTime ConvertToDataTimeWithMinValue(object value)
        {
            // null and failed parses give DateTime.MinValue, which the getDbValueToShortDate
            // overloads then turn into "".
            if (value == null)
            {
                return DateTime.MinValue;
            }
            else
            {
                try
                {
                    return DateTime.Parse(value.ToString());
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }


        public static string ConvertToString(DateTime? date, string ft)
        {
            // A missing value gives string.Empty; otherwise ft is used as the DateTime format
            // string.
            if (!date.HasValue)
            {
                return string.Empty;
            }
            else
            {
                return date.Value.ToString(ft);
            }
        }
    }
}
