/*
 * Code-behind for a page that declares TOP, seven NAV instances and a DELBOX. ASP.NET binds each
 * field by control ID, and the empty Page_Load adds no logic.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace fyyweb.biz.dic
{
    public partial class diclist : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected fyyweb.uc.TOP topnav;
        protected fyyweb.uc.NAV leftnav;
        /// <summary>
        /// NAV1 through NAV6 and leftnav are distinct NAV instances, so selecting a menu in one
        /// does not change the others.
        /// </summary>
        protected fyyweb.uc.NAV NAV1;
        protected fyyweb.uc.NAV NAV4;
        protected fyyweb.uc.NAV NAV2;
        protected fyyweb.uc.NAV NAV3;
        protected fyyweb.uc.NAV NAV5;
        protected fyyweb.uc.NAV NAV6;
        protected fyyweb.uc.DELBOX delbox1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
