/*
 * A reply carrying a list of Events with Result and ErrorString, each stored in an explicit
 * backing field. toJson uses JsonHelper.SerializeObject, so an unset EventList or ErrorString is
 * left out of the JSON. DateTime values keep Json.NET's default ISO format, because the
 * format-taking overload is not used.
 */
using System.Collections.Generic;

namespace Model
{
    public class ResponseFetchEvent
    {
        private List<Events> _EventList;
        public List<Events> EventList
        {
            get { return _EventList; }
            set { _EventList = value; }
        }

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

        #region 序列化Json 

        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }

        #endregion
    }
}
