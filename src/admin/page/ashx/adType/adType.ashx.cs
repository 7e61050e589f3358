/*
 * Serves the admin ad type list page's AJAX calls for AD_Type records. AjaxProcess runs CheckRole
 * for the page, then dispatches on act to a paged and filtered list, a single delete, a batch
 * delete or an edit. Deletes are refused with SysError while any Shop_AD still refers to the type,
 * and edit refuses a name another type already uses. Every branch but getList checks a button id
 * in permission.buttonIds unless isCheck is false. Each of those branches writes a ResultData JSON
 * filled in its finally block, and changes are logged through SetLog with the old data where
 * available.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Common;
using Model;
using Newtonsoft.Json;
using velroVik.admin.page.ashx;
using Common.Define;
using Common.API;
namespace velroVik.admin.page.ashx.adType
{
    /// <summary>
    /// adType 的摘要说明
    /// </summary>
    public class adType : BaseHandle
    {
        /// <summary>
        /// 页面做了权限屏蔽，不需权限操作开关置于false
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// An act outside the four handled cases writes nothing after the role check.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<AD_Type> dao = new BaseDao<AD_Type>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/adType/adType_list.aspx", isCheck);
            switch (act)
            {
                case "getList": //广告类型分页数据 ——超管admin
                    #region
                    try
                    {
                        // Missing paging values become 0 through Convert.ToInt32; pageNumber 0
                        // gives a negative skip bound and so the first page.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//页码
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//每页记录数
                        string sortName = context.Request.Params["sortName"];//排序字段
                        string sortOrder = context.Request.Params["sortOrder"];//排序顺序
                        // sortName goes straight into ORDER BY, so only letters, digits and
                        // underscore pass; otherwise the list sorts by id. sortOrder accepts only
                        // asc or desc in any letter case and defaults to desc.
                        if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z0-9_]+$"))
                        {
                            sortName = null;
                        }
                        if (!string.IsNullOrEmpty(sortOrder) && !sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) && !sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase))
                        {
                            sortOrder = null;
                        }
                        // typeName must be sent: Trim on a missing parameter throws and the catch
                        // replies with Error. An empty or absent isView becomes 0, meaning no
                        // isView filter.
                        string typeName = context.Request.Params["typeName"].Trim();//分类名称
                        int isView = string.IsNullOrEmpty(context.Request.Params["isView"]) ? 0 : Convert.ToInt32(context.Request.Params["isView"]);//是否查看
                        // 1=1 lets each optional filter start with "and". The typeName parameter
                        // is passed to both queries even when the where clause does not use it.
                        string where = " 1=1 ";
                        if (typeName != "")
                        {
                            where += " and typeName like @typeName";
                        }
                        if (isView != 0)
                        {
                            where += " and isView = " + isView;
                        }
                        string sql = "";
                        // Same ROW_NUMBER paging as the ad list. pageSize 20 and pageNumber 2 keep
                        // rownumber > 20, and TOP 20 returns rows 21 to 40.
                        sql += "SELECT TOP " + pageSize + " * FROM ";
                        sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber, *";
                        sql += " FROM AD_Type t ";
                        sql += " where " + where;
                        sql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";
                        // A new SqlParameter is created for each query, since one parameter object
                        // can belong to only one command.
                        List<Model.AD_Type> datalist = db.Database.SqlQuery<Model.AD_Type>(sql, new SqlParameter("@typeName", "%" + typeName + "%")).ToList();

                        // The count uses the same where string, so total and rows agree on the
                        // filters.
                        string selnum = "SELECT COUNT(*) FROM  AD_Type where  " + where;
                        int totalCount = db.Database.SqlQuery<int>(selnum, new SqlParameter("@typeName", "%" + typeName + "%")).FirstOrDefault();
                        string result = JsonConvert.SerializeObject(datalist);
                        context.Response.Write("{\"total\":" + totalCount + ",\"rows\":" + result + "}");
                        // The log entry takes the calling page's file name from the Referer,
                        // dropping the path and query string; a request with no Referer logs an
                        // empty page name.
                        operLog = SetLog.SetOperLog<Model.AD_Type>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "分类列表", (int)Configure.ButtonId.广告类型列表, null);
                    }
                    catch (Exception ex)
                    {
                        // On failure the client gets an error result instead of a list.
                        LogHelper.ErrorLog(GetType(), ex);
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
                    }
                    #endregion
                    break;
                // Deletes one type only when no Shop_AD row has that adTypeId; otherwise nothing
                // is removed and SysError is returned.
                case "del": //分类删除——超管admin
                    #region
                    Model.ResultData resultmsg = new Model.ResultData();
                    int statusCode = (int)StatusCodeEnum.OK;
                    string info = StatusCodeEnum.OK.GetEnumText();
                    try
                    {
                        // Both delete cases require the id of Configure.ButtonId.分类删除 as a whole
                        // entry in the comma-separated buttonIds.
                        if (!isCheck || permission.buttonIds.Split(',').Contains(((int)Configure.ButtonId.分类删除).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);//分类Id
                            var shopadinfo = db.Shop_AD.FirstOrDefault(b => b.adTypeId == id);//有单位用着不能删除
                            if (shopadinfo == null)
                            {
                                // The loaded entity is deleted and also passed to the log as the
                                // removed data.
                                var olddata = dao.GetById(id);
                                dao.Delete(olddata);
                                operLog = SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "分类列表", (int)Configure.ButtonId.分类删除, olddata);
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.SysError;
                                info = StatusCodeEnum.SysError.GetEnumText();
                            }
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.NotAuthority;
                            info = StatusCodeEnum.NotAuthority.GetEnumText();
                        }
                    }
                    catch (Exception ex)
                    {
                        statusCode = (int)StatusCodeEnum.Error;
                        info = StatusCodeEnum.Error.GetEnumText();
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    finally
                    {
                        resultmsg.statusCode = statusCode;
                        resultmsg.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultmsg));
                    #endregion
                    break;
                // Batch delete of a comma-separated id list. An empty data string skips all work
                // and still replies OK.
                case "delRange"://批量删除——超管admin
                    resultmsg = new ResultData();
                    statusCode = (int)StatusCodeEnum.OK;
                    info = StatusCodeEnum.OK.GetEnumText();
                    try
                    {
                        if (!isCheck || permission.buttonIds.Split(',').Contains(((int)Configure.ButtonId.分类删除).ToString()))
                        {
                            var data = context.Request.Form["data"]; //选中列的Id串（以逗号分隔）
                            var ids = data.Split(',');
                            // Splitting an empty string yields one empty entry, which this check
                            // keeps away from int.Parse. A missing data field or a non-numeric
                            // entry throws, and the reply is Error.
                            if (data != "")
                            {
                                // One shop ad using any selected id blocks the whole batch, so no
                                // partial delete happens; the ids are compared as parsed, so "1, 2"
                                // or "02" match too.
                                ids = ids.Select(x => int.Parse(x).ToString()).ToArray();
                                var shopadinfo = db.Shop_AD.FirstOrDefault(b => ids.Contains(b.adTypeId.ToString()));
                                if (shopadinfo == null)
                                {
                                    // idList holds only parsed integers, so the IN list is digits
                                    // and commas; data "3,07" gives "3,7".
                                    string idList = string.Join(",", ids.Select(x => int.Parse(x)));
                                    //先查询用于保存日志
                                    string sql1 = "select * from AD_Type where id in (" + idList + ")";
                                    // The rows are read before DeleteRange so the log can record
                                    // what was removed.
                                    List<Model.AD_Type> datalist = db.Database.SqlQuery<Model.AD_Type>(sql1).ToList();
                                    var isSuccess = dao.DeleteRange(idList);
                                    operLog = SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "分类列表", (int)Configure.ButtonId.批量删除, null, null, datalist);
                                }
                                else
                                {
                                    statusCode = (int)StatusCodeEnum.SysError;
                                    info = StatusCodeEnum.SysError.GetEnumText();
                                }
                            }
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.NotAuthority;
                            info = StatusCodeEnum.NotAuthority.GetEnumText();
                        }
                    }
                    catch (Exception ex)
                    {
                        statusCode = (int)StatusCodeEnum.Error;
                        info = StatusCodeEnum.Error.GetEnumText();
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    finally
                    {
                        resultmsg.statusCode = statusCode;
                        resultmsg.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultmsg));
                    break;
                #region
                // Edits a type by id. The old values are cloned first so the log can compare the
                // record before and after the change.
                case "edit": //修改广告类型
                    resultmsg = new ResultData();
                    statusCode = (int)StatusCodeEnum.OK;
                    info = StatusCodeEnum.OK.GetEnumText();
                    try
                    {
                        if (!isCheck || permission.buttonIds.Split(',').Contains(((int)Configure.ButtonId.分类编辑).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);//递增 
                            var typeName = context.Request.Form["typeName"].Trim();//分类名称

                            var olddata = dao.GetById(id);
                          
                            //克隆老数据用于保存日志
                            AD_Type cloneadType = BindHelper.CloneV2<AD_Type, AD_Type>.Trans(olddata);
                            // A type with the new name blocks the edit unless the row keeps its
                            // own name. For example, renaming type 5 to a name held by type 8
                            // returns YZMError with the name-exists message.
                            AD_Type adType = db.AD_Type.FirstOrDefault(b => b.typeName == typeName);//查询名称是否已存在
                            //如果修改后的名称下查询数据为空，或者没改名称
                            if (adType==null || olddata.typeName==typeName)
                            {
                                Type type = typeof(Model.AD_Type);
                                PropertyInfo[] ps = type.GetProperties();
                                // Copies each non-empty form field whose name matches a public
                                // AD_Type property onto the loaded entity. int and int? values
                                // parse with ToInt32, decimal and decimal? with ToDecimal, and any
                                // other type receives the form string as is. Empty or absent
                                // fields leave the stored value unchanged.
                                foreach (var p in ps)
                                {
                                    string name = p.Name;//key
                                    object form = context.Request.Form[name];//value
                                    if (form != null && form.ToString() != "")
                                    {
                                        if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                        {
                                            p.SetValue(olddata, Convert.ToInt32(form));
                                        }
                                        else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                        {
                                            p.SetValue(olddata, Convert.ToDecimal(form));
                                        }
                                        else
                                        {
                                            p.SetValue(olddata, form);
                                        }
                                    }
                                }
                                // The name is stored as checked, trimmed.
                                olddata.typeName = typeName;
                                // Saves the entity whose properties were set above; the reply
                                // stays OK unless a step throws.
                                var isSuccess = dao.Update(olddata);

                                // The log receives the updated entity together with the clone
                                // taken before any change.
                                operLog = SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "分类列表页面", (int)Configure.ButtonId.分类编辑, olddata, cloneadType);
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.YZMError;
                                info = "分类名称已存在";
                            }                               
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.NotAuthority;
                            info = StatusCodeEnum.NotAuthority.GetEnumText(); ;
                        }
                    }
                    catch (Exception ex)
                    {
                        statusCode = (int)StatusCodeEnum.Error;
                        info = StatusCodeEnum.Error.GetEnumText();
                        LogHelper.ErrorLog(GetType(), ex);
                    }
                    finally
                    {
                        resultmsg.statusCode = statusCode;
                        resultmsg.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultmsg));
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Returns false, so the handler instance is not to be reused for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
