/*
 * Builds one new T for each DataTable row, in row order. It sets every writable property whose
 * name matches a column. A property keeps its default when its column is missing or holds DBNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
namespace Dornelor
{
    /// <summary>
    /// model 转换 帮助类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ModelConvertHelper<T> where T : new()
    {
        /// <summary>
        /// 将DataTable数据导入到实体对象
        /// </summary>
        /// <param name="dt">数据源</param>
        /// <returns>实体类对象</returns>
        public static IList<T> ConvertToModel(DataTable dt)
        {
            // 定义集合    
            IList<T> ts = new List<T>();

            string tempName = "";
            // 获得此模型的类型   
            foreach (DataRow dr in dt.Rows)
            {
                T t = new T();
                // Properties are read from each new instance's runtime type on every row.
                PropertyInfo[] propertys = t.GetType().GetProperties();
                foreach (PropertyInfo pi in propertys)
                {
                    tempName = pi.Name;  // 检查DataTable是否包含此列
                    if (dt.Columns.Contains(tempName))
                    {   // 判断此属性是否有Setter  
                        if (!pi.CanWrite) continue;
                        object value = dr[tempName];
                        if (value != DBNull.Value)
                        {
                            //类型转换,不然报错
                            if (pi.PropertyType.Name.IndexOf("Int32") > -1)
                            {
                                // The check is on the type name, so an Int32 property goes through
                                // Convert.ToInt32, which lets a long or decimal column fill it. An
                                // int? property's type name is Nullable`1, so it receives the raw
                                // value, as do other types. SetValue throws when that raw value
                                // does not fit the property.
                                value = Convert.ToInt32(value);
                            }
                            else if (pi.PropertyType.Name.IndexOf("String") > -1)
                            {
                                if (value != null)
                                {
                                    value = value.ToString();
                                }
                            }
                            pi.SetValue(t, value, null);
                        }
                    }
                }
                // Every row adds one object, even when no column matched any property.
                ts.Add(t);
            }
            return ts;
        }
    }
}
