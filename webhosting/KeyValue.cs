/*
 * Serializable name/value pair used to return response headers from ProcessRequest.
 */
using System;

namespace webhosting
{
    [Serializable]
    public class KeyValue
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
