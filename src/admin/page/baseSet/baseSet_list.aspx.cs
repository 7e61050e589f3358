/*
 * Edits the single settings row, taken as the first Sys_BaseSet record. On the first request
 * BindHelper copies that record's values onto the page controls. On submit, the click handler
 * reads the record again, copies the control values back onto it and saves it through baseDao,
 * reporting the outcome in an alert.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.Entity;
using Common;
using Common.Define;
using Common.API;
using Model;
using System.Data.SqlClient;


namespace velroVik.admin.page.baseSet
{
    public class baseSet_list : BasePage
    {
        /// <summary>
        /// These control fields are bound by ID from the page markup, and BindHelper fills them and
        /// reads them.
        /// </summary>
        protected HtmlHead Head1;
        protected HtmlForm baseSetForm;
        protected TextBox txtMaxPacketCount;
        protected TextBox txtSeePercent;
        protected TextBox txtSharePercent;
        protected TextBox txtRecommendPercent;
        protected TextBox txtMinWithAmount;
        protected TextBox txtWithFeePrecrnt;
        protected TextBox txtRecommendFrozenDays;
        protected HiddenField hfddefaultShopLogo;
        protected Button btnSubmit;
        BaseDao<Sys_BaseSet> baseDao = new BaseDao<Sys_BaseSet>();

        #region 页面事件

        /// <summary>
        /// 页面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, checkRights);
            // Binding only on the first load keeps posted values from being overwritten before
            // btnSubmit_Click reads them.
            if (!IsPostBack)
            {
                // With no row, null is what reaches the binder.
                var baseSet = db.Sys_BaseSet.FirstOrDefault();
                BindHelper.EntityBindingToControls(baseSet, this.Page.Controls);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // With checkRights set, saving needs the "put" button permission; without it an alert is
                // shown and nothing is written.
                if (checkRights && !permission.buttonIds.Split(',').Contains(((int)Configure.operEnum.put).ToString()))
                {
                    PageHelper.Alert("提示！", StatusCodeEnum.Forbidden.GetEnumText());
                    return;
                }
                // The record is read again on the post rather than kept between requests.
                var baseSet = db.Sys_BaseSet.FirstOrDefault();
                SetValue(baseSet);

                bool result = baseDao.Update(baseSet);
                if (result)
                {
                    PageHelper.Alert("提示！", "更新成功！");
                }
                else
                {
                    PageHelper.Alert("提示！", "更新失败！");
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported with a generic alert.
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "更新失败，请重试！");
            }
        }

        #endregion

        #region 数据处理

        /// <summary>
        /// 将控件值赋予model
        /// </summary>
        /// <param name="baseSet"></param>
        private void SetValue(Sys_BaseSet baseSet)
        {
            // Pulls the control values into the entity; saving is left to the caller.
            BindHelper.EntityGetFromControls(baseSet, this.Page.Controls);
        }

        #endregion
    }
}
