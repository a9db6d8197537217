using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for a dictionary type, keyed by ID through DbKey. Like Dic, it holds both an Int32
    /// PID and a string PDICGUID, and the two must be kept in step. ISCUSTOM is a nullable int
    /// rather than a bool.
    /// </summary>
    public class Dictype
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性PID
        /// </summary>
        public System.Nullable<Int32> PID { get; set; }

        /// <summary>
        /// 属性DICTYPE_NAME
        /// </summary>
        public String DICTYPE_NAME { get; set; }

        /// <summary>
        /// 属性DICTYPE_CODE
        /// </summary>
        public String DICTYPE_CODE { get; set; }

        /// <summary>
        /// 属性DICGUID
        /// </summary>
        public String DICGUID { get; set; }

        /// <summary>
        /// 属性PDICGUID
        /// </summary>
        public String PDICGUID { get; set; }

        /// <summary>
        /// 属性ISCUSTOM
        /// </summary>
        public System.Nullable<Int32> ISCUSTOM { get; set; }

        /// <summary>
        /// 属性USERID
        /// </summary>
        public System.Nullable<Int32> USERID { get; set; }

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
