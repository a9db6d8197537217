/*
 * Holds a login result to send back: success flag, error text, user names, token and code. toJson
 * turns it into JSON through JsonHelper. UserId and Password are marked JsonIgnore, so
 * Newtonsoft.Json leaves them out of its output.
 */
namespace Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// ResponseLogin
    /// </summary>
    public class ResponseLogin
    {
        public ResponseLogin() { }

        /// <summary>
        /// Result starts false, so a response counts as failed until it is set to true.
        /// </summary>
        private bool _result = false;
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
        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string CnUserName { get; set; }//中文名字

        /// <summary>
        /// UserId starts at 0 when no user is set.
        /// </summary>
        private int _userId = 0;
        [JsonIgnore]
        public int UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        private string _Password;
        [JsonIgnore]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        private string _TOKEN;
        public string TOKEN
        {
            get { return _TOKEN; }
            set { _TOKEN = value; }
        }
        private string _CODE;
        public string CODE
        {
            get { return _CODE; }
            set { _CODE = value; }
        }
        /// <summary>
        /// Serializes the whole object; the JsonIgnore marks on UserId and Password are what keep
        /// those two out when JsonHelper writes through Newtonsoft.Json.
        /// </summary>
        public string toJson()
        {
            return JsonHelper.SerializeObject(this);
        }

        private string _fromTime;
        public string FromTime
        {
            get { return _fromTime; }
            set { _fromTime = value; }
        }

    }
}
