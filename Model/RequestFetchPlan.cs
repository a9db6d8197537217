/*
 * Carries a token and a FromTime value kept as a string rather than a DateTime, so any date
 * parsing happens in the caller. ToObj deserializes it through JsonHelper.
 */
namespace Model
{
    public class RequestFetchPlan
    {
        public string TOKEN { get; set; }

        public string FromTime { get; set; }
        #region 数据序列化与反序列化
        public static RequestFetchPlan ToObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestFetchPlan>(json);
        }
        #endregion
    }
}
