/*
 * Wraps a Person for output: the constructor copies each Person field it lists onto the new
 * object, and two extra strings carry display text alongside those fields.
 */
using Fdb;
using Model;

namespace Business
{
    public class PersonEX : Person
    {
        /// <summary>
        /// Any Person member not listed here keeps its default value on the copy.
        /// </summary>
        public PersonEX(Person person)
        {
            this.ID = person.ID;
            this.PERGUID = person.PERGUID;
            this.PERSONNAME = person.PERSONNAME;
            this.SEX = person.SEX;
            this.PHONE = person.PHONE;
            this.EMAIL = person.EMAIL;
            this.BIRTHDAY = person.BIRTHDAY;
            this.PERSONTYPE = person.PERSONTYPE;
            this.USERCODE = person.USERCODE;
            this.STATUS = person.STATUS;
            this.INTRO = person.INTRO;
            this.STAR = person.STAR;
            this.USERID = person.USERID;
            this.ADDTIME = person.ADDTIME;
            this.EDITTIME = person.EDITTIME;
        }

        public string PERSONTYPETEXT { get; set; }
        public string USERNAME { get; set; }
    }
}
