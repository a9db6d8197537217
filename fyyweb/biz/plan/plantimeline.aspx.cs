/*
 * Code-behind for a page that holds the TOP, NAV, DELBOX and QUERY controls. Each protected field
 * is bound by matching ID, and Page_Load does no work.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace fyyweb.biz.plan
{
    public partial class plantimeline : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected fyyweb.uc.TOP topnav;
        protected fyyweb.uc.NAV leftnav;
        protected fyyweb.uc.DELBOX delbox1;
        protected fyyweb.uc.QUERY query1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
