using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// None of the lists are created here, so each stays null until assigned. Amounts are whole
    /// ints, like the Int32 MONEY column on Account.
    /// </summary>
    public class AccountReportRow
    {
        /// <summary>
        /// 年/月
        /// </summary>
        public string YearORMonth { get; set; }
        /// <summary>
        /// 净收入
        /// </summary>
        public int NetIncome { get; set; }
        /// <summary>
        /// 各类收入
        /// </summary>
        public List<int> IncomeList { get; set; }
        /// <summary>
        /// 各类收入明细，名称、GUID
        /// </summary>
        public List<Dic> IncomeDicList { get; set; }
        /// <summary>
        /// 各类支出
        /// </summary>
        public List<int> ExpenseList { get; set; }
        /// <summary>
        /// 各类支出明细，名称、GUID
        /// </summary>
        public List<Dic> ExpenseDicList { get; set; }
    }
}
