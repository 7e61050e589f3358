/*
 * Answers the administrator-list Ajax calls, dispatching on the act parameter after CheckRole has
 * loaded the permission for the admin list page. getList returns one page of administrators with
 * their role names plus a total count. del and delRange remove one or several records, edit copies
 * posted fields onto a record after a name-uniqueness check, and loginOut ends the session. Each
 * write action checks its own operator code in permission.buttonIds and collects a status code and
 * message. The finally block copies these into a ResultData, which is written as JSON, and an
 * operation log records the affected entities.
 */
using Common;
using Common.API;
using Common.Define;
using static Common.Define.Configure;
using Model;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;

namespace velroVik.admin.page.ashx.admin
{
    /// <summary>
    /// admin 的摘要说明
    /// </summary>
    public class admin : BaseHandle
    {
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Sys_Admin> dao = new BaseDao<Sys_Admin>();
            context.Response.ContentType = "text/plain";

            string act = context.Request.Params["act"];

            // Runs before any action. For getList without the Search right, it writes the refusal
            // and ends the response.
            CheckRole("/admin/page/admin/admin_list.aspx", checkRights);

            if (act == "getList")
            {
                try
                {
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);

                    string sName = context.Request.Params["sortName"];
                    string sOrder = context.Request.Params["sortOrder"];
                    // A sort name that is not a plain identifier, optionally dotted, falls back to
                    // a.id. The sort name goes into the SQL text because an ORDER BY column cannot
                    // be a parameter.
                    if (!string.IsNullOrEmpty(sName) && !Regex.IsMatch(sName, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
                    {
                        sName = "a.id";
                    }
                    // Any order other than asc, in any letter case, becomes desc. An empty value
                    // is replaced by desc when the SQL is built.
                    if (!string.IsNullOrEmpty(sOrder) && !string.Equals(sOrder, "asc", StringComparison.OrdinalIgnoreCase))
                    {
                        sOrder = "desc";
                    }

                    // A missing adminName makes Trim throw, and the catch answers with an internal
                    // error.
                    string adminName = context.Request.Params["adminName"].Trim();
                    var roleId = string.IsNullOrEmpty(context.Request.Params["roleId"]) ? 0 : Convert.ToInt32(context.Request.Params["roleId"]);

                    string where = " a.roleId != 2 ";
                    if (!string.IsNullOrEmpty(adminName))
                    {
                        where += " and a.adminName like @adminName";
                    }
                    if (roleId != 0)
                    {
                        where += " and a.roleId ='" + roleId + "'";
                    }
                    string sql = "";
                    sql = "SELECT TOP " + pageSize + " * FROM  ";
                    // ROW_NUMBER numbers the filtered rows in the chosen order, and the outer
                    // query takes TOP pageSize of the rows past the earlier pages. With pageNumber
                    // 3 and pageSize 10 it keeps rownumber 21 to 30.
                    sql = sql + "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sName) ? "a.id" : sName) + " " + (string.IsNullOrEmpty(sOrder) ? "desc" : sOrder)
                           + " ) AS rownumber,a.*,r.roleName";
                    sql = sql + " from [Sys_Admin] a inner join Sys_Role r on r.id=a.roleId ";
                    sql = sql + " where " + where;
                    sql = sql + ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";

                    // The name filter is bound as a parameter wrapped in % for a contains match. A
                    // separate SqlParameter is created for the count query because one parameter
                    // object cannot belong to two commands.
                    var list = db.Database.SqlQuery<AdminResult>(sql, new SqlParameter("@adminName", "%" + adminName + "%")).ToList();

                    var strData = JsonConvert.SerializeObject(list);

                    // The count uses the same join and filter, so total matches the rows the pager
                    // can reach.
                    var querySql = "SELECT COUNT(*) FROM Sys_Admin a inner join Sys_Role r on r.id=a.roleId where " + where;

                    var count = db.Database.SqlQuery<int>(querySql, new SqlParameter("@adminName", "%" + adminName + "%")).FirstOrDefault();

                    // The reply has a total field holding the count and a rows field holding the
                    // serialized page.
                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + strData + "}");

                    // The log page name is the last path segment of the referrer without its
                    // query, so '.../admin/admin_list.aspx?x=1' yields 'admin_list.aspx'. A
                    // missing referrer gives an empty name.
                    SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "客户列表页面", (int)OperatorType.Search, null);
                }
                catch (Exception ex)
                {
                    //发生错误
                    LogHelper.ErrorLog(GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.InternalServerError, info = StatusCodeEnum.InternalServerError.GetEnumText() }));
                }
            }
            // The acts are tested in separate if statements; since each compares the same value
            // against a distinct string, at most one block runs.
            if (act == "del")
            {
                ResultData res = new ResultData();
                int code = (int)StatusCodeEnum.OK;
                string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // Permission is bypassed only when checkRights is false. Otherwise the Delete
                    // code must appear in the comma-separated buttonIds.
                    if (!checkRights || permission.buttonIds.Split(',').Contains(((int)OperatorType.Delete).ToString()))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);

                        // The entity is loaded first so the deleted record can be passed to the
                        // log.
                        var oldEntity = dao.GetById(id);

                        dao.Delete(oldEntity);

                        SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperatorType.Delete, oldEntity);
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.Unauthorized;
                        msg = StatusCodeEnum.Unauthorized.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.InternalServerError;
                    msg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    // The finally block copies the status whether the try succeeded, was refused
                    // or failed, and the JSON is written afterwards.
                    res.statusCode = code;
                    res.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(res));
            }

            if (act == "delRange")
            {
                ResultData res = new ResultData();
                int code = (int)StatusCodeEnum.OK;
                string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (!checkRights || permission.buttonIds.Split(',').Contains(((int)OperatorType.DeleteAll).ToString()))
                    {
                        string data = context.Request.Form["data"];
                        // Ids are split, trimmed and reparsed as integers, so ' 3, 5,,7' becomes
                        // '3,5,7'. Any non-numeric entry throws, and the reply is an internal
                        // error.
                        data = string.Join(",", data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => Convert.ToInt32(i.Trim())));
                        // An empty list deletes nothing and still replies OK.
                        if (data != "")
                        {
                            string query = "select * from  Sys_Admin where Id in (" + data + ")";
                            // The rows are read before DeleteRange so the log can keep what was
                            // removed.
                            var oldList = db.Database.SqlQuery<Sys_Admin>(query).ToList();

                            var result = dao.DeleteRange(data);

                            SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperatorType.DeleteAll, null, null, oldList);
                        }
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.Unauthorized;
                        msg = StatusCodeEnum.Unauthorized.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.InternalServerError;
                    msg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    res.statusCode = code;
                    res.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(res));
            }

            if (act == "edit")
            {
                ResultData res = new ResultData();
                int code = (int)StatusCodeEnum.OK;
                string msg = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    if (!checkRights || permission.buttonIds.Split(',').Contains(((int)OperatorType.Edit).ToString()))
                    {                        
                        int id = Convert.ToInt32(context.Request.Form["id"].Trim());

                        var adminName = context.Request.Form["adminName"].Trim();

                        var entity = dao.GetById(id);
                        // The clone keeps the values from before the reflection loop below
                        // overwrites the entity, so the log gets them.
                        var oldEntity = BindHelper.CloneV2<Sys_Admin, Sys_Admin>.Trans(entity);
                        // The name counts as taken only when another record holds it, so keeping
                        // the record's own name passes. Renaming to a name held by a different
                        // admin replies ApiError with a name-exists message.
                        var adminNameIsExist = db.Sys_Admin.Where(g => g.adminName == adminName).FirstOrDefault();
                        if (adminNameIsExist == null || (entity.adminName == adminName))
                        {
                            Type type = typeof(Sys_Admin);
                            PropertyInfo[] propertys = type.GetProperties();
                            // Every Sys_Admin property whose name matches a non-empty form field
                            // is overwritten. The posted fields therefore decide which columns
                            // change, and empty fields leave values untouched.
                            foreach (PropertyInfo pi in propertys)
                            {
                                var name = pi.Name;
                                var value = context.Request.Form[name];

                                if (value != null && value.ToString() != "")
                                {
                                    // Only int and decimal properties, nullable or not, are
                                    // converted. Any other property receives the raw string, so a
                                    // non-string type such as a date would make SetValue throw,
                                    // and the reply would be an internal error.
                                    if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
                                    {
                                        pi.SetValue(entity, Convert.ToInt32(value));
                                    }
                                    else if (pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(decimal?))
                                    {
                                        pi.SetValue(entity, Convert.ToDecimal(value));
                                    }
                                    else
                                    {
                                        pi.SetValue(entity, value);
                                    }
                                }
                            }
                            dao.Update(entity);
                            SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "管理员列表页面", (int)OperatorType.Edit, entity, oldEntity);
                        }
                        else
                        {
                            code = (int)StatusCodeEnum.ApiError;
                            msg = "名称已存在";
                        }
                    }
                    else
                    {
                        code = (int)StatusCodeEnum.Unauthorized;
                        msg = StatusCodeEnum.Unauthorized.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.InternalServerError;
                    msg = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(GetType(), ex);
                }
                finally
                {
                    res.statusCode = code;
                    res.info = msg;
                }
                context.Response.Write(JsonConvert.SerializeObject(res));
            }
            if (act == "loginOut")
            {
                try
                {
                    // Clear empties the session at once, and Abandon ends it after this request.
                    // The plain text success is returned instead of JSON.
                    context.Session.Clear();
                    context.Session.Abandon();
                    context.Response.Write("success");
                }
                catch (Exception ex)
                {
                    //发生错误
                    LogHelper.ErrorLog(GetType(), ex);
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Adds the roleName column selected by the getList query, so each row maps onto the
        /// Sys_Admin columns plus the role name.
        /// </summary>
        public class AdminResult : Sys_Admin
        {
            public string roleName { get; set; }
        }
    }
}
