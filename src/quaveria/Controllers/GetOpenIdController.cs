/*
 * Passes a client login code on to a configured WeChat endpoint and registers or refreshes users
 * by openId. GetOpenId returns the endpoint's reply as raw text. Authorization creates the user
 * with a new tcNO, or updates the user already stored, and returns the user id together with the
 * id of a shop owned by that user. In both actions an exception becomes a logged 500, and the
 * finally block always sets the status and text.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;
using velroVik.Models.QueryModel;
using torvefen.Models.ResultModel;

namespace quaveria.Controllers
{
    public class GetOpenIdController : ApiController
    {
        private BaseDao<User_Users> baseDao = null;
        private velroVikEntities db = null;
        public GetOpenIdController()
        {
            baseDao = new BaseDao<User_Users>();
            db = new velroVikEntities();
        }

        #region UserInfo
        public class UserInfo
        {
            public string openid;
            public string session_key;
        }
        #endregion

        #region GetOpenId
        [HttpPost]
        public ResultData GetOpenId(GetOpenIdQuery entity)
        {
            ResultData resultInfo = new ResultData();

            int statusCode = (int)StatusCodeEnum._200;
            string info = EnumExtension.GetEnumText(StatusCodeEnum._200);
            try
            {
                // The URL is the WeChatApiUrl setting plus a fixed path with the client's code
                // appended; the reply is returned as text without being parsed.
                string url = System.Configuration.ConfigurationManager.AppSettings["WeChatApiUrl"] + "/sns/jscode2session?appid=YOUR_APP_ID&secret=YOUR_APP_SECRET&js_code=" + entity.code + "&grant_type=authorization_code";
                resultInfo.body = RequestHelper.RequestGet(url);
            }
            catch (System.Exception exc)
            {
                statusCode = (int)StatusCodeEnum._500;
                info = EnumExtension.GetEnumText(StatusCodeEnum._500);
                LogHelper.ErrorLog(this.GetType(), exc);
            }
            finally
            {
                resultInfo.statusCode = statusCode;
                resultInfo.info = info;
            }

            return resultInfo;
        }
        #endregion

        #region Authorization
        [HttpPost]
        public ResultObj<AuthorizationResult> Authorization(AuthorizationUsersQuery entity)
        {
            ResultObj<AuthorizationResult> resultInfo = new ResultObj<AuthorizationResult>();

            int statusCode = (int)StatusCodeEnum._200;
            string info = EnumExtension.GetEnumText(StatusCodeEnum._200);
            try
            {

                AuthorizationResult result = new AuthorizationResult();

                bool flag = false;
                // The lookup by openId runs before the transaction scope; only the number query
                // and the writes run inside it.
                var users = db.User_Users.FirstOrDefault(p => p.openId == entity.openId);
                using (TransactionScope ts = new TransactionScope())
                {
                    // A new openId gets a user in the Normal state with a new tcNO; a known one
                    // keeps its number and only has its profile fields replaced.
                    if (users == null)
                    {
                        users = new User_Users();
                        users.openId = entity.openId;

                        string sqlNo = "select isnull(MAX(cast(tcNO as int)),0) from User_Users ";
                        // One above the largest stored tcNO; an empty table gives 1, which is
                        // replaced by a fixed starting number.
                        var tcno = (db.Database.SqlQuery<int>(sqlNo).FirstOrDefault() + 1).ToString();
                        tcno = tcno == "1" ? "106391650" : tcno;

                        string tc = "";
                        // Same digit rule as shop numbers but without a prefix: 2, 4 and 7 become
                        // 3, 5 and 8, so a next value of 1247 is stored as 1358.
                        for (int i = 0; i < tcno.Length; i++)
                        {
                            int[] avoidedDigits = new int[] { 2, 4, 7 };
                            int v = Convert.ToInt32(tcno.Substring(i, 1));

                            if (avoidedDigits.Contains(v))
                            {
                                tc += (v + 1).ToString();
                            }
                            else
                            {
                                tc += v.ToString();
                            }

                        }
                        users.tcNO = tc;

                        users.state = (int)UserState.Normal;
                        users.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        SetValue(entity, users);

                        flag = baseDao.Insert(users);
                    }
                    else
                    {
                        SetValue(entity, users);
                        flag = baseDao.Update(users);
                    }

                    // If the insert or update reports failure, the scope ends without Complete so
                    // the writes roll back, and the body stays unset while the status is 200.
                    if (flag)
                    {
                        // Queried inside the scope before Complete; when the user has no shop,
                        // shopId is returned as 0.
                        var shop = db.Shop_Shop.FirstOrDefault(s => s.userId == users.id);
                        ts.Complete();
                        result.userId = users.id;
                        result.shopId = shop == null ? 0 : shop.id;
                        resultInfo.body = result;

                    }
                }
            }
            catch (System.Exception exc)
            {
                statusCode = (int)StatusCodeEnum._500;
                info = EnumExtension.GetEnumText(StatusCodeEnum._500);
                LogHelper.ErrorLog(this.GetType(), exc);
            }
            finally
            {
                resultInfo.statusCode = statusCode;
                resultInfo.info = info;
            }

            return resultInfo;
        }
        /// <summary>
        /// Copies the profile fields as sent, so a null or empty field in the request overwrites
        /// the stored value.
        /// </summary>
        private static void SetValue(AuthorizationUsersQuery entity, User_Users users)
        {
            users.headPic = entity.headPic;
            users.phone = entity.phone;
            users.nickName = entity.nickName;
            users.country = entity.country;
            users.prov = entity.prov;
            users.city = entity.city;
        }
        #endregion

        /// <summary>
        /// Disposes the context created in the constructor together with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
