/*
 * Declares the Person row type, one property per column, used through the Logic<Person> field of
 * Callano_DbContext; ID is the only non-nullable value type.
 */
namespace Model
{
    using System;
    using Fdb.Common;

    /// <summary>
    /// Person:人物信息
    /// </summary>
    public class Person
    {
        /// <summary>
        /// ID carries the DbKey attribute.
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }
        public String PERGUID { get; set; }
        public String PERSONNAME { get; set; }
        public Int32? SEX { get; set; }
        public String PHONE { get; set; }
        public String EMAIL { get; set; }
        public DateTime? BIRTHDAY { get; set; }
        public String PERSONTYPE { get; set; }
        public String USERCODE { get; set; }
        public Int32? STATUS { get; set; }
        public String INTRO { get; set; }
        public Int32? STAR { get; set; }
        public Int32? USERID { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
