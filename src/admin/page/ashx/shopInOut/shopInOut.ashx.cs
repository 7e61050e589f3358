/*
 * Serves the admin list of shop transaction detail rows as paged JSON. After the role check for
 * that list page, getList turns its filters into a WHERE clause. The shop name and dates are bound
 * as parameters, and the shop id and transaction type are written in as integers. The clause
 * drives a ROW_NUMBER page query joined to shops for their names and a COUNT query, and the two
 * are returned together as total and rows. Each row also carries its transaction type's name,
 * derived from the stored number.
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

namespace velroVik.admin.page.ashx.shopInOut
{
    /// <summary>
    /// shopInOut 的摘要说明
    /// </summary>
    public class shopInOut : BaseHandle
    {
        /// <summary>
        /// Handed to CheckRole together with the list page path; this class reads it nowhere else.
        /// </summary>
        private bool isCheck = true;

        public override void AjaxProcess(HttpContext context)
        {
            Common.BaseDao<Shop_InOutDetail> dao = new Common.BaseDao<Shop_InOutDetail>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/shopInOut/shopInOut_list.aspx", isCheck);

            if (act == "getList")
            {
                try
                {
                    /* 基本参数*/
                    int pageNumber = Convert.ToInt32((context.Request.Params["pageNumber"]));
                    int pageSize = Convert.ToInt32((context.Request.Params["pageSize"]));
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    // An empty shopId or tranType means no filter; non-numeric text throws into
                    // the catch below.
                    int shopId = string.IsNullOrEmpty(context.Request.Params["shopId"]) ? 0 : Convert.ToInt32(context.Request.Params["shopId"]);
                    string shopName = context.Request.Params["shopName"].Trim();
                    int tranType = string.IsNullOrEmpty(context.Request.Params["tranType"]) ? 0 : Convert.ToInt32(context.Request.Params["tranType"]);
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];
                    string where = " 1=1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();
                    // Only identifier-like sort names and asc or desc reach the ORDER BY text;
                    // anything else falls back to i.id desc.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z_][A-Za-z0-9_.]*$")) { sortName = null; }
                    if (!string.IsNullOrEmpty(sortOrder) && !string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase)) { sortOrder = null; }
                    if (shopId != 0) { where += " and i.shopId = " + shopId; }
                    if (shopName != "") { where += " and s.shopName like @shopName"; paras.Add(new SqlParameter("@shopName", "%" + shopName + "%")); }
                    if (tranType != 0) { where += " and i.tranType =" + tranType; }
                    if (start != "") { where += " and i.insDateTime >= @start"; paras.Add(new SqlParameter("@start", start ?? "")); }
                    // Appending 23:59:59 lets a bare end date cover that whole day.
                    if (!string.IsNullOrEmpty(end)) { where += " and i.insDateTime <= @end"; paras.Add(new SqlParameter("@end", end + " 23:59:59")); }
                    /* 列表参数*/
                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // Rows are numbered by the chosen sort, and the outer query keeps the TOP
                    // pageSize rows past pageSize*(pageNumber-1); pageNumber 1 with pageSize 15
                    // keeps rows 1 to 15.
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "i.id" : sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber,i.*,s.shopName ";
                    sql += " FROM Shop_InOutDetail i ";
                    // The inner join leaves out detail rows whose shopId matches no shop, in both
                    // the page and the count.
                    sql += " inner join Shop_Shop s on i.shopId = s.id ";
                    sql += " where " + where + ")A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";

                    List<ShopInOutResult> list = db.Database.SqlQuery<ShopInOutResult>(sql, paras.ToArray()).ToList();

                    /* 记录总数*/
                    string sql1 = "SELECT COUNT(*) FROM Shop_InOutDetail i inner join Shop_Shop s on i.shopId = s.id where  " + where;
                    // Parameters are copied because a SqlParameter can sit in only one command's
                    // collection; the count reuses the WHERE clause, so total ignores paging.
                    int count = db.Database.SqlQuery<int>(sql1, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    string json = JsonConvert.SerializeObject(list);

                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + json + "}");

                    // Logs under the referrer's last path segment without its query string; a
                    // missing referrer gives an empty name.
                    SetLog.SetOperLog<Shop_InOutDetail>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "门店交易明细列表", (int)OperType.get);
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
        /// Row type for getList: shopName is filled from s.shopName by column name, next to the
        /// detail columns.
        /// </summary>
        public class ShopInOutResult : Shop_InOutDetail
        {
            private string _nickName;

            private string _shopName;

            public string nickName { get => _nickName; set => _nickName = value; }

            public string shopName { get => _shopName; set => _shopName = value; }

            /// <summary>
            /// Computed from tranType on each read, so serialized rows carry the ShopTranType
            /// member name; the number of FReCharge gives "FReCharge". A null tranType, or a number
            /// with no enum member, gives null. The empty setter drops any assigned value, so the
            /// name always follows tranType.
            /// </summary>
            public string tranTypeName
            {
                get
                {
                    string _tranTypeName = string.Empty;
                    if (base.tranType.HasValue)
                    {
                        _tranTypeName = Enum.GetName(typeof(Common.Define.Configure.ShopTranType), this.tranType);
                    }
                    else
                    {
                        _tranTypeName = null;
                    }
                    return _tranTypeName;
                }
                set
                {
                }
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
