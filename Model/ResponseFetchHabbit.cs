/*
 * A reply with the fetched habits plus a success flag and error text. toJson drops null members,
 * so a reply without a list has no HabbitList key at all.
 */
using System.Collections.Generic;

namespace Model
{
    public class ResponseFetchHabbit
    {
        public List<Habbit> HabbitList { get; set; }
        public bool Result { get; set; }
        public string ErrorString { get; set; }

        #region 序列话Json 

        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }

        #endregion
    }
}
