namespace Fdb
{
    /// <summary>
    /// 数据库上下文基类
    /// </summary>
    public class BaseDbContext
    {
        public string ConnectionString { get; set; }
        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// 不绑定表的数据访问（执行任意SQL）
        /// </summary>
        public Logic<object> Object
        {
            get { return FetchDbLogic<object>(); }
        }

        public Logic<object> FetchBaseDbLogic()
        {
            return FetchDbLogic<object>();
        }

        /// <summary>
        /// Each call returns a new Logic holding the current settings, so later changes to this
        /// context do not reach Logic objects already fetched.
        /// </summary>
        public Logic<T> FetchDbLogic<T>()
        {
            return new Logic<T> { ConnectionString = ConnectionString, DatabaseType = DatabaseType };
        }
    }
}
