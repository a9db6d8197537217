/*
 * Works out the left navigation's per-user state from the current user's DIYCODE flag string in
 * SessionBIZ, where a '1' at a position turns a feature on. The hosting page sets MenuID and
 * SubMenuID, and the public helpers compare them against each menu to return CSS class names or an
 * inline display style. Menus 1 to 6 map to DIYCODE characters 0 to 5. FetchViewPage reads later
 * positions to pick a menu's first enabled sub-page. The flag-based helpers call
 * SessionBIZ.FetchCurrUser() on every check rather than caching the user.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Business;

namespace fyyweb.uc
{
    /// <summary>
    /// 本菜单控件顺序规则如下指定：
    /// 所有菜单都有个唯一的菜单ID来实现子菜单的联动展示和定位
    /// 根据用户的权限，展示的页面顺序按照如下顺序：先菜单，再子菜单
    /// 当菜单有权限时，子菜单展示权限中的第一个有权限的首页
    /// 使用时需要分别为MenuID 和 SubMenuID 赋值
    /// 根据赋值来实现效果
    /// </summary>
    public partial class NAV : System.Web.UI.UserControl
    {

        #region "Public"
        /// <summary>
        /// Set by the hosting page. IS_SelectMenu and IS_SubMenuDisplay compare against it, and it
        /// is also passed to IS_VIEW to decide whether other submenus may open.
        /// </summary>
        private int _MenuID;
        /// <summary>
        /// 菜单ID
        /// </summary>
        public int MenuID
        {
            get { return _MenuID; }
            set{_MenuID =value;}
        }

   
        /// <summary>
        /// Read only by IS_SubMenuCur. It stays 0 until the page assigns it.
        /// </summary>
        private int _SubMenuID;
        /// <summary>
        /// 子菜单ID
        /// </summary>
        public int SubMenuID
        {
            get { return _SubMenuID; }
            set { _SubMenuID = value; }
        }

        private string _List_Load_Type = "1";
        /// <summary>
        /// 增量加载（1）还是全部加载（2）
        /// </summary>
        public string List_Load_Type
        {
            get { return _List_Load_Type; }
            set { _List_Load_Type = value; }
        }
   
       


        protected void Page_Load(object sender, EventArgs e)
        {
            // Returns early when DIYCODE is empty or shorter than 66 characters, so the reads at
            // positions 6 and 7 below never run past the end of the string.
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE)) { return; }
            if (SessionBIZ.FetchCurrUser().DIYCODE.Length < 66) { return; }
            if (SessionBIZ.FetchCurrUser().DIYCODE[6] == '1') //工作计划是否增量加载
            {
                _List_Load_Type = "1";
                return;
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[7] == '1') //档案管理是否增量加载
            {
                _List_Load_Type = "1";
                return;
            }
        }


        /// <summary>
        /// 判断是否选中
        /// </summary>
        /// <param name="menuID"></param>
        /// <returns></returns>
        public string IS_SelectMenu(int menuID)
        {
            // Returns both class names as one space-separated string so the element gets both; any
            // other id yields an empty string.
            if (this._MenuID == menuID) return "currentDd currentDt";
            return String.Empty;
        }

        /// <summary>
        /// 判断是否展示
        /// </summary>
        /// <param name="menuID"></param>
        /// <returns></returns>
        public string IS_SubMenuDisplay(int menuID)
        {
            if (this._MenuID == menuID)
            {
                return "style=\"display:block\"";
            }
            else
            {
                // When the current menu itself is enabled, or is menu 7, which IS_VIEW always
                // accepts, no other submenu is opened.
                if (IS_VIEW(this._MenuID)) { return String.Empty; }
                if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE)) { return String.Empty; }
                // At least six flag characters are needed before the loop reads positions 0 to 5.
                if (SessionBIZ.FetchCurrUser().DIYCODE.Length < 6) { return String.Empty; }
                // Opens only the first enabled menu among positions 0 to 5. For example, with
                // MenuID 2 and DIYCODE starting "0001", IS_VIEW(2) is false, the loop stops at
                // index 3, and menuID 4 gets display:block while every other id gets an empty
                // string. If none of the six is '1', the result is empty.
                for (int i = 0; i < 6; i++)
                {
                    if (SessionBIZ.FetchCurrUser().DIYCODE[i] == '1')
                    {
                        if (menuID == i + 1)
                        {
                            return "style=\"display:block\"";
                        }
                        else
                        {
                            return String.Empty;
                        }
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// 判断是不是当前菜单
        /// </summary>
        /// <param name="subMenuID"></param>
        /// <returns></returns>
        public string IS_SubMenuCur(int subMenuID)
        {
            // Uses the SubMenuID property, which reads the same backing field.
            if (this.SubMenuID == subMenuID) { return "curSubNav"; }
            return String.Empty;
        }
        /// <summary>
        /// Maps the 1-based menu number sn to DIYCODE character sn-1. For example, sn 3 with
        /// DIYCODE "001..." reads index 2 and returns true.
        /// </summary>
        public bool IS_VIEW(int sn)
        {
            if (sn == 7) return true;
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE)) { return false; }
            // Out-of-range numbers, including 0 and negatives, count as not visible instead of
            // throwing.
            if (sn < 1 || sn > SessionBIZ.FetchCurrUser().DIYCODE.Length) { return false; }
            if (SessionBIZ.FetchCurrUser().DIYCODE[sn - 1] != '1') { return false; }

            return true;
        }

        /// <summary>
        /// 获取菜单的默认查看页
        /// 规则为：按照用户权限菜单的默认顺序
        /// </summary>
        /// <param name="funcode"></param>
        /// <returns></returns>
        public string FetchViewPage(int funcode)
        {
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE)) { return string.Empty; }
            // The 66-character minimum covers every index read in the switch below, the highest
            // being 25.
            if (SessionBIZ.FetchCurrUser().DIYCODE.Length < 66) { return string.Empty; }

            // Each case tests its menu's flag positions in a fixed order and returns the first
            // enabled page. For example, funcode 2 with DIYCODE[11] '0' and DIYCODE[12] '1' gives
            // "plantimeline.html".
            switch (funcode)
            {
                case 1:
                    if (SessionBIZ.FetchCurrUser().DIYCODE[8] == '1') { return "diarylist.html"; }//日记
                    if (SessionBIZ.FetchCurrUser().DIYCODE[9] == '1') { return "diarytimeline.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[10] == '1') { return "diarycld.html"; }
                    break;
                case 2:
                    if (SessionBIZ.FetchCurrUser().DIYCODE[11] == '1') { return "todolist.html"; }//计划
                    if (SessionBIZ.FetchCurrUser().DIYCODE[12] == '1') { return "plantimeline.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[13] == '1') { return "quadrant.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[14] == '1') { return "calendar.html"; }
                    break;
                case 3:
                    if (SessionBIZ.FetchCurrUser().DIYCODE[15] == '1') { return "eventlist.html"; }//事件
                    if (SessionBIZ.FetchCurrUser().DIYCODE[16] == '1') { return "eventtimeline.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[17] == '1') { return "eventgrid.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[18] == '1') { return "eventcld.html"; }
                    break;
                case 4://流水账
                    if (SessionBIZ.FetchCurrUser().DIYCODE[19] == '1') { return "accountlist.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[20] == '1') { return "accounttimeline.html"; }
                    break;
                case 5://档案管理
                    if (SessionBIZ.FetchCurrUser().DIYCODE[21] == '1') { return "doclist.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[22] == '1') { return "doctimeline.html"; }
                    if (SessionBIZ.FetchCurrUser().DIYCODE[23] == '1') { return "doctreelist.html"; }
                    break;
                case 6:
                    if (SessionBIZ.FetchCurrUser().DIYCODE[24] == '1') { return "personlist.html"; }//联系人
                    if (SessionBIZ.FetchCurrUser().DIYCODE[25] == '1') { return "teamtreelist.html"; }
                    break;
                default:
                    break;
            }

            // Reached for funcodes outside 1 to 6 and for menus whose sub-page flags are all off.
            return String.Empty;
        }
        #endregion
    }
}
