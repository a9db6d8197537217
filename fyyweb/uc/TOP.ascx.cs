/*
 * Marks the active top menu: the hosting page sets MenuId, and IS_SelectMenu returns the "curNav"
 * class only for the matching id.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace fyyweb.uc
{
    /// <summary>
    /// 依托控制器和顶级菜单实现效果
    /// </summary>
    public partial class TOP : System.Web.UI.UserControl
    {
        public int MenuId { get { return _MenuID; } set { _MenuID = value; } }
        public string Css { get; set; }
        /// <summary>
        /// Starts at int.MinValue, so no menu is highlighted until MenuId is set, unless a caller
        /// passes int.MinValue itself.
        /// </summary>
        private int _MenuID = int.MinValue;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 菜单的样式
        /// </summary>
        /// <param name="menuID"></param>
        /// <returns></returns>
        public string IS_SelectMenu(int menuID)
        {
            if (this._MenuID == menuID) return "curNav";
            return String.Empty;
        }


    }
}
