/*
 * Declares the Suggestion row type, one property per column, stored through the Logic<Suggestion>
 * field of Callano_DbContext, with ID marked DbKey.
 */
namespace Model
{
    using System;
    using Fdb.Common;

    /// <summary>
    /// Suggestion:建议
    /// </summary>
    public class Suggestion
    {
        [DbKey]
        public Int64 ID { get; set; }
        public String USERNAME { get; set; }
        public String EMAIL { get; set; }
        public String CONTENT { get; set; }
        public DateTime? ADDTIME { get; set; }
    }
}
