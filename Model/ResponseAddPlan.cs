/*
 * A reply to adding plans: a success flag, an error message and a list of succeeded GUIDs. It
 * declares its own Result and ErrorString instead of inheriting ResponseBase, so both classes must
 * change together to keep the same JSON shape. ToOBJ parses the reply text through JsonHelper.
 */
using System.Collections.Generic;

namespace Model
{
    public class ResponseAddPlan
    {
        private bool _result;
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }
        private string _errorString;
        public string ErrorString
        {
            get { return _errorString; }
            set { _errorString = value; }
        }
        public List<string> SuccGUIDList { get; set; }
        #region 序列话实体-反序列话Json串

        public static ResponseAddPlan ToOBJ(string json)
        {
            return JsonHelper.DeserializeJsonToObject<ResponseAddPlan>(json);
        }
        #endregion
    }
}
