namespace Fdb.Common
{
    /// <summary>
    /// 分页查询
    /// </summary>
    public class PagedQuery
    {
        public string IdField { get; set; }
        /// <summary>
        /// 页码，从1开始
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortClause { get; set; }
        public string WhereClause { get; set; }
        public NHashtable ParamList { get; set; } = new NHashtable();
        /// <summary>
        /// 最近一次分页查询实际使用的条件（实体条件 + WhereClause），供统计复用
        /// </summary>
        public string TMPWhereClause { get; set; }
        public NHashtable TMPParamList { get; set; }
    }
}
