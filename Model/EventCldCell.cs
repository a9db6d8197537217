using System;
using System.Collections.Generic;


namespace Model
{
    public class EventCldCell
    {
        /// <summary>
        /// Created empty at construction, so callers can add entries without a null check.
        /// </summary>
        public List<EventCldCellData> eventCldCellDataList = new List<EventCldCellData>();
    }
    /// <summary>
    /// One entry in a calendar cell. ROWINDEX is expected to be in 0 to 23, and the setter does not
    /// check it.
    /// </summary>
    public class EventCldCellData
    {
        /// <summary>
        /// Guid No
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 事件标题
        /// </summary>
        public string TITLE { get; set; }
        /// <summary>
        /// 星级
        /// </summary>
        public int STAR { get; set; }
        /// <summary>
        /// 是否提醒
        /// </summary>
        public int ISTX { get; set; }

        /// <summary>
        /// Row No(0-23)
        /// </summary>
        public int ROWINDEX { get; set; }

        /// <summary>
        /// 显示事件Cell
        /// </summary>
        public bool ISSHOW { get; set; }
    }
}
