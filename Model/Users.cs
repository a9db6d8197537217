/*
 * Declares the Users row type, one property per column, read and written through the Logic<Users>
 * field of Callano_DbContext; ID is marked DbKey.
 */
namespace Model
{
    using System;
    using Fdb.Common;

    /// <summary>
    /// Users:用户
    /// </summary>
    public class Users
    {
        [DbKey]
        public Int64 ID { get; set; }
        public String USERGUID { get; set; }
        public String USERNAME { get; set; }
        public String LOGINNAME { get; set; }
        public String USERCODE { get; set; }
        /// <summary>
        /// GRADE is a plain Int32, unlike the other numeric columns, so it reads 0 rather than null
        /// when unset.
        /// </summary>
        public Int32 GRADE { get; set; }
        public String EMAIL { get; set; }
        public String PASSWORD { get; set; }
        public String EMAILTESTCODE { get; set; }
        public DateTime? EMAILTESTTIME { get; set; }
        public Int32? USERTYPE { get; set; }
        public String PROVICE { get; set; }
        public Int32? REGSOURCE { get; set; }
        public String DIYCODE { get; set; }
        public DateTime? LASTLOGINTIME { get; set; }
        public DateTime? BEFORELOGINTIME { get; set; }
        /// <summary>
        /// This TOKEN is a column on the user row, kept apart from the UserToken table.
        /// </summary>
        public String TOKEN { get; set; }
        public Int32? ISACTIVE { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
