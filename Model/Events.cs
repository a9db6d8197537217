/*
 * Declares the Events row type, one property per column, read and written through the
 * Logic<Events> field of Callano_DbContext; nullable types let a column hold no value.
 */
namespace Model
{
    using System;
    using Fdb.Common;

    /// <summary>
    /// Events:事件信息
    /// </summary>
    public class Events
    {
        /// <summary>
        /// ID is the column marked with DbKey.
        /// </summary>
        [DbKey]
        public Int64 ID { get; set; }
        public String EVEGUID { get; set; }
        public String BIGTYPE { get; set; }
        public String SMALLTYPE { get; set; }
        public DateTime? WHENTIME { get; set; }
        public String CONTENT { get; set; }
        public String CONTENT2 { get; set; }
        public Int32? ISTX { get; set; }
        public String TXTYPE { get; set; }
        public String TXREP { get; set; }
        public DateTime? TXTIME { get; set; }
        public DateTime? TXENDTIME { get; set; }
        public String PERSONIDS { get; set; }
        public Int32? PLANID { get; set; }
        public Int32? STAR { get; set; }
        public String AFFIXGUID { get; set; }
        public Int32? AUTHTYPE { get; set; }
        public Int32? ISDEFAULTAUTH { get; set; }
        /// <summary>
        /// On SQLite, Callano_DbContext adds this column at startup when the table lacks it.
        /// </summary>
        public Int32? ISCHECKIN { get; set; }
        public Int32? USERID { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
