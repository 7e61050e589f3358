/*
 * Serves the admin withdrawal page's AJAX calls, picking the work from the "act" request value
 * after one role check. "getList" builds a paged, filtered SQL query over withdrawals joined to
 * their users and answers with the total and the rows as JSON. "pass" and "reject" each need a
 * button permission, then change one withdrawal that is still applying inside a TransactionScope.
 * Pass also sends the amount through the WeChat Pay transfer API, and reject also inserts a refund
 * entry; the scope commits only when every step succeeds. Both answer with a ResultData whose code
 * and info are settled in a finally block.
 */
using System;
using System.Linq;
using System.Web.Security;
using Model;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Entity;
using Common.Define;
using Common;
using WxPayAPI;
using Newtonsoft.Json;
using Common.API;
using System.Transactions;
using System.Security.Cryptography;
using System.Web.SessionState;

namespace velroVik.admin.page.ashx.with
{
    /// <summary>
    /// with 的摘要说明
    /// </summary>
    public class with : BaseHandle
    {

        /// <summary>
        /// Each act is a separate if; an act that matches none sets only the content type and
        /// writes no body.
        /// </summary>
        public override void AjaxProcess(HttpContext context)
        {
            // withDao and detailDao do the writes, while reads go through db.
            BaseDao<User_With> withDao = new BaseDao<User_With>();
            BaseDao<User_InOutDetail> detailDao = new BaseDao<User_InOutDetail>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // The role check runs once before any act and is keyed on the list page's path for all
            // three acts.
            CheckRole("/admin/page/with/with_list.aspx", isCheck);

            #region 获取列表
            if (act == "getList")
            {
                try
                {
                    // Convert.ToInt32 of a missing value gives 0; with pageNumber 3 and pageSize
                    // 10 the query below skips 20 rows and returns rows 21 to 30.
                    int pageIndex = Convert.ToInt32(context.Request.Params["pageNumber"]);
                    int pageSize = Convert.ToInt32(context.Request.Params["pageSize"]);
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                    // nickName must be sent, even if empty: a missing value throws on Trim, and
                    // the catch then answers with the error result.
                    string nickName = context.Request.Params["nickName"].Trim();
                    int state = string.IsNullOrEmpty(context.Request.Params["state"]) ? 0 : Convert.ToInt32(context.Request.Params["state"]);
                    string start = context.Request.Params["start"];
                    string end = context.Request.Params["end"];

                    // Starting with "1=1" lets every filter append " and ...". Integer filters are
                    // concatenated as numbers, and the text filters refer to parameters.
                    string where = " 1=1 ";
                    if (userId != 0)
                    {
                        where += " and w.userId = " + userId;
                    }
                    if (nickName != "")
                    {
                        where += " and u.nickName like @nickName";
                    }
                    if (state != 0)
                    {
                        where += " and w.state =" + state;
                    }
                    if (start != "")
                    {
                        where += " and w.insDateTime >= @start";
                    }
                    if (!string.IsNullOrEmpty(end))
                    {
                        where += " and w.insDateTime <= @end";
                    }
                    // This is a factory because one SqlParameter cannot belong to two commands, so
                    // the page query and the count each get a fresh set. All three parameters are
                    // always passed, whether used or not. The end value gets " 23:59:59" appended
                    // so that a bare day covers all of that day.
                    Func<object[]> sqlParams = () => new object[]
                    {
                        new SqlParameter("@nickName", "%" + nickName + "%"),
                        new SqlParameter("@start", start ?? ""),
                        new SqlParameter("@end", (end ?? "") + " 23:59:59")
                    };
                    // A sort name is used only if it holds letters, digits, underscores and dots
                    // and does not start with a digit; "amount desc" fails the pattern and falls
                    // back to w.id. Any direction other than "asc", in any case, becomes desc.
                    string orderBy = string.IsNullOrEmpty(sortName) || !Regex.IsMatch(sortName, @"^[A-Za-z_][\w\.]*$") ? "w.id" : sortName;
                    string orderDir = string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) ? "asc" : "desc";
                    string sql = "";
                    // The inner query numbers the filtered rows in the chosen order; the outer one
                    // keeps rows past pageSize*(pageIndex-1), takes TOP pageSize and orders them
                    // by that number.
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    sql += "(SELECT ROW_NUMBER() OVER ( ORDER BY " + orderBy + " " + orderDir + " ) AS rownumber, w.*,u.nickName";
                    sql += " FROM User_With w ";
                    sql += " inner join User_Users u on w.userId = u.id ";
                    sql += " where " + where;
                    sql += " )A where rownumber > " + pageSize * (pageIndex - 1) + " order by rownumber";
                    List<withResult> retList = db.Database.SqlQuery<withResult>(sql, sqlParams()).ToList();
                    // The count uses the same join and where as the page query, so the total
                    // counts exactly the filtered rows.
                    string countSql = "SELECT COUNT(*) FROM User_With w inner join User_Users u on w.userId = u.id where  " + where;
                    int total = db.Database.SqlQuery<int>(countSql, sqlParams()).FirstOrDefault();
                    string rows = JsonConvert.SerializeObject(retList);
                    // The JSON envelope is built by hand around the serialized rows. The log
                    // written next names the referrer's last path segment without its query, e.g.
                    // "with_list.aspx" for ".../with/with_list.aspx?x=1".
                    context.Response.Write("{\"total\":" + total + ",\"rows\":" + rows + "}");
                    //記錄操作日志
                    SetLog.SetOperLog<User_With>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "提现列表", (int)Configure.operEnum.getList);
                }
                catch (Exception ex)
                {
                    // On failure the client gets an error result instead of a list.
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.InternalServerError, info = StatusCodeEnum.InternalServerError.GetEnumText() }));
                }
            }
            #endregion


            // Approves a withdrawal still applying: marks it passed, then sends the amount to the
            // user's WeChat account; the passed state is kept only when the transfer is paid.
            if (act == "pass")
            {
                // code and info start as OK and each branch overwrites them; the finally copies
                // their last values into result, so a response is written on every path.
                ResultData result = new ResultData();
                int code = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();
                try
                {
                    // When isCheck is set, the updateStatus button id must be among the
                    // comma-separated buttonIds; otherwise Forbidden is answered and nothing
                    // changes.
                    if (isCheck && !permission.buttonIds.Split(',').Contains(((int)Configure.operEnum.updateStatus).ToString()))
                    {
                        code = (int)StatusCodeEnum.Forbidden;
                        info = StatusCodeEnum.Forbidden.GetEnumText();
                    }
                    else
                    {
                        // Work enlisted here is undone when the scope is disposed without
                        // Complete, including when an exception leaves it. The operation log after
                        // it is written whatever the outcome.
                        using (TransactionScope scope = new TransactionScope())
                        {
                            var data = new
                            {
                                id = Convert.ToInt32(context.Request.Form["id"])
                            };
                            bool isSuccess = true;
                            // An unknown id gives null, and reading its state then throws, which
                            // ends in InternalServerError.
                            User_With model = db.User_With.FirstOrDefault(w => w.id == data.id);
                            // A withdrawal already passed or rejected is not paid again.
                            isSuccess &= model.state == (int)Configure.WithState.Applying;
                            // The new state and the update run even when the check failed;
                            // isSuccess stays false, so nothing is committed and no transfer is
                            // made.
                            model.state = (int)Configure.WithState.Passed;
                            model.passDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            isSuccess &= withDao.Update(model);


                            // The user supplies the openid that receives the money and the name
                            // sent with it.
                            User_Users user = db.User_Users.FirstOrDefault(u => u.id == model.userId);

                            WxPayAPI.WxPayData rapPag = new WxPayAPI.WxPayData();
                            rapPag.SetValue("mch_appid", "YOUR_MCH_APPID");
                            rapPag.SetValue("mchid", "YOUR_MCH_ID");
                            rapPag.SetValue("nonce_str", GenerateNonceStr());//随机字符串，不长于32位
                            rapPag.SetValue("spbill_create_ip", "8.8.8.8");
                            // Each approval sends a fresh random trade number.
                            rapPag.SetValue("partner_trade_no", GenerateNonceStr());
                            rapPag.SetValue("device_info", "8.8.8.8");
                            rapPag.SetValue("openid", user.openId);
                            rapPag.SetValue("check_name", "NO_CHECK");
                            rapPag.SetValue("re_user_name", user.nickName);
                            // The stored amount is in yuan and the transfer wants fen.
                            // Convert.ToInt32 rounds rather than truncates, so 12.34, which
                            // multiplies to 1233.9999999999998, is sent as 1234.
                            rapPag.SetValue("amount", Convert.ToInt32(Convert.ToDouble(model.amount) * 100));
                            rapPag.SetValue("desc", "用户提现");//企业付款描述信息 必填
                            // The sign covers the values set so far, so it must stay after every
                            // other SetValue.
                            rapPag.SetValue("sign", rapPag.MakeSign());

                            // The payment service is called only when the state change stands, and
                            // before scope.Complete: a transfer that is not paid (e.g. 余额不足) keeps
                            // the withdrawal applying and answers the service's reason.
                            WxPayData re = isSuccess ? WxPayAPI.WxPayApi.Transfers(rapPag, 6) : null;
                            // re is null when the state check failed; a result_code other than
                            // SUCCESS leaves the scope uncommitted.
                            if (re != null && Convert.ToString(re.GetValue("result_code")) != "SUCCESS")
                            {
                                code = (int)StatusCodeEnum.SuccessAndDoError;
                                // The service's error description is preferred, and return_msg is
                                // used when it is absent.
                                info = Convert.ToString(re.GetValue("err_code_des") ?? re.GetValue("return_msg"));
                            }
                            else if (isSuccess)
                            {
                                // Commits only when the state change stood and the transfer was
                                // not reported as failed.
                                scope.Complete();
                            }
                            else
                            {
                                // Reached when the withdrawal was not applying or the update
                                // failed.
                                code = (int)StatusCodeEnum.User_InvalidImportData;
                                info = StatusCodeEnum.User_InvalidImportData.GetEnumText();
                            }
                        }
                        //記錄操作日志
                        SetLog.SetOperLog<Sys_Admin>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "提现列表", (int)Configure.operEnum.updateStatus);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the lookup, the update or the payment call end here; by then
                    // the scope has already rolled back.
                    code = (int)StatusCodeEnum.InternalServerError;
                    info = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = info;
                }
                context.Response.Write((JsonConvert.SerializeObject(result)));
            }

            #region 拒绝提现
            if (act == "reject")
            {
                ResultData result = new ResultData();
                int code = (int)StatusCodeEnum.OK;
                string info = StatusCodeEnum.OK.GetEnumText();

                try
                {
                    // Rejection checks the setZero button id instead of updateStatus.
                    if (isCheck && !permission.buttonIds.Split(',').Contains(((int)Configure.operEnum.setZero).ToString()))
                    {
                        code = (int)StatusCodeEnum.Forbidden;
                        info = StatusCodeEnum.Forbidden.GetEnumText();
                    }
                    else
                    {
                        // The state change and the refund entry commit together; if either DAO
                        // call reports failure, or the withdrawal is no longer applying, neither is
                        // kept.
                        using (TransactionScope scope = new TransactionScope())
                        {
                            var data = new
                            {
                                id = Convert.ToInt32(context.Request.Form["id"])
                            };
                            bool isSuccess = true;
                            // As in pass, an unknown id throws when its state is read.
                            User_With with = db.User_With.FirstOrDefault(w => w.id == data.id);
                            // A withdrawal already rejected or passed is not refunded again.
                            isSuccess &= with.state == (int)Configure.WithState.Applying;
                            with.state = (int)Configure.WithState.Deny;
                            // &= does not short-circuit, so the refund insert still runs after a
                            // failed check or update; the scope then discards both.
                            isSuccess &= withDao.Update(with);
                            // The refund entry returns the full withdrawal amount to the user with
                            // tranType WithRefund and the current time as text.
                            User_InOutDetail detail = new User_InOutDetail();
                            detail.userId = with.userId;
                            detail.amount = with.amount;
                            detail.tranType = (int)Configure.tranEnum.WithRefund;
                            detail.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            isSuccess &= detailDao.Insert(detail);
                            if (isSuccess)
                            {
                                scope.Complete();
                            }
                            else
                            {
                                // Any failed step answers Update_Error.
                                code = (int)StatusCodeEnum.Update_Error;
                                info = StatusCodeEnum.Update_Error.GetEnumText();
                            }
                        }
                        //記錄操作日志
                        SetLog.SetOperLog<Sys_Admin>(this.operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "提现列表", (int)Configure.operEnum.setZero);
                    }
                }
                catch (Exception ex)
                {
                    code = (int)StatusCodeEnum.InternalServerError;
                    info = StatusCodeEnum.InternalServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    result.statusCode = code;
                    result.info = info;
                }
                context.Response.Write((JsonConvert.SerializeObject(result)));
            }
            #endregion +



        }
        /// <summary>
        /// This flag is passed to CheckRole and gates both button checks; when it is false, pass
        /// and reject skip the permission test.
        /// </summary>
        bool isCheck = true;

        /// <summary>
        /// Row shape for getList: the columns of User_With plus nickName from the join and a
        /// computed stateName, all serialized to JSON.
        /// </summary>
        public class withResult : User_With
        {
            public string nickName { get; set; }
            /// <summary>
            /// Gives the WithState member name for state, or null when state is null or matches no
            /// member. The empty setter drops any assigned value.
            /// </summary>
            public string stateName
            {
                get
                {
                    string stateName = string.Empty;
                    if (this.state.HasValue)
                    {
                        stateName = Enum.GetName(typeof(Configure.WithState), this.state);
                    }
                    else
                    {
                        stateName = null;
                    }
                    return stateName;
                }
                set { }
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
        /// 生成随机串，随机串包含字母或数字
        /// </summary>
        /// <returns></returns>
        public static string GenerateNonceStr()
        {
            // Returns a GUID's 32 hex digits without hyphens, within the 32-character nonce limit;
            // it is also used as partner_trade_no.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

    }
}
