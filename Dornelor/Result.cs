using System.Collections.Generic;

namespace Dornelor
{
    /// <summary>
    /// 处理结果（handler 序列化为 json 返回）
    /// </summary>
    public class Result<T1, T2>
    {
        public bool Success { get; set; }
        public string ErrorString { get; set; }
        public string OBJ { get; set; }
        public T2 OBJ2 { get; set; }
        public string MSG { get; set; }
        public string Reserve { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
        public List<T1> Data { get; set; }
        public List<string> Data2 { get; set; }
        public List<Key> Data3 { get; set; }
    }

    /// <summary>
    /// Shorthand forms: Result&lt;T&gt; fixes OBJ2 to int, and Result also fixes the Data item type
    /// to object.
    /// </summary>
    public class Result<T> : Result<T, int>
    {
    }

    public class Result : Result<object, int>
    {
    }
}
