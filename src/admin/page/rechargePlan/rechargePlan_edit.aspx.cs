/*
 * Code-behind for the recharge plan edit form. On load it checks the role for this page, reads
 * editId from the encoded paramsP query value and, on first display, fills the controls from the
 * stored plan. On submit it looks up a plan with the same trimmed name, then inserts a new plan
 * when editId is 0 or updates the existing one. Each path is guarded by its button permission
 * unless isCheck is false. A successful save writes an operation log and redirects to the list
 * page with the same query string; otherwise an alert is shown and the form stays.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Transactions;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.rechargePlan
{
    public partial class rechargePlan_edit : BasePage
    {
        BaseDao<Sys_RechargePlan> baseDao = new BaseDao<Sys_RechargePlan>();
        /// <summary>
        /// 0 means a new plan; any other value is the id of the plan being edited.
        /// </summary>
        int editId = 0;
        /// <summary>
        /// When false, the Add and Update permission checks in btnSubmit_Click are skipped; it is
        /// also passed to CheckRole.
        /// </summary>
        bool isCheck = true;
        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(System.Web.HttpContext.Current.Request.FilePath, isCheck);
            // paramsP holds a nested query string: for example paramsP=editId%3D5 arrives as
            // "editId=5" and parses to editId 5. This runs on postbacks too, so btnSubmit_Click
            // sees the same editId.
            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(Request.QueryString["paramsP"]);
            // A missing or empty editId gives 0; a non-numeric value makes Convert.ToInt32 throw.
            editId = string.IsNullOrEmpty(queryString["editId"]) ? 0 : Convert.ToInt32(queryString["editId"]);
            // Binding only on the first request keeps the values the user typed when the form
            // posts back.
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 初始化页面
        /// </summary>
        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_RechargePlan rechargePlan = baseDao.GetById(editId);

                    // 指定值绑定到相应的 WebControl 控件中
                    BindHelper.EntityBindingToControls(rechargePlan, this.Page.Controls);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        /// <summary>
        /// 表单提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // 判断充值方案是否已存在
                Sys_RechargePlan query = new Sys_RechargePlan();
                // Trimming means a name typed with extra leading or trailing spaces still matches
                // an existing plan.
                query.rpName = txtRpName.Text.Trim();
                Sys_RechargePlan sameNamePlan = baseDao.GetEntityByQuery(query);
                Sys_RechargePlan rechargePlan = null;
                bool saveSuccess;
                // 若Id为0，新增数据
                if (editId == 0)
                {
                    // buttonIds is split on commas, so the Add code must match a whole item: with
                    // "3,12", a code of 1 does not match even though the text contains "1".
                    if (isCheck == false || permission.buttonIds.Split(',').Contains(((int)buttonEnum.Add).ToString()))
                    {
                        // 判断充值方案是否已存在
                        if (sameNamePlan == null)
                        {
                            rechargePlan = new Sys_RechargePlan();
                            SetValue(rechargePlan);
                            // The insert time is stored as text in yyyy-MM-dd HH:mm:ss form, using
                            // server local time.
                            rechargePlan.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            saveSuccess = baseDao.Insert(rechargePlan);
                            if (saveSuccess)
                            {
                                //添加修改日志
                                SetLog.SetOperLog(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "充值方案编辑", (int)buttonEnum.Add, rechargePlan);
                                // Passing false lets the request finish without a thread abort, so
                                // this catch block is not triggered by the redirect.
                                Response.Redirect("rechargePlan_list.aspx" + System.Web.HttpContext.Current.Request.Url.Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "充值方案已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NoPermission));
                    }
                }
                else
                {
                    // 编辑
                    if (isCheck == false || permission.buttonIds.Split(',').Contains(((int)buttonEnum.Update).ToString()))
                    {
                        rechargePlan = baseDao.GetById(editId);
                        // 判断充值方案是否已存在
                        if (sameNamePlan == null || (sameNamePlan != null && rechargePlan.rpName == txtRpName.Text.Trim()))
                        {
                            // The copy is taken before SetValue overwrites the entity, so the log
                            // receives both the new and the previous values.
                            Sys_RechargePlan oldValue = BindHelper.CloneV2<Sys_RechargePlan, Sys_RechargePlan>.Trans(rechargePlan);
                            SetValue(rechargePlan);

                            saveSuccess = baseDao.Update(rechargePlan);
                            if (saveSuccess)
                            {
                                //添加修改日志
                                SetLog.SetOperLog(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "充值方案编辑", (int)buttonEnum.Update, rechargePlan, oldValue);
                                Response.Redirect("rechargePlan_list.aspx" + System.Web.HttpContext.Current.Request.Url.Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "充值方案已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NoPermission));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// Copies the form controls' values onto the entity; Bind does the reverse with
        /// EntityBindingToControls.
        /// </summary>
        private void SetValue(Sys_RechargePlan rechargePlan)
        {
            //将控件的值赋到表实体
            BindHelper.EntityGetFromControls(rechargePlan, this.Page.Controls);
        }
    }
}
