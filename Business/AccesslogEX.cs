/*
 * Wraps a copy of an access log entry so it can also carry a page name, which the base type lacks.
 */
using Model;
namespace Business
{
    public class AccesslogEX:Accesslog
    {
        public AccesslogEX(Accesslog accesslog)
        {
            this.ID = accesslog.ID;
            this.USERID = accesslog.USERID;
            this.URL = accesslog.URL;
            this.MODULE = accesslog.MODULE;
            this.IP = accesslog.IP;
            this.ACCESSTIME = accesslog.ACCESSTIME;
            this.REFER_URL = accesslog.REFER_URL;
            this.FROMSS = accesslog.FROMSS;

        }
        /// <summary>
        /// The copy constructor leaves this unset, so it stays null until a caller fills it in.
        /// </summary>
        public string PAGENAME
        {
            get;
            set;
        }
    }
}
