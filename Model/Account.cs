using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one account entry, keyed by ID through DbKey. MONEY and BALANCE are nullable
    /// Int32 values, not decimals, so any fractional amount must be scaled or rounded before it is
    /// stored here. PERSONIDS is a single string rather than a list, so several ids must share one
    /// text field in whatever format the callers agree on.
    /// </summary>
    public class Account
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 属性ACCGUID
        /// </summary>
        public String ACCGUID { get; set; }

        /// <summary>
        /// 属性BIGTYPE
        /// </summary>
        public String BIGTYPE { get; set; }

        /// <summary>
        /// 属性SMALLTYPE
        /// </summary>
        public String SMALLTYPE { get; set; }

        /// <summary>
        /// 属性BOOKCODE
        /// </summary>
        public String BOOKCODE { get; set; }

        /// <summary>
        /// 属性WHENTIME
        /// </summary>
        public System.Nullable<DateTime> WHENTIME { get; set; }

        /// <summary>
        /// 属性CONTENT
        /// </summary>
        public String CONTENT { get; set; }

        /// <summary>
        /// 属性CONTENT2
        /// </summary>
        public String CONTENT2 { get; set; }

        /// <summary>
        /// 属性PERSONIDS
        /// </summary>
        public String PERSONIDS { get; set; }

        /// <summary>
        /// 属性PLANID
        /// </summary>
        public System.Nullable<Int32> PLANID { get; set; }

        /// <summary>
        /// 属性MONEY
        /// </summary>
        public System.Nullable<Int32> MONEY { get; set; }

        /// <summary>
        /// 属性BALANCE
        /// </summary>
        public System.Nullable<Int32> BALANCE { get; set; }

        /// <summary>
        /// 属性STAR
        /// </summary>
        public System.Nullable<Int32> STAR { get; set; }

        /// <summary>
        /// 属性NOJRSZ
        /// </summary>
        public System.Nullable<Int32> NOJRSZ { get; set; }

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
