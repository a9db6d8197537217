using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type keyed by ID through DbKey. PLANID has the same nullable Int32 type as PLANID on
    /// Account and Doc. MEMBERTYPE is a nullable int.
    /// </summary>
    public class PlanMember
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性PLANID
        /// </summary>
        public System.Nullable<Int32> PLANID { get; set; }

        /// <summary>
        /// 属性PERSONID
        /// </summary>
        public System.Nullable<Int32> PERSONID { get; set; }

        /// <summary>
        /// 属性MEMBERTYPE
        /// </summary>
        public System.Nullable<Int32> MEMBERTYPE { get; set; }

        /// <summary>
        /// 属性ADDUSERID
        /// </summary>
        public System.Nullable<Int32> ADDUSERID { get; set; }

        /// <summary>
        /// 属性ADDTIME
        /// </summary>
        public System.Nullable<DateTime> ADDTIME { get; set; }
        #endregion
    }
}
