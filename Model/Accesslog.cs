using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type keyed by ID through DbKey. Every other column is nullable, so an unset value stays
    /// null rather than becoming zero or DateTime.MinValue.
    /// </summary>
    public class Accesslog
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性USERID
        /// </summary>
        public System.Nullable<Int32> USERID { get; set; }

        /// <summary>
        /// 属性URL
        /// </summary>
        public String URL { get; set; }

        /// <summary>
        /// 属性MODULE
        /// </summary>
        public System.Nullable<Int32> MODULE { get; set; }

        /// <summary>
        /// 属性IP
        /// </summary>
        public String IP { get; set; }

        /// <summary>
        /// 属性ACCESSTIME
        /// </summary>
        public System.Nullable<DateTime> ACCESSTIME { get; set; }

        /// <summary>
        /// 属性REFER_URL
        /// </summary>
        public String REFER_URL { get; set; }

        /// <summary>
        /// 属性FROMSS
        /// </summary>
        public System.Nullable<Int32> FROMSS { get; set; }
        #endregion
    }
}
