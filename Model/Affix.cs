using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one stored file, keyed by ID through DbKey. CURNAME, ORINAME and THUNAME are
    /// separate name columns. AffixEx copies each column by hand, so a column added here must also
    /// be copied there.
    /// </summary>
    public class Affix
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性AFFIXGUID
        /// </summary>
        public String AFFIXGUID { get; set; }

        /// <summary>
        /// 属性BIZID
        /// </summary>
        public System.Nullable<Int32> BIZID { get; set; }

        /// <summary>
        /// 属性CURNAME
        /// </summary>
        public String CURNAME { get; set; }

        /// <summary>
        /// 属性ORINAME
        /// </summary>
        public String ORINAME { get; set; }

        /// <summary>
        /// 属性THUNAME
        /// </summary>
        public String THUNAME { get; set; }

        /// <summary>
        /// 属性AFFIXTYPE
        /// </summary>
        public String AFFIXTYPE { get; set; }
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
