/*
 * Code-behind for a page that exposes only the form and the TOP and NAV controls as fields. Its
 * empty Page_Load leaves all behavior to those controls.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace fyyweb.biz.account
{
    public partial class accountimport : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected fyyweb.uc.TOP topnav;
        protected fyyweb.uc.NAV leftnav;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
