namespace Model
{
    /// <summary>
    /// All counts are plain ints that default to 0. RecordCount is set separately from the three
    /// status counts.
    /// </summary>
    public class PlanCount
    {
        /// <summary>
        /// 计划记录数量
        /// </summary>
        public int RecordCount { get; set; }
        /// <summary>
        /// 未开始数量
        /// </summary>
        public int NoStartCount { get; set; }
        /// <summary>
        /// 进行中数量
        /// </summary>
        public int GoingCount { get; set; }
        /// <summary>
        /// 已完成数量
        /// </summary>
        public int DoneCount { get; set; }
        /// <summary>
        /// 今日TodO数量
        /// </summary>
        public int TodayTodoCount { get; set; }
    }
}
