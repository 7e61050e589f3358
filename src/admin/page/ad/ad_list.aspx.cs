/*
 * Prepares the ad list page. After the role check, the first load fills the state and ad-type
 * filter dropdowns the same way the edit page does, and any failure is logged and shown as an
 * alert.
 */
using Common;
using Common.Define;
using static Common.Define.Configure;
using System;
using System.Linq;
using System.Web;

namespace velroVik.admin.page.ad
{
    public partial class ad_list : BasePage
    {
        /// <summary>
        /// Handed to CheckRole together with this page's path.
        /// </summary>
        public bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            // The dropdowns are filled only on the first request, so postbacks keep the chosen
            // filters.
            if (!IsPostBack)
            {
                Bind();
            }
        }

        private void Bind()
        {
            try
            {
                ddlState.DataSource = ListTypeForEnum<ADState>();
                BasePage.ddlBind(ddlState, "text", "value", ((int)ChooseItem.ALL).ToString());
                var adtList = db.AD_Type.Where(a => a.isDelete == (int)ComDel.Exist).ToList();
                ddlAdTypeId.DataSource = adtList;
                BasePage.ddlBind(ddlAdTypeId, "typeName", "id", ((int)ChooseItem.ALL).ToString());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
    }
}
