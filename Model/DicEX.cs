/*
 * A flat dictionary entry carrying its own and its parent's ids and GUIDs together with a type
 * code. Unlike Dic, ID and PID are non-nullable 64-bit values, so an unset PID reads as 0.
 */
using System;

namespace Model
{
    public class DicEX
    {
        public String DICTYPECODE { get; set; }
        public String DICCODE { get; set; }
        public String DICNAME { get; set; }
        public Int64 ID { get; set; }
        public Int64 PID { get; set; }
        public String DICGUID { get; set; }
        public String PDICGUID { get; set; }
    }
}
