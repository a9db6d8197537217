namespace Dornelor
{
    /// <summary>
    /// 接口返回值(json本质上是string类型数据)
    /// </summary>
    public class BaseResult
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public string Code;
        /// <summary>
        /// 返回类型，true success,false fail;bool类型不包含null，字符串包含null空值
        /// </summary>
        public string Desc;


        /// <summary>
        /// 转成json
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Serializes this instance as it stands; the Code and Desc fields may be null.
            return JsonHelper.SerializeObject(this);
        }

        /// <summary>
        /// 转为对象
        /// </summary>
        /// <returns></returns>
        public BaseResult ToObj(string json)
        {
            // This instance is not filled in; the parsed data is only in the returned object.
            return JsonHelper.DeserializeJsonToObject<BaseResult>(json);
        }

    }
}
