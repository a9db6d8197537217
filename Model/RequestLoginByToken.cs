/*
 * Holds only a token. Its JSON parser is named parse instead of ToObj, but like the other request
 * types it calls JsonHelper.DeserializeJsonToObject.
 */
namespace Model
{
    public class RequestLoginByToken
    {
        public string TOKEN { get; set; }
        
        #region 数据序列化与反序列化
        public static RequestLoginByToken parse(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestLoginByToken>(json);
        }
        #endregion
    }
}
