/*
 * Serves the admin team page's Ajax requests for User_Rela records, choosing the action from the
 * "act" parameter after a role check on the team list page. "getList" builds one SQL filter from
 * optional request fields and uses it twice: once for a paged ROW_NUMBER query that joins
 * User_Users twice to get both nicknames, and once for a matching count. It writes both as a
 * {"total","rows"} JSON object. "edit" loads one record by id, overwrites its properties from
 * same-named form fields, checks the two openIds against existing users and against each other,
 * then updates the record and writes a ResultData. Both actions write an operation log; failures
 * are logged and answered with an exception status.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Common.Define;
using Common.API;
using Common;

namespace velroVik.admin.page.ashx.team
{
    public class team : BaseHandle
    {
        /// <summary>
        /// Adds the two nicknames the list query selects: nickName from the user joined on userId,
        /// and lNickName from the user joined on lUserId. SqlQuery fills them by column name.
        /// </summary>
        public class RelaResult:User_Rela
        {
            public string nickName { get; set; }

            public string lNickName { get; set; }
        }

        /// <summary>
        /// Passed to CheckRole, and in the edit action it gates the button permission test; set to
        /// false, edit no longer needs the Edit button id.
        /// </summary>
        private bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<User_Rela> dao = new BaseDao<User_Rela>();
            context.Response.ContentType = "text/plain";
            //获取行为
            var act = context.Request.Params["act"];

            // Runs before the switch, so every act, including unknown ones, goes through the role
            // check for the team list page.
            CheckRole("/admin/page/team/team_list.aspx", isCheck);
            //返回json数据
            switch (act)
            {
                case "getList":
                    #region "列表"
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0; a non-numeric one throws
                        // and ends in the catch below.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                        string sortName = context.Request.Params["sortName"];
                        string sortOrder = context.Request.Params["sortOrder"];
                        // An empty or absent userId means no filter on the userId side of the
                        // relation.
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // Both nickname fields must be present in the request, since Trim on an
                        // absent value throws and the catch answers with the exception status.
                        string nickName = context.Request.Params["nickName"].Trim();
                        string lNickName = context.Request.Params["lNickName"].Trim();
                        string start = context.Request.Params["start"];
                        string end = context.Request.Params["end"];

                        // Sort column and direction are spliced into the SQL text. A column not
                        // shaped like an identifier (letters, digits, underscore and dot, such as
                        // "u.nickName") is dropped, as is any direction other than asc or desc,
                        // and the default r.id desc ordering is used instead.
                        if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                        {
                            sortName = null;
                        }
                        if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(asc|desc)$", RegexOptions.IgnoreCase))
                        {
                            sortOrder = null;
                        }

                        // Starts with an always-true clause so each filter can be appended as "
                        // and ..."; the same string feeds both the page query and the count query,
                        // which keeps the total consistent with the rows.
                        string condition = " 1 = 1 ";
                        var paras = new Dictionary<string, object>();
                        if (userId != 0)
                        {
                            // userId is an int here, so it is concatenated directly; text filters
                            // go through named parameters instead.
                            condition += " and r.userId = " + userId;
                        }
                        if (nickName != "")
                        {
                            condition += " and u.nickName like '%' + @nickName + '%'";
                            paras["@nickName"] = nickName;
                        }
                        if (lNickName != "")
                        {
                            condition += " and lu.nickName like '%' + @lNickName + '%'";
                            paras["@lNickName"] = lNickName;
                        }
                        if (start != "")
                        {
                            condition += " and r.insDateTime >= @start";
                            paras["@start"] = start;
                        }
                        if (!string.IsNullOrEmpty(end))
                        {
                            // Appending ' 23:59:59' to the end date makes the whole last day
                            // inclusive, so rows inserted up to that day's final second match.
                            condition += " and r.insDateTime <= @end + ' 23:59:59'";
                            paras["@end"] = end;
                        }
                        // A factory rather than one array, because each SqlQuery call needs its
                        // own SqlParameter instances; ADO.NET will not add one parameter object to
                        // two commands. Null values become empty strings.
                        Func<object[]> sqlParams = () => paras.Select(p => (object)new SqlParameter(p.Key, p.Value ?? "")).ToArray();

                        string sql = "";
                        sql = "SELECT TOP " + pageSize + " * FROM ";
                        // ROW_NUMBER numbers the filtered, joined rows in the chosen order; the
                        // outer query then keeps one page of them.
                        sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "r.id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber,r.*,u.nickName,lu.nickName as lNickName ";
                        sql += " FROM User_Rela r ";
                        sql += " inner join User_Users u on r.userId = u.id ";
                        sql += " inner join User_Users lu on r.lUserId = lu.id ";
                        sql += " where " + condition;
                        // Example: pageNumber 3 and pageSize 20 keep rownumber above 40 and take
                        // TOP 20 of those, i.e. rows 41 to 60; a pageNumber of 0 or less gives a
                        // non-positive bound and so the first page.
                        sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";
                        //数据
                        List<RelaResult> list = db.Database.SqlQuery<RelaResult>(sql, sqlParams()).ToList<RelaResult>();
                        // Repeats both inner joins, so relations missing either user are left out
                        // of the count just as they are left out of the rows.
                        string sqlTotal = "SELECT COUNT(*) FROM User_Rela r inner join User_Users u on r.userId = u.id inner join User_Users lu on r.lUserId = lu.id where  " + condition;
                        int total = db.Database.SqlQuery<int>(sqlTotal, sqlParams()).FirstOrDefault();
                        string rows = JsonConvert.SerializeObject(list);
                        // The JSON is assembled by hand around the serialized rows. The log call
                        // after it records the referrer's last path segment without its query
                        // string, e.g. "team_list.aspx" from a referrer ending in
                        // "/team_list.aspx?x=1".
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + rows + "}");

                        //log
                        SetLog.SetOperLog<User_Rela>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "团队列表", (int)LogTypeEnum.Select, null, null, null);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog(this.GetType(), ex);
                        // The client gets only the generic exception status and text; details go
                        // to the error log.
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Exception, info = StatusCodeEnum.Exception.GetEnumText() }));
                    }
                    break;
                #endregion
                // Any other act writes nothing to the response body.
                default:
                    break;
                case "edit":
                    #region "修改数据"
                    ResultData rd = new ResultData();
                    int statusCode = (int)StatusCodeEnum.Success;
                    string info = StatusCodeEnum.Success.GetEnumText();
                    try
                    {
                        // Edit needs the Edit operator id among the comma-separated button ids of
                        // the current permission. The match must be exact, so an id that merely
                        // contains those digits does not count.
                        if (isCheck && !permission.buttonIds.Split(',').Contains(((int)OperatorType.Edit).ToString()))
                        {
                            statusCode = (int)StatusCodeEnum.NoPermission;
                            info = StatusCodeEnum.NoPermission.GetEnumText();
                        }
                        else
                        {
                            // Captures the trimmed openIds before the reflection loop below; both
                            // form fields must be present or Trim throws into the catch.
                            var dm = new
                            {
                                openId = context.Request.Form["openId"].Trim(),
                                lOpenId = context.Request.Form["lOpenId"].Trim(),
                            };

                            var id = Convert.ToInt32(context.Request.Form["id"]);
                            User_Rela m = dao.GetById(id);

                            #region "旧值"
                            // The snapshot is taken before any field changes, so the modify log
                            // can compare the new values with the old ones.
                            User_Rela oldM = BindHelper.CloneV2<User_Rela, User_Rela>.Trans(m);
                            #endregion

                            User_Rela isExist = null;
                            if (isExist == null)
                            {
                                Type t = typeof(User_Rela);
                                System.Reflection.PropertyInfo[] pis = t.GetProperties();
                                // Copies every non-empty form field whose name matches a public
                                // User_Rela property onto the loaded record, so the client decides
                                // which columns change. Empty or absent fields keep the stored
                                // value.
                                foreach (var pi in pis)
                                {
                                    var pName = pi.Name;
                                    var pValue = context.Request.Form[pName];
                                    if (pValue != null && pValue.ToString() != "")
                                    {
                                        // Only Int32 and Decimal properties, nullable or not, are
                                        // converted; every other property gets the raw string, so
                                        // posting a field of another type makes SetValue throw and
                                        // ends in the catch.
                                        if (pi.PropertyType == typeof(Int32) || pi.PropertyType == typeof(Int32?))
                                        {
                                            pi.SetValue(m, Convert.ToInt32(pValue));
                                        }
                                        else if (pi.PropertyType == typeof(Decimal) || pi.PropertyType == typeof(Decimal?))
                                        {
                                            pi.SetValue(m, Convert.ToDecimal(pValue));
                                        }
                                        else
                                        {
                                            pi.SetValue(m, pValue);
                                        }
                                    }
                                }

                                // These checks run after the copy, so m.openId and m.lOpenId
                                // already hold the posted values. Example: posting openId A and
                                // lOpenId B passes only if users with both openIds exist and A
                                // differs from B; posting A for both fails.
                                Boolean isOk = true;
                                if (dm.openId != "")
                                {
                                    var user = db.User_Users.FirstOrDefault(u => u.openId == dm.openId);
                                    isOk = isOk && (user != null);
                                    isOk = isOk && (dm.openId != m.lOpenId);
                                }
                                // When lOpenId is left empty, the comparison above uses the stored
                                // lOpenId, so the two sides of the relation still cannot share one
                                // openId.
                                if (dm.lOpenId != "")
                                {
                                    var user = db.User_Users.FirstOrDefault(u => u.openId == dm.lOpenId);
                                    isOk = isOk && (user != null);
                                    isOk = isOk && (dm.lOpenId != m.openId);
                                }
                                if (isOk)
                                {
                                    dao.Update(m);
                                }
                                else
                                {
                                    // A failed check skips the update but still reaches the log
                                    // call below, which records the unsaved changes against oldM.
                                    statusCode = (int)StatusCodeEnum.PermissionLimit;
                                    info = StatusCodeEnum.PermissionLimit.GetEnumText();
                                }

                                //log
                                SetLog.SetOperLog<User_Rela>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "团队列表", (int)LogTypeEnum.Modify, m, oldM, null);
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.Warning;
                                info = "分类名称已存在";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        statusCode = (int)StatusCodeEnum.Exception;
                        info = StatusCodeEnum.Exception.GetEnumText();
                        //log4net输出错误
                        LogHelper.ErrorLog(this.GetType(), ex);
                    }
                    finally
                    {
                        // Set in finally so the response always carries the status chosen on the
                        // path taken: success, no permission, a failed check or an exception.
                        rd.statusCode = statusCode;
                        rd.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(rd));
                    #endregion 修改数据
                    break;
            }
        }
        /// <summary>
        /// Always false; it is declared here, not overridden.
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
