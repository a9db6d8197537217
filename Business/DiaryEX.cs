/*
 * Wraps a Diary in a subclass that copies its stored fields and adds an operation type and a user
 * name for the caller to fill in.
 */
using System.Data.Common;
using Model;

namespace Business
{
    /// <summary>
    /// 扩展Diary
    /// </summary>
    public class DiaryEX : Diary
    {
        /// <summary>
        /// Copies each listed property from the given diary. A null diary throws on the first
        /// access, and OPTYPE and USERNAME keep their defaults of 0 and null.
        /// </summary>
        public DiaryEX(Diary diary)
        {
            ID = diary.ID;
            DIAGUID = diary.DIAGUID;
            DATE = diary.DATE;
            WEEK = diary.WEEK;
            LUNARDATE = diary.LUNARDATE;
            WEATHER = diary.WEATHER;
            MOOD = diary.MOOD;
            CONTENT = diary.CONTENT;
            CONTENT2 = diary.CONTENT2;
            AFFIXGUID = diary.AFFIXGUID;
            AUTHTYPE = diary.AUTHTYPE;
            ISDEFAULTAUTH = diary.ISDEFAULTAUTH;
            USERID = diary.USERID;
            ADDTIME = diary.ADDTIME;
            EDITTIME = diary.EDITTIME;
        }

        /// <summary>
        /// 操作类型
        /// </summary>
        public int OPTYPE { set; get; }

        public string USERNAME { set; get; }
    }
}
