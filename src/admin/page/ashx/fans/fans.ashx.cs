/*
 * Serves the admin fans list as JSON. On act=getList it reads paging, sort and filter values and
 * builds a WHERE clause over Shop_Fans joined to User_Users and Shop_Shop. It then runs a
 * ROW_NUMBER paging query and a COUNT query with the same conditions through the db context. The
 * body is {"total":n,"rows":[...]} with rows shaped as FansResult, and an operation log entry
 * follows. CheckRole runs first on every request, and any exception inside getList is logged and
 * answered with a serialized ResultData error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using Common.API;
using Common.Define;
using System.Web.SessionState;
using Model;
using Common;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace velroVik.admin.page.ashx.fans
{
    /// <summary>
    /// 粉丝 的摘要说明
    /// </summary>
    public class fans : BaseHandle
    {
        private bool isCheck = true;//是否蛇皮验证
        #region ajax的相关方法 isContext
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<Shop_Fans> dao = new BaseDao<Shop_Fans>();
            context.Response.ContentType = "text/plain";
            var act = context.Request.Params["act"];
            CheckRole("/admin/page/fans/fans_list.aspx", isCheck);//权限验证
            if (act == "getList")
            {
                try
                {
                    // A missing pageNumber or pageSize converts to 0; a pageSize of 0 makes TOP
                    // return no rows.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize 
                        = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];

                    // shopId is optional, and an empty or missing value means no shop filter. A
                    // value that is not a number throws into the catch.
                    int shopId = string.IsNullOrEmpty(context.Request.Params["shopId"]) ? 0 : Convert.ToInt32(context.Request.Params["shopId"]);
                    // nickName and shopName must be present; a missing one makes Trim throw, and
                    // the error result is returned.
                    string nickName = context.Request.Params["nickName"].Trim();
                    string shopName = context.Request.Params["shopName"].Trim();
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];

                    // 1=1 lets every filter below be appended with a leading and, even when it is
                    // the first one.
                    string where = " 1=1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();

                    if (shopId != 0)
                    {
                        where += " and f.shopId = " + shopId;
                    }
                    if (nickName != "")
                    {
                        where += " and u.nickName like @nickName";
                        paras.Add(new SqlParameter("@nickName", "%" + nickName + "%"));
                    }
                    if (shopName != "")
                    {
                        where += " and s.shopName like @shopName";
                        paras.Add(new SqlParameter("@shopName", "%" + shopName + "%"));
                    }
                    if (start != "")
                    {
                        where += " and f.insDateTime >= @start";
                        paras.Add(new SqlParameter("@start", start ?? ""));
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and f.insDateTime <= @end";
                        // The 23:59:59 suffix lets a date-only end value cover that whole day.
                        paras.Add(new SqlParameter("@end", end + " 23:59:59"));
                    }

                    //SQL
                    string sql = "";

                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // The sort column falls back to f.id unless sortName matches a plain or dotted
                    // identifier. The direction is asc only for a case-insensitive "asc";
                    // otherwise it is desc.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) || !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_\.]*$") ? "f.id" : sortName) + " " + (string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) ? "asc" : "desc") + " ) AS rownumber,f.*,u.nickName,s.shopName ";
                    sql += " FROM Shop_Fans f ";
                    sql += " inner join User_Users u on f.userId = u.id ";
                    sql += " inner join Shop_Shop s on f.shopId = s.id ";
                    sql += " where " + where;
                    // Page n covers rownumber pageSize*(n-1)+1 through pageSize*n. For example,
                    // pageSize 20 and pageNumber 2 give rows 21 to 40.
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";


                    var list = db.Database.SqlQuery<FansResult>(sql, paras.ToArray()).ToList();

                    //总数
                    string sqlTotal = "SELECT COUNT(*) FROM Shop_Fans f inner join User_Users u on f.userId = u.id inner join Shop_Shop s on f.shopId = s.id where  " + where;
                    // Fresh SqlParameter copies are built because one SqlParameter cannot belong
                    // to two command parameter collections.
                    var total = db.Database.SqlQuery<int>(sqlTotal, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    var jsonstr = JsonConvert.SerializeObject(list);
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + jsonstr + "}");

                    //记录日志
                    SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "粉丝列表", (int)OperType.get, null, null, null);//日志
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
                }
            }
        }
        #endregion
        /// <summary>
        /// Row shape for the list query: the Shop_Fans columns plus the joined nickName and
        /// shopName, filled by column name.
        /// </summary>
        public class FansResult: Shop_Fans 
        {
            public string nickName { get; set; }               
            public string shopName { get; set; }               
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
