using System;
using Fdb.Common;

namespace Model
{
    /// <summary>
    /// Row type keyed by ID through DbKey. RequestContent keeps the request parameters as plain
    /// text.
    /// </summary>
    public class RequestData
    {
        #region 数据结构

        /// <summary>
        /// 属性ID
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }

        /// <summary>
        /// 请求id
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// 请求参数
        /// </summary>
        public string RequestContent { get; set; }

        #endregion
    }
}
