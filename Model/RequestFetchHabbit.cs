/*
 * Carries a token and a check-in date string. ToObj builds it from JSON through JsonHelper and
 * returns null if the text is a JSON null.
 */
namespace Model
{
    public class RequestFetchHabbit
    {
        public string TOKEN { get; set; }
        public string CheckInDate { get; set; }

        #region 数据序列化与反序列化

        public static RequestFetchHabbit ToObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestFetchHabbit>(json);
        }

        #endregion
    }
}
