using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Fdb.Common;
using Mono.Data.Sqlite;

namespace Fdb
{
    /// <summary>
    /// 单表数据访问：表名为实体类名，字段为实体属性名，[DbKey]为自增主键
    /// </summary>
    public class Logic<T>
    {
        /// <summary>
        /// 连接串名（config的connectionStrings中查找），找不到时按连接串本身使用
        /// </summary>
        public string ConnectionString { get; set; }
        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// FFFFFFF drops trailing zero fraction digits and the point with them. A whole-second
        /// value ends at ":ss", which still sorts before the same second with a fraction, so text
        /// order matches time order.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";
        /// <summary>
        /// Only public instance properties with both get and set become columns. The list is
        /// computed once per T.
        /// </summary>
        private static readonly PropertyInfo[] _Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
        /// <summary>
        /// Null when no property has [DbKey]. The methods that build SQL from the key then fail.
        /// </summary>
        private static readonly PropertyInfo _Key = _Properties.FirstOrDefault(p => p.IsDefined(typeof(DbKeyAttribute), true));
        private static string TableName
        {
            get { return typeof(T).Name; }
        }

        #region 查询
        public T Fetch(long id)
        {
            return Fetch("select * from " + TableName + " where " + _Key.Name + "=@id", new NHashtable { { "id", id } });
        }

        public T Fetch(T entity)
        {
            return FetchList(entity).FirstOrDefault();
        }

        public T Fetch(string sql)
        {
            return Fetch(sql, null);
        }

        public T Fetch(string sql, NHashtable paramList)
        {
            return FetchList(sql, paramList).FirstOrDefault();
        }

        public List<T> FetchList(T entity)
        {
            return FetchList(entity, (string)null);
        }

        /// <summary>
        /// 实体已赋值的属性与 where 共同作为条件
        /// </summary>
        public List<T> FetchList(T entity, string where)
        {
            NHashtable paramList = new NHashtable();
            return FetchList("select * from " + TableName + " where " + BuildWhere(entity, where, paramList), paramList);
        }

        public List<T> FetchList(string sql)
        {
            return FetchList(sql, null);
        }

        public List<T> FetchList(string sql, NHashtable paramList)
        {
            return Execute(sql, paramList, command =>
            {
                List<T> list = new List<T>();
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(ToEntity(reader));
                    }
                }
                return list;
            });
        }

        /// <summary>
        /// 分页查询：实体已赋值的属性与 WhereClause 共同作为条件
        /// </summary>
        public List<T> FetchPageList(T entity, PagedQuery query)
        {
            NHashtable paramList = new NHashtable();
            if (query.ParamList != null)
            {
                foreach (DictionaryEntry p in query.ParamList)
                {
                    // The caller's parameters are copied, so query.ParamList is not changed.
                    // Entity values written later by BuildWhere overwrite any same-named f_ keys.
                    paramList[p.Key] = p.Value;
                }
            }
            query.TMPWhereClause = BuildWhere(entity, query.WhereClause, paramList);
            query.TMPParamList = paramList;
            string sql = "select * from " + TableName + " where " + query.TMPWhereClause;
            if (!string.IsNullOrEmpty(query.SortClause))
            {
                sql += " order by " + query.SortClause;
            }
            if (query.PageSize > 0)
            {
                // For example, PageIndex 3 and PageSize 20 give limit 20 offset 40. A PageIndex of
                // 0 or below counts as page 1. A PageSize of 0 or below returns every row.
                sql += " limit " + query.PageSize + " offset " + (Math.Max(query.PageIndex, 1) - 1) * query.PageSize;
            }
            return FetchList(sql, paramList);
        }

        /// <summary>
        /// 统计最近一次 FetchPageList 的记录数
        /// </summary>
        public int FetchCount(PagedQuery query)
        {
            // If FetchPageList has not run, the count falls back to WhereClause and ParamList,
            // without any entity conditions.
            string where = query.TMPWhereClause ?? (string.IsNullOrEmpty(query.WhereClause) ? "1=1" : query.WhereClause);
            return FetchCount("select count(1) from " + TableName + " where " + where, query.TMPParamList ?? query.ParamList);
        }

        public int FetchCount(string sql, NHashtable paramList)
        {
            object o = FetchDataObject(sql, paramList);
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }

        public DataTable FetchDataTable(string sql)
        {
            return FetchDataTable(sql, null);
        }

        public DataTable FetchDataTable(string sql, NHashtable paramList)
        {
            return Execute(sql, paramList, command =>
            {
                DataTable table = new DataTable();
                // The cast holds because Execute always builds a SqliteCommand.
                new SqliteDataAdapter((SqliteCommand)command).Fill(table);
                return table;
            });
        }

        /// <summary>
        /// 第一行第一列
        /// </summary>
        public object FetchDataObject(string sql)
        {
            return FetchDataObject(sql, null);
        }

        public object FetchDataObject(string sql, NHashtable paramList)
        {
            return Execute(sql, paramList, command => command.ExecuteScalar());
        }
        #endregion

        #region 增删改
        public ExecuteResult ExecuteSQLWithResult(string sql)
        {
            return ExecuteSQLWithResult(sql, null);
        }

        public ExecuteResult ExecuteSQLWithResult(string sql, NHashtable paramList)
        {
            return Try(() =>
            {
                Execute(sql, paramList, command => command.ExecuteNonQuery());
                return new ExecuteResult { Success = true };
            });
        }

        public ExecuteResult Insert(T entity)
        {
            return Try(() =>
            {
                NHashtable paramList = new NHashtable();
                List<string> columns = new List<string>();
                foreach (PropertyInfo p in _Properties.Where(p => p != _Key))
                {
                    object value = p.GetValue(entity, null);
                    if (value != null)
                    {
                        columns.Add(p.Name);
                        paramList["f_" + p.Name] = value;
                    }
                }
                // Null properties are left out so column defaults apply. last_insert_rowid is read
                // in the same command, on the same connection as the insert, which it needs.
                string sql = "insert into " + TableName + " (" + string.Join(",", columns) + ") values (" + string.Join(",", columns.Select(c => "@f_" + c)) + ");select last_insert_rowid();";
                return new ExecuteResult { Success = true, ID = Convert.ToInt32(FetchDataObject(sql, paramList)) };
            });
        }

        /// <summary>
        /// 按主键更新已赋值（非null）的属性；DateTime.MinValue、int.MinValue 写为空
        /// </summary>
        public ExecuteResult Update(T entity)
        {
            return Try(() =>
            {
                NHashtable paramList = new NHashtable { { "f_" + _Key.Name, _Key.GetValue(entity, null) } };
                List<string> sets = new List<string>();
                // Value-type properties are never null, so they are always written. For example,
                // an int left at 0 overwrites the stored value with 0.
                foreach (PropertyInfo p in _Properties.Where(p => p != _Key))
                {
                    object value = p.GetValue(entity, null);
                    if (value != null)
                    {
                        sets.Add(p.Name + "=@f_" + p.Name);
                        paramList["f_" + p.Name] = value;
                    }
                }
                int count = Execute("update " + TableName + " set " + string.Join(",", sets) + " where " + _Key.Name + "=@f_" + _Key.Name, paramList, command => command.ExecuteNonQuery());
                // Zero rows affected counts as a failure with a message, not as an exception.
                return new ExecuteResult { Success = count > 0, ResultString = count > 0 ? null : "未找到要更新的记录！" };
            });
        }

        public ExecuteResult Delete(long id)
        {
            return ExecuteSQLWithResult("delete from " + TableName + " where " + _Key.Name + "=@id", new NHashtable { { "id", id } });
        }

        /// <summary>
        /// 删除与实体已赋值属性相符的记录
        /// </summary>
        public ExecuteResult Delete(T entity)
        {
            NHashtable paramList = new NHashtable();
            string where = BuildWhere(entity, null, paramList);
            // No entity condition would make the WHERE clause "1=1", which deletes the whole
            // table, so the call is refused.
            if (paramList.Count == 0)
            {
                return new ExecuteResult { Success = false, ResultString = "删除条件为空！" };
            }
            return ExecuteSQLWithResult("delete from " + TableName + " where " + where, paramList);
        }

        /// <summary>
        /// 主键有值则更新，否则新增
        /// </summary>
        public ExecuteResult WriteToDb(T entity)
        {
            // A null or 0 key converts to 0, so the entity is inserted. After the insert, the new
            // ID is written back in the key's own type.
            long id = Convert.ToInt64(_Key.GetValue(entity, null));
            if (id > 0)
            {
                return Update(entity);
            }
            ExecuteResult result = Insert(entity);
            if (result.Success)
            {
                _Key.SetValue(entity, Convert.ChangeType(result.ID, Nullable.GetUnderlyingType(_Key.PropertyType) ?? _Key.PropertyType), null);
            }
            return result;
        }
        #endregion

        #region 表结构
        public ExecuteResult CreateTable()
        {
            IEnumerable<string> columns = _Properties.Select(p => p == _Key
                ? p.Name + " INTEGER PRIMARY KEY AUTOINCREMENT"
                : p.Name + " " + ColumnType(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            // "if not exists" leaves an existing table as it is. Properties added later need
            // CreateField.
            return ExecuteSQLWithResult("create table if not exists " + TableName + " (" + string.Join(",", columns) + ")");
        }

        public bool IsTableExist(string tableName)
        {
            return FetchCount("select count(1) from sqlite_master where type='table' and lower(name)=lower(@name)", new NHashtable { { "name", tableName } }) > 0;
        }

        public bool IsFieldExists(FieldClass field)
        {
            DataTable table = FetchDataTable("pragma table_info(" + field.TableName + ")");
            return table.Rows.Cast<DataRow>().Any(r => string.Equals(Convert.ToString(r["name"]), field.FieldName, StringComparison.OrdinalIgnoreCase));
        }

        public ExecuteResult CreateField(FieldClass field)
        {
            return ExecuteSQLWithResult("alter table " + field.TableName + " add column " + field.FieldName + " " + field.FieldTypeName);
        }

        private static string ColumnType(Type type)
        {
            if (type == typeof(DateTime))
            {
                return "DATETIME";
            }
            // bool maps to INT because ToDbValue stores it as 1 or 0. decimal maps to REAL.
            if (type == typeof(int) || type == typeof(short) || type == typeof(bool))
            {
                return "INT";
            }
            if (type == typeof(long))
            {
                return "INTEGER";
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            {
                return "REAL";
            }
            return "TEXT";
        }
        #endregion

        #region 内部
        /// <summary>
        /// 实体中已赋值的属性作为条件：其他属性相等，含%的字符串用like且彼此相或（关键字匹配任一字段），再与 where 相与
        /// </summary>
        private static string BuildWhere(T entity, string where, NHashtable paramList)
        {
            List<string> conditions = new List<string>(), likes = new List<string>();
            foreach (PropertyInfo p in _Properties)
            {
                object value = p.GetValue(entity, null);
                // Non-nullable value types at their default (0, false, DateTime.MinValue) are
                // skipped, so an entity cannot filter on 0 or false. Use where for that.
                bool isDefault = p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null && value.Equals(Activator.CreateInstance(p.PropertyType));
                if (value == null || isDefault || ToDbValue(value) == DBNull.Value)
                {
                    continue;
                }
                string text = value as string;
                if (text != null && text.Contains("%"))
                {
                    likes.Add(p.Name + " like @f_" + p.Name);
                }
                else
                {
                    conditions.Add(p.Name + " = @f_" + p.Name);
                }
                paramList["f_" + p.Name] = value;
            }
            if (likes.Count > 0)
            {
                // For example, Type=2 with Name and Memo both "%ab%" gives "Type = @f_Type and
                // (Name like @f_Name or Memo like @f_Memo)".
                conditions.Add("(" + string.Join(" or ", likes) + ")");
            }
            if (!string.IsNullOrEmpty(where))
            {
                // The where text is inserted as raw SQL. Its own parameters must already be in
                // paramList.
                conditions.Add("(" + where + ")");
            }
            return conditions.Count == 0 ? "1=1" : string.Join(" and ", conditions);
        }

        private TResult Execute<TResult>(string sql, NHashtable paramList, Func<IDbCommand, TResult> action)
        {
            // Each call opens and disposes its own connection, so readers must be consumed inside
            // action.
            using (SqliteConnection connection = new SqliteConnection(ResolveConnectionString()))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                if (paramList != null)
                {
                    foreach (DictionaryEntry p in paramList)
                    {
                        string name = p.Key.ToString();
                        // An "@" is added when the key lacks one. Every value goes through
                        // ToDbValue, so MinValue dates and ints become NULL here.
                        command.Parameters.AddWithValue(name.StartsWith("@") ? name : "@" + name, ToDbValue(p.Value));
                    }
                }
                return action(command);
            }
        }

        private string ResolveConnectionString()
        {
            // Functions are registered before the first connection opens, so MySQL-style SQL works
            // on every connection.
            Sqlite.MySqlFunctions.Register();
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionString];
            string connectionString = settings == null ? ConnectionString : settings.ConnectionString;
            Sqlite.fetchdic._ConnectionString = connectionString;
            return connectionString;
        }

        private static ExecuteResult Try(Func<ExecuteResult> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                // Only the exception message is kept. The stack trace is lost.
                return new ExecuteResult { Success = false, ResultString = ex.Message };
            }
        }

        /// <summary>
        /// 日期按可比较、可排序的文本保存；DateTime.MinValue、int.MinValue 表示空
        /// </summary>
        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                return date == DateTime.MinValue ? (object)DBNull.Value : date.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            if (value is int && (int)value == int.MinValue)
            {
                return DBNull.Value;
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return value;
        }

        private static T ToEntity(IDataRecord record)
        {
            T entity = Activator.CreateInstance<T>();
            for (int i = 0; i < record.FieldCount; i++)
            {
                // Columns are matched to properties by name, ignoring case. Unmatched columns and
                // NULL values are skipped, so those properties keep their defaults.
                PropertyInfo p = _Properties.FirstOrDefault(x => string.Equals(x.Name, record.GetName(i), StringComparison.OrdinalIgnoreCase));
                object value = record.GetValue(i);
                if (p == null || value == null || value == DBNull.Value)
                {
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // Dates stored as text are parsed with the invariant culture. Other values are
                // converted to the property type, for example a SQLite long into an int property.
                p.SetValue(entity, type == typeof(DateTime) && value is string
                    ? DateTime.Parse((string)value, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
            return entity;
        }
        #endregion
    }
}
