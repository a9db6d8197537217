/*
 * A minimal response with a success flag and an error message, each backed by a private field.
 * Result defaults to false and ErrorString to null until set.
 */
namespace Model
{
    public class ResponseBase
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
    }
}
