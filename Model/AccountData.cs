using System.Collections.Generic;

namespace Model
{
    public class AccountData
    {
        /// <summary>
        /// 年/月收入
        /// </summary>
        public int INCOME { get; set; }
        /// <summary>
        /// 年/月支出
        /// </summary>
        public int EXPENSE { get; set; }
        /// <summary>
        /// 年/月净收入
        /// </summary>
        public int NETINCOME { get; set; }
        /// <summary>
        /// LIST is not created here and stays null until a caller assigns it.
        /// </summary>
        public List<AccountEX> LIST { get; set; }
    }
}
