/*
 * Handles three admin actions on shops, chosen by act after the role check for the shop list page.
 * getList returns one filtered, sorted page of shops with the owner's nickname and five per-type
 * sums of each shop's detail rows, plus the total count. fx takes an amount off a shop's balance
 * and records it as a detail row, with both writes in one transaction. edit copies a fixed set of
 * form fields onto a shop after checking that the shop number stays unique. fx and edit need their
 * button permission, answer with a status code and message, and log the shop beside a copy taken
 * before the change.
 */
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Web;


namespace velroVik.admin.page.ashx.shop
{
    /// <summary>
    /// shop 的摘要说明
    /// </summary>
    public class shop : BaseHandle
    {
        /// <summary>
        /// When false, the button permission tests in fx and edit are skipped; it is also handed to
        /// CheckRole.
        /// </summary>
        private bool isCheck = true;

        public override void AjaxProcess(HttpContext context)
        {
            // fx uses both data objects and keeps its update and insert in one transaction; edit
            // uses only shopBiz.
            Common.BaseDao<Shop_Shop> shopBiz = new Common.BaseDao<Shop_Shop>();
            Common.BaseDao<Shop_InOutDetail> shopInOutBiz = new Common.BaseDao<Shop_InOutDetail>();
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            CheckRole("/admin/page/shop/shop_list.aspx", isCheck);

            // The act branches are separate if statements, but act can equal only one name, so at
            // most one branch runs per request.
            if (act == "getList")
            {
                try
                {
                    /* 基本参数*/
                    int pageNumber = Convert.ToInt32((context.Request.Params["pageNumber"]));
                    int pageSize = Convert.ToInt32((context.Request.Params["pageSize"]));
                    string sortName = context.Request.Params["sortName"];
                    string sortOrder = context.Request.Params["sortOrder"];
                    int userId = string.IsNullOrEmpty(context.Request.Params["userId"]) ? 0 : Convert.ToInt32(context.Request.Params["userId"]);
                    // shopName, shopNO, start and end must all be sent, even if empty, because
                    // Trim is called on them directly; an absent one throws into the catch below.
                    string shopName = context.Request.Params["shopName"].Trim();
                    string shopNO = context.Request.Params["shopNO"].Trim();
                    string start = context.Request.Params["start"].Trim();
                    string end = context.Request.Params["end"].Trim();
                    string where = " 1 = 1 ";
                    List<SqlParameter> paras = new List<SqlParameter>();

                    // Sort input becomes ORDER BY text, so only identifier-like names and asc or
                    // desc are kept; otherwise the defaults s.id and desc apply.
                    if (!string.IsNullOrEmpty(sortName) && !Regex.IsMatch(sortName, "^[A-Za-z_][A-Za-z0-9_.]*$")) { sortName = null; }
                    if (!string.IsNullOrEmpty(sortOrder) && !string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase) && !string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase)) { sortOrder = null; }

                    // The five sums are computed in the same SELECT as ROW_NUMBER, and SQL Server
                    // does not let an OVER clause refer to a column alias of that SELECT. For that
                    // reason each sortable sum name is replaced by the full subquery it stands
                    // for.
                    if (sortName == "allRecharge")
                    {
                        sortName = " isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.ReCharge + "),0) ";
                    }
                    if (sortName == "adRecharge")
                    {
                        sortName = " isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.AdminReCharge + "),0) ";
                    }
                    if (sortName == "adOut")
                    {
                        sortName = " isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.STuiKuan + "),0) ";
                    }
                    if (sortName == "adBack")
                    {
                        sortName = " isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.SReCharge + "),0) ";
                    }
                    if (sortName == "fRecharge")
                    {
                        sortName = " isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.FReCharge + "),0) ";
                    }

                    // Filters by the owning user: u.id equals s.userId through the join.
                    if (userId != 0) { where += " and u.id = " + userId; }
                    if (shopName != "") { where += " and s.shopName like @shopName"; paras.Add(new SqlParameter("@shopName", "%" + shopName + "%")); }
                    if (shopNO != "") { where += " and s.shopNO like @shopNO"; paras.Add(new SqlParameter("@shopNO", "%" + shopNO + "%")); }
                    if (start != "") { where += " and s.insDateTime >= @start"; paras.Add(new SqlParameter("@start", start)); }
                    // Appending 23:59:59 lets a bare end date cover that whole day.
                    if (end != "") { where += " and s.insDateTime <= @end"; paras.Add(new SqlParameter("@end", end + " 23:59:59")); }

                    /* 列表参数*/
                    string sql = "";
                    sql += "SELECT TOP " + pageSize + " * FROM ";
                    // A rewritten sum sort starts with " isnull" and is used as it is; any other
                    // name gets the shop alias, so sortName shopName orders by s.shopName.
                    sql += " (SELECT ROW_NUMBER() OVER (ORDER BY " + (string.IsNullOrEmpty(sortName) ? "s.id" : (sortName.StartsWith(" isnull") ? sortName : "s." + sortName)) + " " + (string.IsNullOrEmpty(sortOrder) ? "desc" : sortOrder) + ") AS rownumber,s.*,u.nickName";
                    // Each sum adds the amounts of the shop's detail rows of one ShopTranType, and
                    // isnull turns a shop with no such rows into 0. The aliases must match the
                    // shopResult properties that SqlQuery fills by name.
                    sql += " ,isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.ReCharge + "),0) as allRecharge ";
                    sql += " ,isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.AdminReCharge + "),0) as adRecharge ";
                    sql += " ,isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.STuiKuan + "),0) as adOut ";
                    sql += " ,isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.SReCharge + "),0) as adBack ";
                    sql += " ,isnull((select sum(amount) from Shop_InOutDetail si where si.shopId= s.id and si.tranType = " + (int)Common.Define.Configure.ShopTranType.FReCharge + "),0) as fRecharge ";
                    // The TOP pageSize rows past pageSize*(pageNumber-1) form one page; pageNumber
                    // 2 with pageSize 20 keeps rows 21 to 40.
                    sql += " FROM [Shop_Shop] s inner join User_Users u on u.id = s.userId where " + where + ") A where rownumber > " + (pageSize * (pageNumber - 1)) + " order by rownumber";

                    List<shopResult> list = db.Database.SqlQuery<shopResult>(sql, paras.ToArray()).ToList();

                    /* 记录总数*/
                    string sql1 = "SELECT COUNT(*) FROM  Shop_Shop s inner join User_Users u on u.id = s.userId where " + where;
                    // The parameters are copied because each SqlParameter can belong to only one
                    // command's collection; the count reuses the WHERE clause, so total matches
                    // the filter and ignores paging.
                    int count = db.Database.SqlQuery<int>(sql1, paras.Select(p => new SqlParameter(p.ParameterName, p.Value)).ToArray()).FirstOrDefault();

                    string json = JsonConvert.SerializeObject(list);

                    context.Response.Write("{\"total\":" + count + ",\"rows\":" + json + "}");

                    // Logs under the referrer's last path segment with its query string removed,
                    // the same page-name rule the other actions use.
                    SetLog.SetOperLog<Shop_Shop>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "门店列表", (int)OperType.get);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog(this.GetType(), ex);
                    context.Response.Write(JsonConvert.SerializeObject(new ResultData { statusCode = (int)StatusCodeEnum.ServerError, info = StatusCodeEnum.ServerError.GetEnumText() }));
                }
            }

            if (act == "fx")
            {

                ResultData result = new ResultData();

                // Starts as Success; each failure path overwrites the code and message, and the
                // finally block copies them into result.
                int resultCode = (int)StatusCodeEnum.Success;
                string resultInfo = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    // Allowed when checking is off, or when the permission's comma-separated
                    // buttonIds contain the LI_FX code; without a permission the request gets
                    // Forbidden and nothing is logged.
                    if (!isCheck || (permission != null && permission.buttonIds.Split(',').Contains(((int)ButtonEnum.LI_FX).ToString())))
                    {
                        int id = Convert.ToInt32(context.Request.Form["shopId"]);
                        // Convert.ToInt32 turns a missing field into 0, which the amount test
                        // below rejects; non-numeric text throws into the catch.
                        int amt = Convert.ToInt32(context.Request.Form["amt"]);
                        bool flag = true;
                        Shop_Shop model = shopBiz.GetById(id);
                        // model2 is made before the balance changes and is logged beside model.
                        Shop_Shop model2 = BindHelper.CloneV2<Shop_Shop, Shop_Shop>.Trans(model);

                        // The amount must be above zero and may equal the balance, taking it to
                        // zero, but never more.
                        if (amt > 0 && amt <= model.balance)
                        {
                            //启动事务
                            using (TransactionScope scope = new TransactionScope())
                            {
                                // With balance 100 and amt 30, the balance becomes 70 and an
                                // FReCharge detail row of 30 is added.
                                model.balance = model.balance - amt;
                                flag &= shopBiz.Update(model);
                                Shop_InOutDetail io = new Shop_InOutDetail();
                                io.shopId = id;
                                io.amount = amt;
                                io.tranType = (int)Common.Define.Configure.ShopTranType.FReCharge;
                                io.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                flag &= shopInOutBiz.Insert(io);
                                // Complete is called only when both the update and the insert
                                // report success; leaving the using block without it rolls both
                                // back, so the balance and the detail rows stay in step.
                                if (flag)
                                {
                                    scope.Complete();
                                }
                                else
                                {
                                    resultCode = (int)StatusCodeEnum.Error;
                                    resultInfo = "反向充值失败";
                                }
                            }
                        }
                        else
                        {
                            resultCode = (int)StatusCodeEnum.Error;
                            // Reaching this branch with amt above zero means amt exceeded the
                            // balance; otherwise amt was zero or negative.
                            resultInfo = amt > 0 ? "余额不足" : "反向充值金额须大于0";
                        }
                        // The log is written for applied and rejected amounts alike.
                        SetLog.SetOperLog<Shop_Shop>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "门店列表", (int)ButtonEnum.LI_FX, model, model2);
                    }
                    else
                    {
                        resultCode = (int)StatusCodeEnum.Forbidden;
                        resultInfo = StatusCodeEnum.Forbidden.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    resultCode = (int)StatusCodeEnum.ServerError;
                    resultInfo = StatusCodeEnum.ServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);

                }
                finally
                {
                    result.statusCode = resultCode;
                    result.info = resultInfo;
                }
                context.Response.Write(JsonConvert.SerializeObject(result));
            }

            if (act == "edit")
            {
                ResultData result = new ResultData();

                int resultCode = (int)StatusCodeEnum.Success;
                string resultInfo = StatusCodeEnum.Success.GetEnumText();
                try
                {
                    // Same permission rule as fx, but for the LI_Edit button.
                    if (!isCheck || (permission != null && permission.buttonIds.Split(',').Contains(((int)ButtonEnum.LI_Edit).ToString())))
                    {
                        int id = Convert.ToInt32(context.Request.Form["id"]);
                        // shopNO must be sent, because it is trimmed directly and checked for
                        // uniqueness before any field is copied.
                        string shopNO = context.Request.Form["shopNO"].Trim();
                        Shop_Shop model = shopBiz.GetById(id);
                        Shop_Shop model2 = BindHelper.CloneV2<Shop_Shop, Shop_Shop>.Trans(model);

                        Shop_Shop m = db.Shop_Shop.FirstOrDefault(g => g.shopNO == shopNO);
                        // A number passes when no shop holds it or when it is this shop's current
                        // number. Resubmitting the unchanged number finds this shop as m and still
                        // passes; a number held by another shop gives the Warning without saving
                        // or logging.
                        if (m == null || model.shopNO == shopNO)
                        {
                            Type type = typeof(Shop_Shop);
                            PropertyInfo[] propertys = type.GetProperties();
                            // Each editable Shop_Shop property is copied from the form field of the
                            // same name; the balance, the counters, the owner and the creation time
                            // are not, since the balance changes only through recharges with their
                            // detail rows. Missing or empty fields leave the stored value as it is,
                            // so a field cannot be cleared this way.
                            foreach (PropertyInfo p in propertys)
                            {
                                var name = p.Name;
                                var val = context.Request.Form[name];
                                // EditableFields is matched against the property name with
                                // ordinal, case-sensitive comparison, so a new entry must spell
                                // the property exactly.
                                if (val != null && val.ToString() != "" && EditableFields.Contains(name))
                                {
                                    // The value is converted by property type: int and decimal,
                                    // nullable or not, are parsed, and any other type receives the
                                    // raw string. An editable field of another non-string type
                                    // would therefore make SetValue throw into the catch, and
                                    // non-numeric text for a numeric field would throw as well.
                                    if (p.PropertyType == typeof(int) || p.PropertyType == typeof(int?))
                                    {
                                        p.SetValue(model, Convert.ToInt32(val));
                                    }
                                    else if (p.PropertyType == typeof(decimal) || p.PropertyType == typeof(decimal?))
                                    {
                                        p.SetValue(model, Convert.ToDecimal(val));
                                    }
                                    else
                                    {
                                        p.SetValue(model, val);
                                    }
                                }
                            }
                            // A failed update reports Error, but the log entry below is still
                            // written.
                            if (!shopBiz.Update(model))
                            {
                                resultCode = (int)StatusCodeEnum.Error;
                                resultInfo = StatusCodeEnum.Error.GetEnumText();
                            }
                            SetLog.SetOperLog<Shop_Shop>(operLog, Convert.ToString(context.Request.UrlReferrer).Split('/').Last().Split('?').First(), "门店列表", (int)ButtonEnum.LI_Edit, model, model2);

                        }
                        else
                        {
                            resultCode = (int)StatusCodeEnum.Warning;
                            resultInfo = "门店摊财编号已存在";
                        }
                    }
                    else
                    {
                        resultCode = (int)StatusCodeEnum.Forbidden;
                        resultInfo = StatusCodeEnum.Forbidden.GetEnumText();
                    }
                }
                catch (Exception ex)
                {
                    resultCode = (int)StatusCodeEnum.ServerError;
                    resultInfo = StatusCodeEnum.ServerError.GetEnumText();
                    LogHelper.ErrorLog(this.GetType(), ex);
                }
                finally
                {
                    result.statusCode = resultCode;
                    result.info = resultInfo;
                }
                context.Response.Write(JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// 门店编辑可改的字段
        /// </summary>
        private static readonly string[] EditableFields = { "shopNO", "shopName", "shopLogo", "shopDetail", "state" };

        #region 自定义属性

        /// <summary>
        /// Row type for getList: SqlQuery fills the shop columns plus nickName and the five sums by
        /// matching column names, so these property names must stay equal to the query's aliases.
        /// </summary>
        public class shopResult : Shop_Shop
        {
            private string _nickName;

            private decimal _allRecharge;
            private decimal _adRecharge;
            private decimal _adOut;
            private decimal _adBack;
            private decimal _fRecharge;

            public string nickName
            {
                get { return _nickName; }
                set { _nickName = value; }
            }

            public decimal allRecharge
            {
                get { return _allRecharge; }
                set { _allRecharge = value; }
            }

            public decimal adRecharge
            {
                get { return _adRecharge; }
                set { _adRecharge = value; }
            }

            public decimal adOut
            {
                get { return _adOut; }
                set { _adOut = value; }
            }

            public decimal adBack
            {
                get { return _adBack; }
                set { _adBack = value; }
            }

            public decimal fRecharge
            {
                get { return _fRecharge; }
                set { _fRecharge = value; }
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
