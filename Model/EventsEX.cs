/*
 * Extends Events with display text and identifiers for the big and small categories, reminder
 * type, people and plan, plus a user name and an operation type. The copying constructor assigns
 * the listed Events members one by one, so any Events member not listed there stays at its
 * default. The parameterless constructor leaves everything at defaults, which lets a JSON
 * deserializer or an object initializer create an empty instance and fill it in.
 */
using System;

namespace Model
{
    public class EventsEX:Events
    {
        public EventsEX()
        {
        }

        /// <summary>
        /// A null events argument throws NullReferenceException on the first property read.
        /// </summary>
        public EventsEX(Events events)
        {
            ID = events.ID;
            EVEGUID = events.EVEGUID;
            BIGTYPE = events.BIGTYPE;
            SMALLTYPE = events.SMALLTYPE;
            WHENTIME = events.WHENTIME;
            CONTENT = events.CONTENT;
            CONTENT2 = events.CONTENT2;
            ISTX = events.ISTX;
            TXTYPE = events.TXTYPE;
            TXREP = events.TXREP;
            TXTIME = events.TXTIME;
            TXENDTIME = events.TXENDTIME;
            PERSONIDS = events.PERSONIDS;
            PLANID = events.PLANID;
            STAR = events.STAR;
            AUTHTYPE = events.AUTHTYPE;
            ISDEFAULTAUTH = events.ISDEFAULTAUTH;
            USERID = events.USERID;
            ADDTIME = events.ADDTIME;
            EDITTIME = events.EDITTIME;
        }

        public String BIGTYPETEXT { get; set; }
        public String BIGTYPEGUID { get; set; }
        public String SMALLTYPETEXT { get; set; }
        public String SMALLTYPEGUID { get; set; }

        public String TXTYPETEXT { get; set; }
        /// <summary>
        /// A nullable 64-bit id, so it stays null rather than 0 when no reminder type has been
        /// looked up.
        /// </summary>
        public Int64? TXTYPEID { get; set; }

        /// <summary>
        /// 人员 名称
        /// </summary>
        public String PERSONNAMES { get; set; }
        public String PLANNAME { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public String USERNAME { get; set; }

        /// <summary>
        /// 操作类型，value
        /// </summary>
        public int? OPTYPE { get; set; }
    }
}
