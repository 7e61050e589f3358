/*
 * Serves the admin user list, checking the role for the users list page and answering only the
 * "getList" act. Each returned user carries six computed amounts, summed per user from
 * User_InOutDetail by transaction type and from User_With by state, with 0 where a user has no
 * rows. Filters on tcNO, nickname, sex and an insert-date range form one condition used by both
 * the paged ROW_NUMBER query and the count. Sorting by a computed amount works by substituting
 * that amount's subquery. The page is written as a {"total","rows"} JSON object; failures are
 * logged and answered with an error status.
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

namespace velroVik.admin.page.ashx.users
{
    public class users : BaseHandle
    {
        /// <summary>
        /// Sum columns filled by name from the query aliases.
        /// </summary>
        public class UserResult : User_Users
        {
            //全部进账
            public decimal allInAmount { get; set; }
            //看图币
            public decimal seeAmount { get; set; }
            //分享币
            public decimal shareAmount { get; set; }
            //推荐币
            public decimal recommendAmount { get; set; }
            //提现币
            public decimal withAmount { get; set; }
            //提现中币
            public decimal withingAmount { get; set; }
        }

        private bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<User_Users> dao = new BaseDao<User_Users>();
            context.Response.ContentType = "text/plain";
            //获取行为
            var act = context.Request.Params["act"];

            // Runs before the switch, so even an unknown act goes through the role check.
            CheckRole("/admin/page/users/users_list.aspx", isCheck);
            //返回json数据
            switch (act)
            {
                case "getList":
                    #region "列表"
                    try
                    {
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                        string sortName = context.Request.Params["sortName"];
                        string sortOrder = context.Request.Params["sortOrder"];
                        // nickName, tcNO, start and end must all be present in the request, since
                        // Trim on a missing value throws and the catch answers with the error
                        // status.
                        string nickName = context.Request.Params["nickName"].Trim();
                        string tcNO = context.Request.Params["tcNO"].Trim();
                        // 0 or an absent value means no sex filter; other values are concatenated
                        // into the SQL as ints.
                        int sex = string.IsNullOrEmpty(context.Request.Params["sex"]) ? 0 : Convert.ToInt32(context.Request.Params["sex"]);
                        string start = context.Request.Params["start"].Trim();
                        string end = context.Request.Params["end"].Trim();

                        // This check runs before the computed-sort mapping below. The client can
                        // therefore only send plain alias names, and only the mapping supplies
                        // subquery text with its spaces and parentheses.
                        if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                        {
                            sortName = null;
                        }
                        if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(asc|desc)$", RegexOptions.IgnoreCase))
                        {
                            sortOrder = null;
                        }

                        string condition = " 1 = 1 ";
                        var paras = new Dictionary<string, object>();
                        // The computed amounts are aliases in the same SELECT that holds
                        // ROW_NUMBER, and SQL Server does not let that OVER clause refer to them.
                        // So each sortable alias is replaced with the exact subquery that produces
                        // it.
                        if (sortName == "allInAmount")
                        {
                            // tranType codes 10, 20 and 30 are the same codes the see, share and
                            // recommend sums each use once, so allInAmount equals those three
                            // added together.
                            sortName = " isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType in (10,20,30)),0) ";
                        }
                        if (sortName == "seeAmount")
                        {
                            sortName = " isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 10),0) ";
                        }
                        if (sortName == "shareAmount")
                        {
                            sortName = " isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 20),0) ";
                        }
                        if (sortName == "recommendAmount")
                        {
                            sortName = " isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 30),0) ";
                        }
                        if (sortName == "withAmount")
                        {
                            // Withdrawals are summed from User_With by state: state 20 for
                            // withAmount and state 10 for withingAmount.
                            sortName = " isnull((select sum(amount) from User_With uw where uw.userId = u.id and uw.state = 20),0) ";
                        }
                        if (sortName == "withingAmount")
                        {
                            sortName = " isnull((select sum(amount) from User_With uw where uw.userId = u.id and uw.state = 10),0) ";
                        }
                        // Text filters are substring LIKE matches through named parameters, so
                        // "12" matches any tcNO containing 12.
                        if (tcNO != "")
                        {
                            condition += " and u.tcNO like '%' + @tcNO + '%'";
                            paras["@tcNO"] = tcNO;
                        }
                        if (nickName != "")
                        {
                            condition += " and u.nickName like '%' + @nickName + '%'";
                            paras["@nickName"] = nickName;
                        }
                        if (sex != 0)
                        {
                            condition += " and u.sex =" + sex;
                        }
                        if (start != "")
                        {
                            condition += " and u.insDateTime >= @start";
                            paras["@start"] = start;
                        }
                        if (end != "")
                        {
                            condition += " and u.insDateTime <= @end + ' 23:59:59'";
                            paras["@end"] = end;
                        }
                        // A factory so each query gets fresh SqlParameter objects, since one
                        // parameter object cannot join two commands; null values become empty
                        // strings.
                        Func<object[]> sqlParams = () => paras.Select(p => (object)new SqlParameter(p.Key, p.Value ?? "")).ToArray();

                        string sql = "SELECT TOP " + pageSize + " * FROM ";
                        // Default order is u.id desc; when a computed amount is chosen, the
                        // direction applies to its substituted subquery.
                        sql += " (SELECT ROW_NUMBER() OVER (ORDER BY " + (string.IsNullOrEmpty(sortName) ? "u.id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + ") AS rownumber,u.* ";
                        // isnull turns a sum over no rows into 0, so every user gets a value for
                        // the non-nullable decimal properties.
                        sql += " ,isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType in (10,20,30)),0) as allInAmount ";
                        sql += " ,isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 10),0) as seeAmount ";
                        sql += " ,isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 20),0) as shareAmount ";
                        sql += " ,isnull((select sum(amount) from User_InOutDetail ui where ui.userId = u.id and ui.tranType = 30),0) as recommendAmount ";
                        sql += " ,isnull((select sum(amount) from User_With uw where uw.userId = u.id and uw.state = 20),0) as withAmount ";
                        sql += " ,isnull((select sum(amount) from User_With uw where uw.userId = u.id and uw.state = 10),0) as withingAmount ";
                        sql += " FROM [User_Users] u ";
                        sql += " where " + condition;
                        // Example: pageNumber 4 with pageSize 25 keeps rownumber above 75 and
                        // takes 25 rows, 76 to 100.
                        sql += ") A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";
                        //查询
                        List<UserResult> list = db.Database.SqlQuery<UserResult>(sql, sqlParams()).ToList<UserResult>();
                        // Counts only User_Users under the same condition, since no filter touches
                        // a computed amount and the subqueries do not change the number of users.
                        string sqlTotal = "SELECT COUNT(*) FROM [User_Users] u where " + condition;
                        int total = db.Database.SqlQuery<int>(sqlTotal, sqlParams()).FirstOrDefault();
                        string rows = JsonConvert.SerializeObject(list);
                        // JSON is built by hand around the serialized rows; the log entry after it
                        // records the referrer's last path segment without its query string.
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + rows + "}");

                        //log
                        SetLog.SetOperLog<User_Users>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "用户页面", (int)LogTypeEnum.Select, null, null, null);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog(this.GetType(), ex);
                        // Details go only to the error log; the client gets the generic Error
                        // status and text.
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
                    }
                    break;
                    #endregion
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
