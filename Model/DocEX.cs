/*
 * Extends Doc with display fields for document type, plan and user name, plus an operation-type
 * value. The constructor copies each of Doc's fourteen properties, so a field added to Doc must
 * also be copied here or it stays at its default. There is no parameterless constructor, and a
 * null doc throws NullReferenceException.
 */
namespace Model
{
    public class DocEX: Doc
    {
        public DocEX(Doc doc)
        {
            ID = doc.ID;
            DOCGUID = doc.DOCGUID;
            TITLE = doc.TITLE;
            DOCTYPE = doc.DOCTYPE;
            CONTENT = doc.CONTENT;
            CONTENT2 = doc.CONTENT2;
            PLANID = doc.PLANID;
            STAR = doc.STAR;
            AFFIXGUID = doc.AFFIXGUID;
            AUTHTYPE = doc.AUTHTYPE;
            ISDEFAULTAUTH = doc.ISDEFAULTAUTH;
            USERID = doc.USERID;
            ADDTIME = doc.ADDTIME;
            EDITTIME = doc.EDITTIME;
        }

        /// <summary>
        /// 文档类别guid
        /// </summary>
        public string DOCTYPEGUID { get; set; }
        /// <summary>
        /// 文档类别text
        /// </summary>
        public string DOCTYPETEXT { get; set; }

        /// <summary>
        /// Plan GUID and name for display, set by callers, since Doc itself stores only the numeric
        /// PLANID.
        /// </summary>
        public string PLANGUID { get; set; }
        public string PLANNAME { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string USERNAME { get; set; }

        /// <summary>
        /// 操作类型，value
        /// </summary>
        public int OPTYPE { get; set; }
    }
}
