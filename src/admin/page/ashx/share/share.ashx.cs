/*
 * Serves the admin share list as paged JSON. After the role check for the share list page, a
 * getList request turns its filters into a WHERE clause. Text and date filters are bound as
 * parameters, and integer filters are written into the SQL text. The same clause drives a
 * ROW_NUMBER page query and a COUNT query, and the two results are written as one object with
 * total and rows. Each row carries the nicknames of both users that a share record links.
 * AjaxProcess writes nothing for any other act value.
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

namespace velroVik.admin.page.ashx.share
{
    /// <summary>
    /// share 的摘要说明
    /// </summary>
    public class share : BaseHandle
    {
        /// <summary>
        /// Handed to CheckRole together with the list page path; this class reads it nowhere else.
        /// </summary>
        private bool isCheck = true;

        public override void AjaxProcess(HttpContext context)
        {
            Common.BaseDao<User_Share> shareBiz = new Common.BaseDao<User_Share>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/share/share_list.aspx", isCheck);

            if (act == "getList")
            {
                try
                {
                    /* 基本参数*/
                    int pageNumber = Convert.ToInt32((context.Request.Params["pageNumber"]));
                    int pageSize = Convert.ToInt32((context.Request.Params["pageSize"]));
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // An empty or missing userId or shareType becomes 0, which means no filter;
                    // non-numeric text throws and ends in the catch below.
                    int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                    string nickName = context.Request.Params["nickName"].Trim();
                    string lNickName = context.Request.Params["lNickName"].Trim();
                    int shareType = string.IsNullOrEmpty(context.Request.Params["shareType"]) ? 0 : Convert.ToInt32(context.Request.Params["shareType"]);
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    string where = " 1 = 1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();
                    // The sort name and order go straight into the ORDER BY text, so only
                    // identifier-like names (letters, digits, underscores and dots, not starting
                    // with a digit) and asc or desc are kept; anything else falls back to r.id
                    // desc.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z_][A-Za-z0-9_.]*$")) { sortName = null; }
                    if (!string.IsNullOrEmpty(sortOrder) && !string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase)) { sortOrder = null; }
                    // Integer filters are written into the SQL text because they are already
                    // parsed to int; text and date filters go through SqlParameters instead.
                    if (userId != 0) { where += " and r.userId = " + userId; }
                    if (nickName != "") { where += " and u.nickName like @nickName"; paras.Add(new SqlParameter("@nickName", "%" + nickName + "%")); }
                    if (lNickName != "") { where += " and lu.nickName like @lNickName"; paras.Add(new SqlParameter("@lNickName", "%" + lNickName + "%")); }
                    if (shareType != 0) { where += " and shareType = " + shareType; }
                    if (start != "") { where += " and r.insDateTime >= @start"; paras.Add(new SqlParameter("@start", start ?? "")); }
                    // Appending 23:59:59 makes a bare end date include that whole day.
                    if (!string.IsNullOrEmpty(end)) { where += " and r.insDateTime <= @end"; paras.Add(new SqlParameter("@end", end + " 23:59:59")); }
                    /* 列表参数*/
                    string sql = "";
                    // The inner query numbers the filtered rows by the chosen sort, and the outer
                    // query keeps the TOP pageSize rows past pageSize*(pageNumber-1); pageNumber 3
                    // with pageSize 10 gives rownumber > 20, so rows 21 to 30.
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "r.id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber,r.*,u.nickName,lu.nickName as lNickName ";
                    sql += " FROM User_Share r ";
                    // User_Users is joined twice, as u through userId and as lu through lUserId,
                    // and the second nickname is aliased lNickName so it maps onto ShareResult; a
                    // share whose user rows are absent appears in neither the page nor the count.
                    sql += " inner join User_Users u on r.userId = u.id ";
                    sql += " inner join User_Users lu on r.lUserId = lu.id ";
                    sql += " where " + where + ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";

                    List<ShareResult> list = db.Database.SqlQuery<ShareResult>(sql, paras.ToArray()).ToList();

                    /* 记录总数*/
                    string sql1 = "SELECT COUNT(*) FROM User_Share r inner join User_Users u on r.userId = u.id inner join User_Users lu on r.lUserId = lu.id where  " + where;
                    // The parameters are copied because a SqlParameter already held by the first
                    // command's collection cannot be added to a second one; the count reuses the
                    // WHERE clause, so total counts every matching row while rows holds only the
                    // current page.
                    int count = db.Database.SqlQuery<int>(sql1, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    string json = JsonConvert.SerializeObject(list);

                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + json + "}");

                    // The log's page name is the last path segment of the referrer without its
                    // query string, so …/share_list.aspx?a=1 gives share_list.aspx; a missing
                    // referrer converts to an empty string and gives an empty name.
                    SetLog.SetOperLog<User_Share>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "分享列表", (int)OperType.get);
                }
                catch (Exception ex)
                {
                    // On failure the client gets an error result instead of a list.
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
                }
            }
        }
        #region 自定义属性

        /// <summary>
        /// Row type for the list query: SqlQuery fills the properties by column name, so nickName
        /// and lNickName must keep the same names as the query's column and alias.
        /// </summary>
        public class ShareResult : User_Share
        {
            private string _nickName;

            private string _lNickName;

            public string nickName
            {
                get { return _nickName; }
                set { _nickName = value; }
            }

            public string lNickName
            {
                get { return _lNickName; }
                set { _lNickName = value; }
            }
        }

        #endregion

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
