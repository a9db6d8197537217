/*
 * Links a dictionary code to its parent code and parent id, and the id is non-nullable so it
 * defaults to 0.
 */
using System;

namespace Model
{
    public class DicEX2
    {
        public String DICCODE { get; set; }
        public String PDICCODE { get; set; }
        public Int64 PID { get; set; }
    }
}
