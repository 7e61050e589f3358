namespace velroVik.admin.page.ad
{
    public partial class ad_list
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.DropDownList ddlAdTypeId;

        protected global::System.Web.UI.WebControls.DropDownList ddlState;
    }
}
