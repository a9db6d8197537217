using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace Fdb.Sqlite
{
    /// <summary>
    /// 程序中的SQL按MySQL书写，这里在SQLite上注册用到的MySQL函数，使其按原样执行并得到MySQL的结果
    /// </summary>
    public static class MySqlFunctions
    {
        private static bool _IsRegistered;

        public static void Register()
        {
            if (_IsRegistered)
            {
                return;
            }
            // The flag is set before the loop, so a repeated call does not register twice.
            _IsRegistered = true;
            // Every type in this assembly marked [SqliteFunction] is registered. A new function
            // needs only the attribute.
            foreach (Type type in typeof(MySqlFunctions).Assembly.GetTypes().Where(t => t.IsDefined(typeof(SqliteFunctionAttribute), false)))
            {
                SqliteFunction.RegisterFunction(type);
            }
        }

        /// <summary>
        /// 把数据库中的值读为日期，空或无法识别时为null
        /// </summary>
        internal static DateTime? ToDate(object value)
        {
            DateTime date;
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            // Values that are empty or unreadable as dates give null, so the date functions return
            // NULL for them.
            if (value == null || value == DBNull.Value || !DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return null;
            }
            return date;
        }

        /// <summary>
        /// MySQL的日期格式（%Y %m %d %H %h %i %s ...）转成.NET格式串
        /// </summary>
        internal static string ToNetFormat(string mysqlFormat)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mysqlFormat.Length; i++)
            {
                char c = mysqlFormat[i];
                // Literal characters are protected from being read as .NET specifiers: letters are
                // quoted, everything else is backslash-escaped. A lone trailing "%" stays literal.
                // For example, "%Y-%m-%d" becomes "yyyy\-MM\-dd".
                if (c != '%' || i == mysqlFormat.Length - 1)
                {
                    sb.Append(char.IsLetter(c) ? "'" + c + "'" : "\\" + c);
                    continue;
                }
                switch (mysqlFormat[++i])
                {
                    case 'Y': sb.Append("yyyy"); break;
                    case 'y': sb.Append("yy"); break;
                    case 'm': sb.Append("MM"); break;
                    case 'c': sb.Append("M"); break;
                    case 'd': sb.Append("dd"); break;
                    case 'e': sb.Append("d"); break;
                    case 'H': sb.Append("HH"); break;
                    case 'k': sb.Append("H"); break;
                    case 'h':
                    case 'I': sb.Append("hh"); break;
                    case 'l': sb.Append("h"); break;
                    case 'i': sb.Append("mm"); break;
                    case 's':
                    case 'S': sb.Append("ss"); break;
                    // Six digits means microseconds.
                    case 'f': sb.Append("ffffff"); break;
                    case 'p': sb.Append("tt"); break;
                    // An unknown specifier is written as its letter taken literally. For example,
                    // "%x" gives "\x".
                    default: sb.Append("\\" + mysqlFormat[i]); break;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// YEAR/MONTH/DAY(日期)：取日期的一部分，空为NULL
    /// </summary>
    public abstract class DatePartFunction : SqliteFunction
    {
        protected abstract int Part(DateTime date);

        public override object Invoke(object[] args)
        {
            DateTime? date = MySqlFunctions.ToDate(args[0]);
            return date.HasValue ? (object)Part(date.Value) : DBNull.Value;
        }
    }

    [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class year : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Year; }
    }

    [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class month : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Month; }
    }

    [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class day : DatePartFunction
    {
        protected override int Part(DateTime date) { return date.Day; }
    }

    /// <summary>
    /// DATE_FORMAT(日期, 格式)
    /// </summary>
    [SqliteFunction(Name = "date_format", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class date_format : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            DateTime? date = MySqlFunctions.ToDate(args[0]);
            return date.HasValue ? (object)date.Value.ToString(MySqlFunctions.ToNetFormat(Convert.ToString(args[1])), CultureInfo.InvariantCulture) : DBNull.Value;
        }
    }

    /// <summary>
    /// STR_TO_DATE(文本, 格式)：只有日期部分时得到 yyyy-MM-dd，否则 yyyy-MM-dd HH:mm:ss（与保存的日期文本可直接比较）
    /// </summary>
    [SqliteFunction(Name = "str_to_date", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class str_to_date : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            string format = Convert.ToString(args[1]);
            DateTime date;
            if (!DateTime.TryParseExact(Convert.ToString(args[0]), MySqlFunctions.ToNetFormat(format), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return DBNull.Value;
            }
            // Time letters are looked for in the raw format text, at any position after the first
            // character. The output width decides how the result compares with stored date text.
            bool hasTime = format.IndexOfAny(new[] { 'H', 'h', 'i', 's', 'k', 'l', 'I', 'S' }) > 0;
            return date.ToString(hasTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }

    [SqliteFunction(Name = "char_length", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class char_length : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Counts UTF-16 characters of the value's text.
            return args[0] == null || args[0] == DBNull.Value ? (object)DBNull.Value : Convert.ToString(args[0]).Length;
        }
    }

    /// <summary>
    /// FIND_IN_SET(值, 逗号分隔的列表)：位置从1起，找不到为0
    /// </summary>
    [SqliteFunction(Name = "find_in_set", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class find_in_set : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == DBNull.Value || args[1] == DBNull.Value)
            {
                return DBNull.Value;
            }
            // The match is exact and case-sensitive, with no trimming. find_in_set('b','a,b,c') is
            // 2, and 'b' in 'a, b' is 0.
            return Array.IndexOf(Convert.ToString(args[1]).Split(','), Convert.ToString(args[0])) + 1;
        }
    }

    /// <summary>
    /// DECIMAL(M,D) 类型，作为 CONVERT(值, DECIMAL(M,D)) 的第二个参数：返回小数位数D
    /// </summary>
    [SqliteFunction(Name = "decimal", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class @decimal : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Only D is returned, so convert(x, decimal(10,2)) receives 2 as its second argument.
            return args[1];
        }
    }

    /// <summary>
    /// CONVERT(值, DECIMAL(M,D))：保留D位小数
    /// </summary>
    [SqliteFunction(Name = "convert", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class convert : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == DBNull.Value)
            {
                return DBNull.Value;
            }
            int digits = Convert.ToInt32(args[1]);
            // Rounds half away from zero and returns text with exactly D decimals. For example,
            // 2.345 with D=2 gives "2.35", and 3 gives "3.00".
            return Math.Round(Convert.ToDecimal(args[0], CultureInfo.InvariantCulture), digits, MidpointRounding.AwayFromZero).ToString("F" + digits, CultureInfo.InvariantCulture);
        }
    }
}
