using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type for one message, keyed by ID through DbKey. TYPE and STATUS are nullable ints, so a
    /// row can exist without either one. Unlike most rows here, it records both ADDUSERID and
    /// EDITUSERID next to the matching times.
    /// </summary>
    public class Message
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public String CONTENT { get; set; }

        /// <summary>
        ///与消息相关联的ID
        /// </summary>
        public System.Nullable<Int32> BIZID { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public System.Nullable<Int32> TYPE { get; set; }

        /// <summary>
        /// 消息状态
        /// </summary>
        public System.Nullable<Int32> STATUS { get; set; }

        /// <summary>
        /// 接收者ID
        /// </summary>
        public System.Nullable<Int32> RECEIVER_ID { get; set; }

        /// <summary>
        /// 属性ADDUSERID
        /// </summary>
        public System.Nullable<Int32> ADDUSERID { get; set; }
        /// <summary>
        /// 属性ADDTIME
        /// </summary>
        public System.Nullable<DateTime> ADDTIME { get; set; }

        /// <summary>
        /// 属性EDITUSERID
        /// </summary>
        public System.Nullable<Int32> EDITUSERID { get; set; }

        /// <summary>
        /// 属性EDITTIME
        /// </summary>
        public System.Nullable<DateTime> EDITTIME { get; set; }
        #endregion
    }
}
