using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one diary entry, keyed by ID through DbKey. WEEK and LUNARDATE are stored as
    /// their own strings next to DATE and are not derived from it here. Code that changes DATE must
    /// therefore update them as well, or they will disagree. WEATHER and MOOD are nullable ints.
    /// </summary>
    public class Diary
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性DIAGUID
        /// </summary>
        public String DIAGUID { get; set; }

        /// <summary>
        /// 属性DATE
        /// </summary>
        public System.Nullable<DateTime> DATE { get; set; }

        /// <summary>
        /// 属性WEEK
        /// </summary>
        public String WEEK { get; set; }

        /// <summary>
        /// 属性LUNARDATE
        /// </summary>
        public String LUNARDATE { get; set; }

        /// <summary>
        /// 属性WEATHER
        /// </summary>
        public System.Nullable<Int32> WEATHER { get; set; }

        /// <summary>
        /// 属性MOOD
        /// </summary>
        public System.Nullable<Int32> MOOD { get; set; }

        /// <summary>
        /// 属性CONTENT
        /// </summary>
        public String CONTENT { get; set; }

        /// <summary>
        /// 属性CONTENT2
        /// </summary>
        public String CONTENT2 { get; set; }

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
