using System;

namespace Fdb.Common
{
    /// <summary>
    /// 标记表的自增主键
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbKeyAttribute : Attribute
    {
    }
}
