namespace velroVik.admin.page.team
{
    public partial class team_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
