/*
 * A request naming a year and a small-type GUID for data-map points. ToObj parses it through
 * JsonHelper, and a Year missing from the JSON stays at 0.
 */
namespace Model
{
    public class RequestFetchDataMap
    {
        public int Year { get; set; }
        public string TOKEN { get; set; }
        public string SmallTypeGUID { get; set; }
        #region 数据序列化与反序列化
        public static RequestFetchDataMap ToObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestFetchDataMap>(json);
        }
        #endregion
    }
}
