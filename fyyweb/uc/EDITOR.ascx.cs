/*
 * On load, sets three flags, held as the text "true" or "false", from the current user's type, the
 * configured CSS name and the deploy mode. BIZID and the two ENABLE_ fields are not touched here.
 */
using System;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Business;

using Model;

namespace fyyweb.uc
{
    public partial class EDITOR : System.Web.UI.UserControl
    {
        public int BIZID; //editor业务ID

        public int ENABLE_DRAFT = 1;
        public int ENABLE_UPLOAD = 1;

        public string ISLOCAL = "false";
        public string UPLOADABLE = "false";
        public string ISDARKMODE = "false";

        /// <summary>
        /// Each flag starts as "false" from its initializer and is only switched to "true", never
        /// back.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionBIZ.FetchCurrUser ().USERTYPE == 100)
            {
                UPLOADABLE = "true";
            }

            if (SettingBIZ.CssName == "-black")
            {
                ISDARKMODE = "true";
            }

            // Calling Equals on the literal gives false, not an exception, when DeployMode is
            // null.
            if ("local".Equals(SettingBIZ.DeployMode))
            {
                ISLOCAL = "true";
            }
            
        }
    }
}
