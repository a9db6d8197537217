using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type keyed by ID through DbKey. PERSONID is a nullable Int32 and STATUS a nullable int,
    /// so a team row can exist with neither one set.
    /// </summary>
    public class Team
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性TEAMCODE
        /// </summary>
        public String TEAMCODE { get; set; }

        /// <summary>
        /// 属性STATUS
        /// </summary>
        public System.Nullable<Int32> STATUS { get; set; }

        /// <summary>
        /// 属性PERSONID
        /// </summary>
        public System.Nullable<Int32> PERSONID { get; set; }

        /// <summary>
        /// 属性ADDTIME
        /// </summary>
        public System.Nullable<DateTime> ADDTIME { get; set; }

        /// <summary>
        /// 属性EDITTIME
        /// </summary>
        public System.Nullable<DateTime> EDITTIME { get; set; }
        #endregion
    }
}
