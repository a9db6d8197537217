/*
 * A bag of integer counters plus three string members, MClickNUMUSER, TUSERS and LUSERS, with no
 * logic of its own. Each value is whatever the filling code assigns, so unset counters read as 0
 * and unset strings stay null, which a serializer that omits nulls would leave out.
 */
namespace Model
{
    public class UserCountOBJ
    {
        public int VisitorNUM { get; set; }
        public int RegNUM { get; set; }
        public int DYNUM { get; set; }
        public int TClickNUM { get; set; }
        public int ADDTClickNUM { get; set; }
        public int NClickNUM { get; set; }
        public int WClickNUM { get; set; }
        public int ReturnNUM { get; set; }
        public int MClickNUM { get; set; }
        public string MClickNUMUSER { get; set; }
        public int AClickNUM { get; set; }
        public string TUSERS { get; set; }
        public string LUSERS { get; set; }
        public int ADOWNNUM { get; set; }
        public int ASETUPNUM { get; set; }
        public int PDOWNNUM { get; set; }
        public int PSETUPNUM { get; set; }
        public int COMMENTNUM { get; set; }
    }
}
