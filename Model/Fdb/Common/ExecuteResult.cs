namespace Fdb.Common
{
    /// <summary>
    /// 数据库执行结果
    /// </summary>
    public class ExecuteResult
    {
        public bool Success { get; set; }
        public string ResultString { get; set; }
        /// <summary>
        /// 新增记录的ID
        /// </summary>
        public int ID { get; set; }
    }
}
