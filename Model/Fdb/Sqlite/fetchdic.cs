using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace Fdb.Sqlite
{
    /// <summary>
    /// fetchdic(用户ID, 字典编码, 字典类型编码)：返回字典名称（本人的或系统的）
    /// 字典缓存在内存中，_IsLoad 为 true 时（字典有变动）重新加载
    /// </summary>
    [SqliteFunction(Name = "fetchdic", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class fetchdic : SqliteFunction
    {
        /// <summary>
        /// Set this to true after any change to dic or dictype; the next call of the function
        /// reloads the whole cache under the lock.
        /// </summary>
        public static bool _IsLoad = true;
        internal static string _ConnectionString;
        private static List<DataRow> _DicList = new List<DataRow>();
        /// <summary>
        /// Serialises reload and lookup, because SQLite may call Invoke from several connections
        /// and a reload replaces _DicList.
        /// </summary>
        private static readonly object _Lock = new object();

        public override object Invoke(object[] args)
        {
            // The lock covers the reload as well, so only one caller rebuilds the cache while the
            // others wait for it.
            lock (_Lock)
            {
                DataRow dic = Find(args);
                return dic == null ? DBNull.Value : dic["dicname"];
            }
        }

        private static DataRow Find(object[] args)
        {
            if (_IsLoad)
            {
                DataTable table = new DataTable();
                using (SqliteConnection connection = new SqliteConnection(_ConnectionString))
                {
                    // This loads every user's rows at once, so each lookup after a load is an
                    // in-memory scan with no further query.
                    new SqliteDataAdapter("select d.userid,d.issys,d.diccode,d.dicname,t.dictype_code from dic d join dictype t on d.dictypeid=t.id", connection).Fill(table);
                }
                _DicList = table.Rows.Cast<DataRow>().ToList();
                // The flag is cleared only after Fill succeeds, so if the load throws, the next
                // call tries again.
                _IsLoad = false;
            }
            // Convert.ToString turns DBNull into an empty string, so a SQL NULL argument matches
            // only rows whose column is also NULL or empty.
            string userId = Convert.ToString(args[0]), code = Convert.ToString(args[1]), type = Convert.ToString(args[2]);
            // The first match in table order wins, so the user's own row is not preferred over a
            // system row with the same code and type. The match is an exact, case-sensitive
            // comparison.
            return _DicList.FirstOrDefault(r => Convert.ToString(r["diccode"]) == code && Convert.ToString(r["dictype_code"]) == type
                && (Convert.ToString(r["userid"]) == userId || Convert.ToString(r["issys"]) == "1"));
        }
    }

    /// <summary>
    /// istxwithday(ISTX,TXTYPE,TXREP,提醒开始日,提醒结束日,WHENTIME,日期,日,星期)：该提醒事件在这一天是否提醒（1/0）
    /// TXTYPE：1 单次（发生日当天），2 每天，3 每周（TXREP中的星期），4 每月（TXREP中的日），5 每年（与发生日同月同日）
    /// </summary>
    [SqliteFunction(Name = "istxwithday", Arguments = 9, FuncType = FunctionType.Scalar)]
    public class istxwithday : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Argument order is ISTX, TXTYPE, TXREP, begin, end, WHENTIME, date, day, weekday. A
            // value that ToDate cannot read becomes null.
            DateTime? begin = MySqlFunctions.ToDate(args[3]), end = MySqlFunctions.ToDate(args[4]), when = MySqlFunctions.ToDate(args[5]), date = MySqlFunctions.ToDate(args[6]);
            if (Convert.ToString(args[0]) != "1" || !date.HasValue)
            {
                return 0;
            }
            // TXREP is wrapped in commas so that whole items match. For example, "1,15" becomes
            // ",1,15," and day 5 looks for ",5,", so "15" never matches "5".
            string type = Convert.ToString(args[1]), rep = "," + Convert.ToString(args[2]) + ",";
            // A single reminder is checked before the begin/end window, so that window never
            // applies to it. It matches only when the date carries no time part.
            if (type == "1")
            {
                return when.HasValue && when.Value.Date == date.Value ? 1 : 0;
            }
            // A missing begin or end leaves that side of the window open. The bounds are compared
            // with their time of day included.
            if ((begin.HasValue && begin.Value > date.Value) || (end.HasValue && end.Value < date.Value))
            {
                return 0;
            }
            switch (type)
            {
                case "2":
                    return 1;
                case "3":
                    return rep.Contains("," + Convert.ToString(args[8]) + ",") ? 1 : 0;
                case "4":
                    return rep.Contains("," + Convert.ToString(args[7]) + ",") ? 1 : 0;
                case "5":
                    // This compares month and day only, so a reminder on 29 February fires only in
                    // leap years.
                    return when.HasValue && when.Value.ToString("MM-dd") == date.Value.ToString("MM-dd") ? 1 : 0;
                default:
                    return 0;
            }
        }
    }
}
