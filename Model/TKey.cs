using System;

namespace Model
{
    /// <summary>
    /// type is free text, and the listed names are not enforced here. time may be null.
    /// </summary>
    public class TKey
    {
        /// <summary>
        /// 显示文本
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 传入值
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// 类型:Account;Plan;Event;Organizition;Doc
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 访问时间
        /// </summary>
        public DateTime? time { get; set; }
    }
}
