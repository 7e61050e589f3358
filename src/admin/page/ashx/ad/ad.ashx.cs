/*
 * Serves the admin ad list page's AJAX calls. AjaxProcess reads the act parameter and runs
 * CheckRole for the list page. It then either returns one page of ads with a total count, or sets
 * one ad's state to Configure.ADState.已审核 or 不通过. The getList branch builds one WHERE clause from
 * the request filters and runs it twice against the same joins: once paged through ROW_NUMBER,
 * once as COUNT(*), each with parameters from BuildParameters and with rows mapped to ADResult.
 * The pass and reject branches share one pattern: permission check unless isCheck is false, load,
 * update through BaseDao, log, then write a ResultData JSON.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Common;
using Common.Define;
using Model;
using Newtonsoft.Json;
using velroVik.admin.page.ashx;
using Common.API;
namespace velroVik.admin.page.ashx.ad
{
    /// <summary>
    /// ad 的摘要说明
    /// </summary>
    public class ad : BaseHandle
    {
        /// <summary>
        /// 页面做了权限屏蔽，不需权限操作开关置于false
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// Any act other than getList, pass and reject falls through the switch and writes nothing
        /// after the role check.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // Used only by pass and reject to save the changed ad; getList reads through db
            // directly.
            BaseDao<Shop_AD> dao = new BaseDao<Shop_AD>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // The role check for the list page path runs before dispatch, for every act.
            CheckRole("/admin/page/ad/ad_list.aspx", isCheck);
            switch (act)
            {
                case "getList": //广告分页数据 ——超管admin
                    #region
                    try
                    {
                        // Convert.ToInt32 turns a missing value into 0. An absent pageNumber makes
                        // the skip bound pageSize * -1, which still yields the first page.
                        int pageNumber = Convert.ToInt32(context.Request.Params["pageNumber"]);//页码
                        int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);//每页记录数
                        string sortName = context.Request.Params["sortName"];//排序字段
                        string sortOrder = context.Request.Params["sortOrder"];//排序顺序
                        // sortName is concatenated into ORDER BY, so only letters, digits and
                        // underscore are kept; anything else falls back to the default ad.id.
                        if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z0-9_]+$"))
                        {
                            sortName = null;
                        }
                        // sortOrder is kept only when it is asc or desc in any letter case;
                        // otherwise the default desc is used.
                        if (!string.IsNullOrEmpty(sortOrder) && !sortOrder.Equals("asc", StringComparison.OrdinalIgnoreCase) && !sortOrder.Equals("desc", StringComparison.OrdinalIgnoreCase))
                        {
                            sortOrder = null;
                        }
                        int shopId = string.IsNullOrEmpty(context.Request.Params["shopId"]) ? 0 : Convert.ToInt32(context.Request.Params["shopId"]);//单位Id
                        // Trim is called on shopName and shopNO directly, so both parameters must
                        // be sent; a missing one throws and the catch answers with an Error
                        // result.
                        string shopName = context.Request.Params["shopName"].Trim();//单位名称
                        string shopNO = context.Request.Params["shopNO"].Trim();//单位编码
                        // A missing or 0 adTypeId or state adds no filter on that column.
                        int adTypeId = Convert.ToInt32(context.Request.Params["adTypeId"]);//广告类型
                        int state = Convert.ToInt32(context.Request.Params["state"]);//广告状态
                        string start = context.Request.Params["start"];//新建开始时间
                        string end = context.Request.Params["end"];//新建结束时间
                        // Starting from 1=1 lets each filter append with "and" whichever others
                        // are present. Numeric filters are concatenated as ints; text and date
                        // filters use the named parameters from BuildParameters.
                        string where = " 1=1 ";
                        if (shopId != 0)
                        {
                            where += " and ad.shopId = "+ shopId;
                        }
                        if (shopName != "")
                        {
                            where += " and s.shopName like @shopName";
                        }
                        if (shopNO != "")
                        {
                            where += " and s.shopNO like @shopNO";
                        }
                        if (adTypeId != 0)
                        {
                            where += " and ad.adTypeId = " + adTypeId;
                        }
                        if (state != 0)
                        {
                            where += " and ad.state = " + state;
                        }
                        // A missing start is null, which is not "", so its filter is still added
                        // with an empty bound; a missing or empty end adds no upper bound.
                        if (start != "")
                        {
                            where += " and ad.insDateTime >= @start";
                        }
                        if (!string.IsNullOrEmpty(end))
                        {
                            where += " and ad.insDateTime <= @end";
                        }

                        string sql = "";
                        // Paging works on the numbered subquery. With pageSize 10 and pageNumber
                        // 3, the outer query keeps rownumber > 20 and TOP 10 returns rows 21 to 30
                        // in rownumber order.
                        sql += "SELECT TOP " + pageSize + " * FROM ";
                        // sortName is prefixed with "ad." so it sorts on a Shop_AD column, which
                        // keeps it unambiguous against the joined tables.
                        sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + (string.IsNullOrEmpty(sortName) ? "ad.id" : "ad." + sortName) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + " ) AS rownumber,ad.*,u.nickName,s.shopName,s.shopNO,t.typeName ";
                        sql += " FROM Shop_AD ad ";
                        // The inner joins drop any ad whose user, shop or type row is absent. The
                        // count query repeats the same joins and where string, so total matches
                        // the rows that can appear.
                        sql += " inner join User_Users u on ad.userId = u.id ";
                        sql += " inner join Shop_Shop s on ad.shopId = s.id ";
                        sql += " inner join AD_Type t on ad.adTypeId = t.id ";
                        sql += " where " + where;
                        sql += ")A where rownumber > " + pageSize * (pageNumber - 1) + " order by rownumber";
                        // Each query gets its own parameter array because a SqlParameter can
                        // belong to only one command's collection at a time.
                        List<ADResult> datalist = db.Database.SqlQuery<ADResult>(sql, BuildParameters(shopName, shopNO, start, end)).ToList();

                        string selnum = "SELECT COUNT(*) FROM Shop_AD ad inner join User_Users u on ad.userId = u.id inner join Shop_Shop s on ad.shopId = s.id inner join AD_Type t on ad.adTypeId = t.id where  " + where;
                        int totalCount = db.Database.SqlQuery<int>(selnum, BuildParameters(shopName, shopNO, start, end)).FirstOrDefault();
                        string result = JsonConvert.SerializeObject(datalist);
                        // The response is the total/rows object assembled by hand, with rows being
                        // the serialized ADResult list.
                        context.Response.Write("{\"total\":" + totalCount + ",\"rows\":" + result + "}");
                        // Logged only after the rows were written; the page name is the last path
                        // segment of the Referer without its query string.
                        operLog = SetLog.SetOperLog<Model.Shop_AD>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "广告列表", (int)Configure.ButtonId.广告列表, null);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog(GetType(), ex);
                        context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.Error, info = StatusCodeEnum.Error.GetEnumText() }));
                    }
                    #endregion
                    break;
                #region
                // Sets the ad to Configure.ADState.已审核. An id with no matching ad makes
                // FirstOrDefault return null, the state assignment throws, and the catch answers
                // Error.
                case "pass": //通过审核——超管admin
                    Model.ResultData resultmsg = new Model.ResultData();
                    int statusCode = (int)StatusCodeEnum.OK;
                    string info = StatusCodeEnum.OK.GetEnumText();
                    try
                    {
                        // With isCheck true, the caller's comma-separated buttonIds must contain
                        // the id of Configure.ButtonId.查看审核广告 as a whole entry; otherwise
                        // NotAuthority is returned.
                        if (!isCheck || permission.buttonIds.Split(',').Contains(((int)Configure.ButtonId.查看审核广告).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);//广告Id
                            var isSuccess = true;
                            var olddata = db.Shop_AD.FirstOrDefault(a => a.id == id);
                            olddata.state = (int)Configure.ADState.已审核;//已审核的状态
                            // isSuccess starts true, so after &= it equals the Update result;
                            // false turns the reply into UpdateError.
                            isSuccess &= dao.Update(olddata);
                            if (!isSuccess)
                            {
                                statusCode = (int)StatusCodeEnum.UpdateError;
                                info = StatusCodeEnum.UpdateError.GetEnumText();
                            }
                            operLog = SetLog.SetOperLog<Model.Sys_Admin>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "广告列表", (int)Configure.ButtonId.查看审核广告, null);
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
                        // statusCode and info are copied into resultmsg here, so every path,
                        // including the exception one, has a filled result before it is written.
                        resultmsg.statusCode = statusCode;
                        resultmsg.info = info;
                    }
                    context.Response.Write(JsonConvert.SerializeObject(resultmsg));
                    break;
                // Same flow as pass, but sets Configure.ADState.不通過 is not used here; it sets
                // Configure.ADState.不通过. resultmsg, statusCode and info are the variables declared
                // in the pass case, since switch cases share one scope, and are reset here.
                case "reject": //未通过审核——超管admin
                    resultmsg = new Model.ResultData();
                    statusCode = (int)StatusCodeEnum.OK;
                    info = StatusCodeEnum.OK.GetEnumText();
                    try
                    {
                        if (!isCheck || permission.buttonIds.Split(',').Contains(((int)Configure.ButtonId.查看审核广告).ToString()))
                        {
                            var id = Convert.ToInt32(context.Request.Form["id"]);//广告Id
                            var isSuccess = true;
                            var olddata = db.Shop_AD.FirstOrDefault(a => a.id == id);
                            olddata.state = (int)Configure.ADState.不通过;//不通过状态
                            isSuccess &= dao.Update(olddata);
                            if (!isSuccess)
                            {
                                statusCode = (int)StatusCodeEnum.UpdateError;
                                info = StatusCodeEnum.UpdateError.GetEnumText();
                            }
                            operLog = SetLog.SetOperLog<Model.Sys_Admin>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "广告列表", (int)Configure.ButtonId.查看审核广告, null);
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

            }
        }

        /// <summary>
        /// 构造查询参数
        /// </summary>
        private static object[] BuildParameters(string shopName, string shopNO, string start, string end)
        {
            // All four parameters are always supplied, so one array fits whatever subset of
            // filters the WHERE clause uses. The text values are wrapped in % for a contains
            // match, and a null start becomes an empty string. end gets 23:59:59 appended, so a
            // date-only end keeps ads created later that same day within the <= bound.
            return new object[]
            {
                new SqlParameter("@shopName", "%" + shopName + "%"),
                new SqlParameter("@shopNO", "%" + shopNO + "%"),
                new SqlParameter("@start", start ?? ""),
                new SqlParameter("@end", end + " 23:59:59")
            };
        }

        /// <summary>
        /// 自定义数据类
        /// </summary>
        public class ADResult : Model.Shop_AD
        {
            /// <summary>
            /// 申请人昵称
            /// </summary>
            private string _nickName;
            /// <summary>
            /// Filled from u.nickName in the getList query; shopName, shopNO and typeName below are
            /// filled the same way from the joined columns.
            /// </summary>
            public string nickName
            {
                get { return _nickName; }
                set { _nickName = value; }
            }

            /// <summary>
            /// 单位名称
            /// </summary>
            private string _shopName;
            public string shopName
            {
                get { return _shopName; }
                set { _shopName = value; }
            }

            /// <summary>
            /// 单位编码
            /// </summary>
            private string _shopNO;
            public string shopNO
            {
                get { return _shopNO; }
                set { _shopNO = value; }
            }

            /// <summary>
            /// 广告类型
            /// </summary>
            private string _typeName;
            public string typeName
            {
                get { return _typeName; }
                set { _typeName = value; }
            }

            /// <summary>
            /// 审核状态name
            /// </summary>
            public string stateName
            {
                // Derived from state on every read. Enum.GetName returns the Configure.ADState
                // member name, or null when the value matches no member; a null state also yields
                // null.
                get
                {
                    string stateName = string.Empty;
                    if (state.HasValue)
                    {
                        stateName = Enum.GetName(typeof(Configure.ADState), state);
                    }
                    else
                    {
                        stateName = null;
                    }
                    return stateName;
                }
                // The setter discards any value, so stateName always reflects state.
                set { }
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
