/*
 * Extends the Account record with display fields such as category, book, person, plan and user
 * names, which are filled in separately from the stored row. The constructor copies all twenty
 * Account properties one by one, so a property later added to Account stays at its default here
 * unless a matching assignment is added. The extra members start as null or 0 and are set by
 * callers after construction.
 */
using System;

namespace Model
{
    public class AccountEX : Account
    {
        /// <summary>
        /// This is the only constructor, so an AccountEX can only be built from an existing
        /// Account, and passing null throws NullReferenceException on the first read.
        /// </summary>
        public AccountEX(Account account)
        {
            ID = account.ID;
            ACCGUID = account.ACCGUID;
            BIGTYPE = account.BIGTYPE;
            SMALLTYPE = account.SMALLTYPE;
            WHENTIME = account.WHENTIME;
            MONEY = account.MONEY;
            BOOKCODE = account.BOOKCODE;
            BALANCE = account.BALANCE;

            CONTENT = account.CONTENT;
            CONTENT2 = account.CONTENT2;
            PERSONIDS = account.PERSONIDS;
            PLANID = account.PLANID;
            STAR = account.STAR;
            NOJRSZ = account.NOJRSZ;
            AFFIXGUID = account.AFFIXGUID;

            AUTHTYPE = account.AUTHTYPE;
            ISDEFAULTAUTH = account.ISDEFAULTAUTH;
            USERID = account.USERID;
            ADDTIME = account.ADDTIME;
            EDITTIME = account.EDITTIME;
        }

        /// <summary>
        /// 大类别名称
        /// </summary>
        public String BIGTYPETEXT { get; set; }
        public String BIGTYPEGUID { get; set; }
        /// <summary>
        /// 小类别名称
        /// </summary>
        public String SMALLTYPETEXT { get; set; }
        public String SMALLTYPEGUID { get; set; }
        /// <summary>
        /// 账本名称
        /// </summary>
        public String BOOKTEXT { get; set; }
        /// <summary>
        /// Non-nullable 64-bit id, unlike the string BOOKCODE copied from the base, so it reads 0
        /// until a caller sets it.
        /// </summary>
        public Int64 BOOKID { get; set; }
        /// <summary>
        /// 人员 名称
        /// </summary>
        public String PERSONNAMES { get; set; }
        /// <summary>
        /// 计划GUID
        /// </summary>
        public String PLANGUID { get; set; }
        /// <summary>
        /// 计划名称
        /// </summary>
        public String PLANNAME { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public String USERNAME { get; set; }

        /// <summary>
        /// 操作类型，value
        /// </summary>
        public int OPTYPE { get; set; }
    }
}
