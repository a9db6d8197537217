/*
 * A flat record that pairs a person's id and name with an integer operation type.
 */
using System;

namespace Model
{
    public class AUTH_JS_JSON
    {
        public Int32 PERSONID { get; set; }
        public String PERSONNAME { get; set; }
        public Int32 OPTYPE { get; set; }
    }
}
