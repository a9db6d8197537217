namespace fyyweb
{
    public partial class download
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
