using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one document, keyed by ID through DbKey. DOCTYPE is a string, while PLANID and
    /// STAR are nullable ints. AFFIXGUID is a string of the same type as Affix.AFFIXGUID. AUTHTYPE
    /// and ISDEFAULTAUTH appear in the same form on Account, Diary and Events.
    /// </summary>
    public class Doc
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性DOCGUID
        /// </summary>
        public String DOCGUID { get; set; }

        /// <summary>
        /// 属性TITLE
        /// </summary>
        public String TITLE { get; set; }

        /// <summary>
        /// 属性DOCTYPE
        /// </summary>
        public String DOCTYPE { get; set; }

        /// <summary>
        /// 属性CONTENT
        /// </summary>
        public String CONTENT { get; set; }

        /// <summary>
        /// 属性CONTENT2
        /// </summary>
        public String CONTENT2 { get; set; }

        /// <summary>
        /// 属性PLANID
        /// </summary>
        public System.Nullable<Int32> PLANID { get; set; }

        /// <summary>
        /// 属性STAR
        /// </summary>
        public System.Nullable<Int32> STAR { get; set; }

        /// <summary>
        /// 属性AFFIXGUID
        /// </summary>
        public String AFFIXGUID { get; set; }

        /// <summary>
        /// 属性AUTHTYPE
        /// </summary>
        public System.Nullable<Int32> AUTHTYPE { get; set; }

        /// <summary>
        /// 属性ISDEFAULTAUTH
        /// </summary>
        public System.Nullable<Int32> ISDEFAULTAUTH { get; set; }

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
