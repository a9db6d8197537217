/*
 * Holds the name, password and FromTime sent with a login request, and parse builds one from JSON
 * text.
 */
namespace Model
{
    using System;

    /// <summary>
    /// RequestLogin
    /// </summary>
    public class RequestLogin
    {
        public RequestLogin() { }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        private string _fromTime;
        public string FromTime
        {
            get { return _fromTime; }
            set { _fromTime = value; }
        }

        /// <summary>
        /// Delegates to JsonHelper.DeserializeJsonToObject, so how missing or malformed input is
        /// handled depends on that helper.
        /// </summary>
        public static RequestLogin parse(String json)
        {
            return JsonHelper.DeserializeJsonToObject<RequestLogin>(json);
        }
    }
}
