/*
 * Serves the admin collection list as JSON. On act=getList it reads paging, sort and filter values
 * from the request and builds a parameterized WHERE clause over AD_Records rows whose typeId is 20
 * and isDelete is 2, joined to the user, shop and ad tables. It then runs a ROW_NUMBER paging
 * query and a COUNT query that share that clause through the db context. The answer is
 * {"total":n,"rows":[...]}, and an operation log entry is stored afterwards. CheckRole runs before
 * any act is examined, and any exception inside getList is logged and answered with a serialized
 * ResultData error.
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

namespace velroVik.admin.page.ashx.collection
{
    /// <summary>
    /// 收藏 的摘要说明
    /// </summary>
    public class collection : BaseHandle
    {
        private bool isCheck = true;//是否蛇皮验证
        #region ajax的相关方法 isContext
        public override void AjaxProcess(HttpContext context)
        {
            BaseDao<AD_Records> dao = new BaseDao<AD_Records>();
            context.Response.ContentType = "text/plain";
            var act = context.Request.Params["act"];
            CheckRole("/admin/page/collection/collection_list.aspx", isCheck);//权限验证
            if (act == "getList")
            {
                try
                {
                    // Convert.ToInt32 turns a missing value into 0. A pageNumber of 0 makes the
                    // row offset negative, so the query still returns the first page.
                    int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];

                    int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                    // A missing nickName or adTitle parameter makes Trim throw, which lands in the
                    // catch below and returns the error result.
                    string nickName = context.Request.Params["nickName"].Trim();
                    string adTitle = context.Request.Params["adTitle"].Trim();
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];

                    string where = " typeId = 20 and isDelete = 2 ";
                    List<SqlParameter> paras = new List<SqlParameter>();

                    // userId is an int, so it is concatenated into the clause directly; the string
                    // filters go through SqlParameters.
                    if (userId != 0)
                    {
                        where += " and r.userId = " + userId;
                    }
                    if (nickName != "")
                    {
                        where += " and u.nickName like @nickName";
                        paras.Add(new SqlParameter("@nickName", "%" + nickName + "%"));
                    }
                    if (adTitle != "")
                    {
                        where += " and a.adTitle like @adTitle";
                        paras.Add(new SqlParameter("@adTitle", "%" + adTitle + "%"));
                    }
                    if (start != "")
                    {
                        where += " and r.insDateTime >= @start";
                        paras.Add(new SqlParameter("@start", start ?? ""));
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and r.insDateTime <= @end";
                        // Appending 23:59:59 makes a date-only end value include the whole of that
                        // day.
                        paras.Add(new SqlParameter("@end", end + " 23:59:59"));
                    }

                    //SQL
                    string sql = "";

                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // sortName is used only when it matches a plain or dotted identifier; anything
                    // else, or nothing, sorts by r.id. Any sortOrder other than asc, in any case,
                    // becomes desc.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) || !Regex.IsMatch(sortName, @"^[A-Za-z_][A-Za-z0-9_\.]*$") ? "r.id" : sortName) + " " + (string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) ? "asc" : "desc") + " ) AS rownumber,r.*,u.nickName,s.shopName,a.adTitle ";
                    sql += " FROM AD_Records r ";
                    sql += " inner join User_Users u on r.userId = u.id ";
                    sql += " inner join Shop_Shop s on r.shopId = s.id ";
                    sql += " inner join Shop_AD a on r.adId = a.id ";
                    sql += " where " + where;
                    // The outer query skips the earlier rows and TOP takes one page. For example,
                    // pageSize 10 and pageNumber 3 give rownumber 21 to 30.
                    sql += ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";


                    var list = db.Database.SqlQuery<CollectionResult>(sql, paras.ToArray()).ToList();

                    //总数
                    string sqlTotal = "SELECT COUNT(*) FROM AD_Records r inner join User_Users u on r.userId = u.id inner join Shop_Shop s on r.shopId = s.id inner join Shop_AD a on r.adId = a.id where  " + where;
                    // The parameters are copied because an SqlParameter already held by the first
                    // query's collection cannot be added to another one.
                    var total = db.Database.SqlQuery<int>(sqlTotal, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    var jsonstr = JsonConvert.SerializeObject(list);
                    // The body is assembled by hand around the serialized rows, so total is a bare
                    // number next to the rows array.
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + jsonstr + "}");

                    //记录日志
                    SetLog.SetOperLog(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "收藏列表页面", (int)OperType.get, null, null, null);//日志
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
        /// Row shape for the list query: the AD_Records columns plus the joined nickName, shopName
        /// and adTitle, which SqlQuery fills by matching column names.
        /// </summary>
        public class CollectionResult : AD_Records
        {
            public string nickName { get; set; }
            public string shopName { get; set; }
            public string adTitle { get; set; }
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
