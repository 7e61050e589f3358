/*
 * Answers act=getList with one page of Sys_Role rows as JSON {total, rows}, optionally filtered by
 * roleName with LIKE, and then writes an operation log entry. It pages with ROW_NUMBER and checks
 * the sort column against an identifier pattern. Any other act gets an empty reply, and errors are
 * logged and answered with a serialized ResultData error.
 */
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace velroVik.admin.page.ashx.role
{
    /// <summary>
    /// role 的摘要说明
    /// </summary>
    public class role : BaseHandle
    {
        private bool isCheck = true;

        public override void AjaxProcess(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // Checked for every request, before act is compared.
            CheckRole("/admin/page/role/role_list.aspx", isCheck);

            if (act == "getList")
            {
                try
                {
                    /* 基本参数*/
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    // Missing values become 0: pageSize 0 gives TOP 0 and no rows, while
                    // pageNumber 0 with pageSize 10 gives rownumber > -10, the same rows as page
                    // 1.
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // roleName must be sent, even if empty; a missing one is null and Trim throws
                    // into the error reply.
                    string roleName = context.Request.Params["roleName"].Trim();
                    // 1=1 lets each filter be appended with a leading "and".
                    string where = " 1=1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();

                    if (roleName != "")
                    {
                        where += " and r.roleName like @roleName";
                        paras.Add(new SqlParameter("@roleName", "%" + roleName + "%"));
                    }

                    /* 列表参数*/
                    string sql = "";
                    // For example, pageSize 20 and pageNumber 2 keep TOP 20 rows with rownumber >
                    // 20, which are rows 21 to 40.
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // Any sortName that fails the identifier pattern falls back to r.id; any
                    // sortOrder other than "asc" in any case sorts desc.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) || !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_\.]*$") ? "r.id" : sortName) + " " + (string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) ? "asc" : "desc") + " ) AS rownumber,r.* ";
                    sql += " FROM Sys_Role r ";
                    sql += " where " + where;
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";

                    var list = db.Database.SqlQuery<Sys_Role>(sql, paras.ToArray()).ToList();

                    /* 记录总数*/
                    string sqlTotal = "SELECT COUNT(*) FROM Sys_Role r where " + where;
                    // The parameters are copied because a SqlParameter already held by the first
                    // query's collection cannot be added to another one.
                    var total = db.Database.SqlQuery<int>(sqlTotal, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    var jsonstr = JsonConvert.SerializeObject(list);
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + jsonstr + "}");

                    //记录日志
                    SetLog.SetOperLog<Sys_Role>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "角色列表", (int)OperatorType.Search);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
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
    }
}
