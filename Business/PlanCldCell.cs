using System.Collections.Generic;
namespace Business {
    /// <summary>
    /// PlanCldCellData 的摘要说明
    /// </summary>
    public class PlanCldCellData {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// GUID
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 计划名称
        /// </summary>
        public string PLANNAME { get; set; }
        /// <summary>
        /// 状态0停用/1启用
        /// </summary>
        public int STATUS { get; set; }
        /// <summary>
        /// 行索引
        /// </summary>
        public int ROWINDEX { get; set; }
        /// <summary>
        /// 是否显示开关
        /// </summary>
        public bool ISSHOW { get; set; }
    }

    /// <summary>
    /// Holds a collection of PlanCldCellData entries and nothing else.
    /// </summary>
    public class PlanCldCell {
        /// <summary>
        /// Starts as an empty list, so callers can add or iterate at once, but as a public field it
        /// can still be reassigned, even to null.
        /// </summary>
        public List<PlanCldCellData> planCldCellDataList = new List<PlanCldCellData>();
    }
}
