using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one dictionary entry, keyed by ID through DbKey. The related entry is held
    /// twice, by PID and by PDICGUID, and the type twice, by DICTYPEID and DICTYPEGUID. Each pair
    /// must be kept in step. PID and DICTYPEID are Int32 while ID is Int64, so any value copied
    /// from an ID must fit in Int32.
    /// </summary>
    public class Dic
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
        /// 属性DICGUID
        /// </summary>
        public String DICGUID { get; set; }

        /// <summary>
        /// 属性PDICGUID
        /// </summary>
        public String PDICGUID { get; set; }

        /// <summary>
        /// 属性DICNAME
        /// </summary>
        public String DICNAME { get; set; }

        /// <summary>
        /// 属性DICCODE
        /// </summary>
        public String DICCODE { get; set; }

        /// <summary>
        /// 属性DICTYPEID
        /// </summary>
        public System.Nullable<Int32> DICTYPEID { get; set; }

        /// <summary>
        /// 属性DICTYPEGUID
        /// </summary>
        public String DICTYPEGUID { get; set; }

        /// <summary>
        /// 属性ISSYS
        /// </summary>
        public System.Nullable<Int32> ISSYS { get; set; }

        /// <summary>
        /// 属性DICORDER
        /// </summary>
        public System.Nullable<Int32> DICORDER { get; set; }

        /// <summary>
        /// 属性DICDESC
        /// </summary>
        public String DICDESC { get; set; }

        /// <summary>
        /// 属性DICSTATUS
        /// </summary>
        public System.Nullable<Int32> DICSTATUS { get; set; }

        /// <summary>
        /// 属性ISSTAR
        /// </summary>
        public System.Nullable<Int32> ISSTAR { get; set; }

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
