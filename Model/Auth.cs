using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type keyed by ID through DbKey. Every other column is nullable. AUTH_JS_JSON holds
    /// PERSONID and OPTYPE as plain Int32, so a null here has no direct counterpart there.
    /// </summary>
    public class Auth
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性PERSONID
        /// </summary>
        public System.Nullable<Int32> PERSONID { get; set; }

        /// <summary>
        /// 属性DATATYPE
        /// </summary>
        public System.Nullable<Int32> DATATYPE { get; set; }

        /// <summary>
        /// 属性DATAID
        /// </summary>
        public System.Nullable<Int32> DATAID { get; set; }

        /// <summary>
        /// 属性OPTYPE
        /// </summary>
        public System.Nullable<Int32> OPTYPE { get; set; }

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
