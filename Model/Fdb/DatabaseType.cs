namespace Fdb
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DatabaseType
    {
        SqlServer,
        Sqlite
    }

    /// <summary>
    /// 字段（用于判断、新增字段）
    /// </summary>
    public class FieldClass
    {
        public string TableName { get; set; }
        public string FieldName { get; set; }
        public string FieldTypeName { get; set; }
    }
}
