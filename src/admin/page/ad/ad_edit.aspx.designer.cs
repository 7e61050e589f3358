namespace velroVik.admin.page.ad
{
    public partial class ad_edit
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm typeForm;

        protected global::System.Web.UI.WebControls.TextBox txtAdTitle;

        protected global::System.Web.UI.WebControls.DropDownList ddlAdTypeId;

        protected global::System.Web.UI.WebControls.HiddenField hfdpics;

        protected global::System.Web.UI.WebControls.HiddenField hfVideo;

        protected global::System.Web.UI.WebControls.TextBox txtDetail2;

        protected global::System.Web.UI.WebControls.DropDownList ddlState;

        protected global::System.Web.UI.WebControls.TextBox txtInsDateTime;
    }
}
