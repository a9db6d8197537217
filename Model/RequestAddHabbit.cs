/*
 * A request body carrying a token, a list of habits and a check-in date string. ToObj parses it
 * through JsonHelper, returning null for a JSON null and letting a Json.NET exception propagate on
 * malformed text.
 */
using System.Collections.Generic;

namespace Model
{
    public class RequestAddHabbit
    {
        public string TOKEN { get; set; }
        public List<Habbit> HabbitList { get; set; }
        public string CheckInDate { get; set; }

        #region 数据序列化与反序列化

        public static RequestAddHabbit ToObj(string json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestAddHabbit>(json);
        }

        #endregion
    }
}
