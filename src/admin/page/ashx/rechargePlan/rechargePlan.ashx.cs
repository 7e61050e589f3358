/*
 * Serves the AJAX requests of the admin recharge plan page, where the act request parameter
 * selects getList, del, delRange or edit, and any other value makes this method write nothing.
 * Role access for the list page is checked before dispatch. The delete and edit branches also look
 * for their button id in permission.buttonIds unless isCheck is false. Each branch reads
 * Sys_RechargePlan rows through db or the BaseDao, answers JSON and records an operation log entry
 * named from the referrer page. Exceptions are logged and answered as an InternalServerError
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;

namespace velroVik.admin.page.ashx.rechargePlan
{
    /// <summary>
    /// rechargePlan 的摘要说明
    /// </summary>
    public class rechargePlan : BaseHandle
    {
        /// <summary>
        /// When false, the del, delRange and edit branches skip their button permission test, and
        /// the flag is also passed on to CheckRole.
        /// </summary>
        private bool isCheck = true;

        /// <summary>
        /// The branches are independent if statements on act, so at most one of them runs for a
        /// request, and each one writes its own JSON response.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // The dao does by-id loads, deletes and updates; listing, counting and in-use checks
            // go through db directly.
            BaseDao<Sys_RechargePlan> dao = new BaseDao<Sys_RechargePlan>();

            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];

            //验证权限
            CheckRole("/admin/page/rechargePlan/rechargePlan_list.aspx", isCheck);

            #region 页面数据绑定
            if (act == "getList")
            {
                try
                {
                    // A missing value converts to 0. A pageNumber of 0 makes the row offset
                    // negative, so the first rows are returned.
                    int pageIndex = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // sortName is concatenated into ORDER BY, so it is kept only when it matches a
                    // Sys_RechargePlan property name, ignoring case. For example, "RPNAME" is kept
                    // and "foo" becomes id.
                    if (!string.IsNullOrEmpty(sortName) && !typeof(Sys_RechargePlan).GetProperties().Any(p => p.Name.Equals(sortName, StringComparison.OrdinalIgnoreCase)))
                    {
                        sortName = "id";
                    }
                    // Any order other than asc or desc becomes desc. Empty values fall through to
                    // the id and desc defaults where ORDER BY is built.
                    if (!string.IsNullOrEmpty(sortOrder) && !sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) && !sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase))
                    {
                        sortOrder = "desc";
                    }

                    // Throws when rpName is absent from the request, since Trim is called on the
                    // raw value; the catch below then answers an error result.
                    string rpName = context.Request.Params["rpName"].Trim();
                    // An absent isView, or a value of 0, means no isView filter is applied.
                    int isView = string.IsNullOrEmpty(context.Request.Params["isView"]) ? 0 : Convert.ToInt32(context.Request.Params["isView"]);

                    // Starting with 1=1 lets each optional filter be appended with a plain "and".
                    string where = " 1=1 ";
                    // The parameter value is wrapped in %, so the name matches anywhere inside
                    // rpName.
                    if (rpName != "")
                    {
                        where += " and rpName like @rpName";
                    }
                    if (isView != 0)
                    {
                        where += " and isView = " + isView + "";
                    }

                    // ROW_NUMBER numbers every filtered row in the chosen order, the outer query
                    // keeps rows after (pageIndex - 1) * pageSize, and TOP takes pageSize of them.
                    // For example, pageNumber 3 with pageSize 10 yields rows 21 to 30.
                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber, *";
                    sql += " FROM Sys_RechargePlan t ";
                    sql += " where " + where + "";
                    sql += ")A where rownumber > " + pageSize * (pageIndex - 1) + " order by rownumber";
                    // The @rpName parameter is supplied even when the where text does not use it.
                    List<Sys_RechargePlan> list = db.Database.SqlQuery<Sys_RechargePlan>(sql, new SqlParameter("@rpName", "%" + rpName + "%")).ToList();

                    // The count reuses the same where text, so total is the size of the whole
                    // filtered set and not just this page.
                    string oSql = "SELECT COUNT(*) FROM  Sys_RechargePlan where  " + where + "";
                    int total = db.Database.SqlQuery<int>(oSql, new SqlParameter("@rpName", "%" + rpName + "%")).FirstOrDefault();

                    string lists = JsonConvert.SerializeObject(list);
                    // Writes the list shape {"total":n,"rows":[...]}, which differs from the
                    // ResultData shape used for errors and by the other actions.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + lists + "}");
                    // The log page name is the last path segment of the referrer with its query
                    // string removed, e.g. ".../rechargePlan_list.aspx?x=1" gives
                    // "rechargePlan_list.aspx"; a request without a referrer logs an empty name.
                    SetLog.SetOperLog<Sys_RechargePlan>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "充值方案列表", (int)StatusLogEnum.List);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.InternalServerError, info = StatusCodeEnum.InternalServerError.GetEnumText() }));
                }
            }
            #endregion

            #region 页面操作函数

            #region --删除--
            if (act == "del")
            {
                // resultCode and resultMsg start as Success and are overwritten on refusal or
                // failure. The finally block copies them into rd, so the write after the try
                // always carries a status.
                ResultData rd = new ResultData();
                int resultCode = (int)StatusCodeEnum.Success;
                string resultMsg = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    // buttonIds is a comma-separated list compared entry by entry. For example,
                    // with buttonIds "1,12", an id of 2 does not match.
                    if (!isCheck || permission.buttonIds.Split(',').Contains(((int)StatusLogEnum.Del).ToString()))  //验证权限
                    {
                        int rpId = Convert.ToInt32(context.Request.Form["id"]);
                        //判断是否被使用
                        AD_RechargePlan obj1 = db.AD_RechargePlan.Where(b => b.rpId == rpId).FirstOrDefault();
                        if (obj1 == null)
                        {
                            Sys_RechargePlan obj = dao.GetById(rpId);
                            dao.Delete(obj);
                            // The deleted object is passed so that the log keeps its contents.
                            SetLog.SetOperLog<Sys_RechargePlan>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "充值方案列表", (int)StatusLogEnum.Del, obj);
                        }
                        else
                        {
                            resultCode = (int)StatusCodeEnum.AdIsUsed;
                            resultMsg = StatusCodeEnum.AdIsUsed.GetEnumText();
                        }
                    }
                    else
                    {
                        resultCode = (int)StatusCodeEnum.IsNotSuperAdmin;
                        resultMsg = StatusCodeEnum.IsNotSuperAdmin.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    resultCode = (int)StatusCodeEnum.InternalServerError;
                    resultMsg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    rd.statusCode = resultCode;
                    rd.info = resultMsg;
                }
                context.Response.Write(JsonConvert.SerializeObject(rd));
            }
            #endregion

            #region --批量删除--
            if (act == "delRange")
            {
                ResultData rd = new ResultData();
                int resultCode = (int)StatusCodeEnum.Success;
                string resultMsg = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Split(',').Contains(((int)StatusLogEnum.Del).ToString()))  //验证权限
                    {
                        // data is a comma-separated id list. A missing value makes Split throw,
                        // which is answered as InternalServerError.
                        string str = context.Request.Form["data"];
                        string[] idsStr = str.Split(',');
                        // An empty list deletes nothing but still reports Success.
                        if (str != "")
                        {
                            // Each id is trimmed, parsed and rejoined, so " 4 ,05" becomes "4,5".
                            // A non-numeric entry throws before anything is deleted.
                            str = string.Join(",", idsStr.Select(x => Convert.ToInt32(x.Trim())));
                            // The in-use check compares the parsed ids, so "1, 2" or "02" match too.
                            idsStr = str.Split(',');
                            //判断是否被使用
                            AD_RechargePlan obj1 = db.AD_RechargePlan.Where(b => idsStr.Contains(b.rpId.ToString())).FirstOrDefault();
                            if (obj1 == null)
                            {
                                // The rows are read before DeleteRange so that the log can hold
                                // the contents of everything removed.
                                string sql = "select * from Sys_RechargePlan where id in (" + str + ")";
                                List<Sys_RechargePlan> list = db.Database.SqlQuery<Sys_RechargePlan>(sql).ToList();
                                bool result = dao.DeleteRange(str);
                                SetLog.SetOperLog<Sys_RechargePlan>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "充值方案列表", (int)StatusLogEnum.DelRang, null, null, list);
                            }
                            else
                            {
                                resultCode = (int)StatusCodeEnum.AdIsUsed;
                                resultMsg = StatusCodeEnum.AdIsUsed.GetEnumText();
                            }
                        }
                    }
                    else
                    {
                        resultCode = (int)StatusCodeEnum.IsNotSuperAdmin;
                        resultMsg = StatusCodeEnum.IsNotSuperAdmin.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    resultCode = (int)StatusCodeEnum.InternalServerError;
                    resultMsg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    rd.statusCode = resultCode;
                    rd.info = resultMsg;
                }
                context.Response.Write(JsonConvert.SerializeObject(rd));
            }
            #endregion

            #region --修改--
            if (act == "edit")
            {
                ResultData rd = new ResultData();
                int resultCode = (int)StatusCodeEnum.Success;
                string resultMsg = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    if (!isCheck || permission.buttonIds.Split(',').Contains(((int)StatusLogEnum.Edit).ToString()))  //验证权限
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // A missing rpName field throws on Trim and is answered as
                        // InternalServerError.
                        string rpName = context.Request.Form["rpName"].Trim();
                        Sys_RechargePlan obj = dao.GetById(id);
                        // The clone is taken before any form values are applied, so the log
                        // receives both the old and the new state.
                        Sys_RechargePlan oldObj = BindHelper.CloneV2<Sys_RechargePlan, Sys_RechargePlan>.Trans(obj);
                        Sys_RechargePlan sameNamePlan = db.Sys_RechargePlan.Where(b => b.rpName == rpName).FirstOrDefault();
                        // The check passes when no plan has the name, or when the edited plan
                        // already had it. Saving without renaming is therefore not rejected as a
                        // duplicate of itself.
                        if (sameNamePlan == null || obj.rpName == rpName)
                        {
                            Type t = typeof(Sys_RechargePlan);
                            PropertyInfo[] pro = t.GetProperties();
                            // Every public property named by a non-empty form field is
                            // overwritten, including id. Missing or empty fields leave the stored
                            // value unchanged, so a property cannot be cleared through this form.
                            foreach (var p in pro)
                            {
                                string pName = p.Name;
                                object nValue = context.Request.Form[pName];
                                if (nValue != null && nValue.ToString() != "")
                                {
                                    // int and decimal properties are converted from the posted
                                    // text. For example, "12.50" becomes 12.50 for a decimal
                                    // property, and non-numeric text throws and is answered as
                                    // InternalServerError.
                                    if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                    {
                                        p.SetValue(obj, Convert.ToInt32(nValue));
                                    }
                                    else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                    {
                                        p.SetValue(obj, Convert.ToDecimal(nValue));
                                    }
                                    else
                                    {
                                        // Other properties receive the raw string. SetValue throws
                                        // for a property whose type is not string, and that is
                                        // answered as InternalServerError.
                                        p.SetValue(obj, nValue);
                                    }
                                }
                            }
                            dao.Update(obj);
                            //保存日志开始
                            SetLog.SetOperLog<Sys_RechargePlan>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "充值方案列表页面", (int)StatusLogEnum.Edit, obj, oldObj);
                            //保存日志结束
                        }
                        else
                        {
                            // Nothing is saved. The message states that the name already exists.
                            resultCode = (int)StatusCodeEnum.SuccessAndDoError;
                            resultMsg = "分类名称已存在";
                        }
                    }
                    else
                    {
                        resultCode = (int)StatusCodeEnum.IsNotSuperAdmin;
                        resultMsg = StatusCodeEnum.IsNotSuperAdmin.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    resultCode = (int)StatusCodeEnum.InternalServerError;
                    resultMsg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    rd.statusCode = resultCode;
                    rd.info = resultMsg;
                }
                context.Response.Write(JsonConvert.SerializeObject(rd));
            }
            #endregion

            #endregion
        }


        public bool IsReusable
        {
            get
            {
                // False tells ASP.NET not to reuse this handler instance for another request.
                return false;
            }
        }
    }
}
