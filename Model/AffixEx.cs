/*
 * Adds a business name and an optional record id to an Affix. The constructor copies each of the
 * ten Affix properties, and the two extra members stay null until the caller sets them.
 */
using System;

namespace Model
{
    public class AffixEx : Affix
    {
        public string BIZNAME { get; set; }
        public Int64? RecordID { get; set; }
        public AffixEx(Affix affix)
        {
            ID = affix.ID;
            AFFIXGUID = affix.AFFIXGUID;
            BIZID = affix.BIZID;
            CURNAME = affix.CURNAME;
            ORINAME = affix.ORINAME;
            THUNAME = affix.THUNAME;
            AFFIXTYPE = affix.AFFIXTYPE;
            USERID = affix.USERID;
            ADDTIME = affix.ADDTIME;
            EDITTIME = affix.EDITTIME;
        }
    }
}
