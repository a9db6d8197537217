/*
 * Code-behind for an entry page with two NAV controls plus EDITOR, SELBOX and AUTHORITY controls.
 * Fields are bound by control ID, and Page_Load is empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace fyyweb.biz.events
{
    public partial class eventadd : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected fyyweb.uc.TOP topnav;
        protected fyyweb.uc.NAV leftnav;
        /// <summary>
        /// NAV1 is independent of leftnav; each keeps its own MenuID and SubMenuID.
        /// </summary>
        protected fyyweb.uc.NAV NAV1;
        protected fyyweb.uc.EDITOR editorRJ;
        protected fyyweb.uc.SELBOX selbox1;
        protected fyyweb.uc.AUTHORITY authority1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
