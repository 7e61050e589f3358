/*
 * Serves the admin list of User_InOutDetail transaction records, checking the role for the
 * transactions list page and answering only the "getList" act. Optional filters on user id,
 * nickname, transaction type and an insert-date range are combined into one condition. That
 * condition is shared by a paged ROW_NUMBER query and a count query, and the page is returned as a
 * {"total","rows"} JSON object with each row's nickname and type name. Any other act returns an
 * empty body; failures are logged and answered with an error status.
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

namespace velroVik.admin.page.ashx.userInOut
{
    public class userInOut : BaseHandle
    {
        /// <summary>
        /// Adds the nickname from the joined User_Users row and a derived type name; SqlQuery fills
        /// nickName by column name.
        /// </summary>
        public class userInOutResult:User_InOutDetail
        {
            public string nickName { get; set; }

            /// <summary>
            /// The empty setter lets the type be materialized or deserialized without storing
            /// anything, so the value always comes from tranType.
            /// </summary>
            public string tranTypeName
            {
                set { }
                get
                {
                    string rValue = string.Empty;
                    if (tranType.HasValue)
                    {
                        // Gives the UserTranType member name for the stored code, or null when the
                        // code matches no member; a null tranType also gives null.
                        rValue = Enum.GetName(typeof(Common.Define.Configure.UserTranType), tranType);
                    }
                    else
                    {
                        rValue = null;
                    }
                    return rValue;
                }
            }
        }

        private bool isCheck = true;
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<User_InOutDetail> dao = new BaseDao<User_InOutDetail>();
            context.Response.ContentType = "text/plain";
            //获取行为
            var act = context.Request.Params["act"];

            // Runs before the switch, so even an unknown act goes through the role check.
            CheckRole("/admin/page/userInOut/userInOut_list.aspx", isCheck);
            //返回json数据
            switch (act)
            {
                case "getList":
                    #region "列表"
                    try
                    {
                        // Missing page values convert to 0; non-numeric ones throw and end in the
                        // catch.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                        string sortName = context.Request.Params["sortName"];
                        string sortOrder = context.Request.Params["sortOrder"];
                        int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                        // nickName must be present in the request, or Trim throws and the catch
                        // answers an error result.
                        string nickName = context.Request.Params["nickName"].Trim();
                        // 0 or an absent value means any type; other values are concatenated into
                        // the SQL as ints.
                        int tranType = string.IsNullOrEmpty(context.Request.Params["tranType"]) ? 0 : Convert.ToInt32(context.Request.Params["tranType"]);
                        string start = context.Request.Params["start"];
                        string end = context.Request.Params["end"];

                        // Sort column and direction are spliced into the SQL text, so a column not
                        // shaped like an identifier or a direction other than asc/desc is dropped,
                        // falling back to i.id desc.
                        if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_.]*$"))
                        {
                            sortName = null;
                        }
                        if (!string.IsNullOrEmpty(sortOrder) && !Regex.IsMatch(sortOrder, @"^(asc|desc)$", RegexOptions.IgnoreCase))
                        {
                            sortOrder = null;
                        }

                        string condition = " 1=1 ";
                        var paras = new Dictionary<string, object>();
                        if (userId != 0)
                        {
                            condition += " and i.userId = " + userId;
                        }
                        if (nickName != "")
                        {
                            condition += " and u.nickName like '%' + @nickName + '%'";
                            paras["@nickName"] = nickName;
                        }
                        if (tranType != 0)
                        {
                            condition += " and i.tranType =" + tranType;
                        }
                        if (start != "")
                        {
                            condition += " and i.insDateTime >= @start";
                            paras["@start"] = start;
                        }
                        if (!string.IsNullOrEmpty(end))
                        {
                            condition += " and i.insDateTime <= @end + ' 23:59:59'";
                            paras["@end"] = end;
                        }
                        // A factory so each of the two queries gets fresh SqlParameter objects,
                        // since one parameter object cannot join two commands; null values become
                        // empty strings.
                        Func<object[]> sqlParams = () => paras.Select(p => (object)new SqlParameter(p.Key, p.Value ?? "")).ToArray();

                        string sql = "";
                        sql = "SELECT TOP " + pageSize + " * FROM ";
                        sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "i.id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber, i.*,u.nickName";
                        sql += " FROM User_InOutDetail i ";
                        sql += " inner join User_Users u on i.userId = u.id ";
                        sql += " where " + condition;
                        // Example: pageNumber 2 with pageSize 10 keeps rownumber above 10 and
                        // takes the first 10 of those, rows 11 to 20.
                        sql += " )A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";
                        //查询
                        List<userInOutResult> list = db.Database.SqlQuery<userInOutResult>(sql, sqlParams()).ToList<userInOutResult>();
                        // Uses the same join and condition as the page query, so the total matches
                        // the filtered rows.
                        string sqlTotal = "SELECT COUNT(*) FROM User_InOutDetail i inner join User_Users u on i.userId = u.id where  " + condition;
                        int total = db.Database.SqlQuery<int>(sqlTotal, sqlParams()).FirstOrDefault();
                        string rows = JsonConvert.SerializeObject(list);
                        // JSON is built by hand around the serialized rows, each of which also
                        // carries tranTypeName from its getter.
                        context.Response.Write("{\"total\":" + total + ",\"rows\":" + rows + "}");

                        //log
                        SetLog.SetOperLog<User_InOutDetail>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "用户交易明细列表", (int)LogTypeEnum.Select, null, null, null);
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
