/*
 * Creates and edits shops for existing users and reports each outcome in a ResultDataInt envelope
 * holding a status code, info text and an integer body. Both actions first look up the user by
 * userId through the shared velroVikEntities context, then write the shop through the BaseDao for
 * Shop_Shop. Creation runs inside a TransactionScope that also covers the shop-number query. In
 * each action an exception becomes a logged 500, and the finally block always copies the chosen
 * status and text onto the result.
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

namespace velroVik.Controllers
{
    /// <summary>
    /// 店铺API
    /// </summary>
    public class ShopController : ApiController
    {
        private BaseDao<Shop_Shop> shopBaseDao = null;
        private velroVikEntities db = null;
        public ShopController()
        {
            shopBaseDao = new BaseDao<Shop_Shop>();
            db = new velroVikEntities();
        }

        /// <summary>
        /// 店铺创建 id:店铺id 102:店铺创建失败
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ResultDataInt CreateShop(CreateShopQuery entity)
        {
            ResultDataInt resultInfo = new ResultDataInt();

            // Status starts as 200 and only the unknown-user branch or the catch replaces it, so
            // an insert that reports failure still answers 200 with body 0.
            int statusCode = (int)StatusCodeEnum._200;
            string info = EnumExtension.GetEnumText(StatusCodeEnum._200);
            try
            {
                bool flag = false;
                // An unknown userId skips creation and answers with the loginAlready code.
                var loginUser = db.User_Users.FirstOrDefault(u => u.id == entity.userId);
                if (loginUser != null)
                {
                    var shop = new Shop_Shop();
                    // Complete is called only after a successful insert; leaving the scope without
                    // it, including through an exception, rolls back the work done inside.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        var curTime = DateTime.Now;
                        shop.userId = entity.userId;

                        //生成店铺编号
                        string sqlNo = "select isnull(MAX(cast(REPLACE(shopNo,'tc','') as int)),0) from Shop_Shop";
                        // The next number is one above the largest stored number once its tc
                        // prefix is removed; an empty table gives 0 + 1 = 1, which is replaced by
                        // a fixed starting number.
                        var tcno = (db.Database.SqlQuery<int>(sqlNo).FirstOrDefault() + 1).ToString();
                        tcno = tcno == "1" ? "106391650" : tcno;

                        string tc = "";
                        // Each digit 2, 4 or 7 is raised by one and the length stays the same: a
                        // next value of 1234 becomes 1335, and 1337 becomes 1338.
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

                        shop.shopNO = "tc" + tc;
                        shop.shopName = entity.shopName;

                        string shopLogo = "";
                        // Only a value containing base64 is turned into an image file and replaced
                        // by what Base64ToImage returns; any other value, including a plain path,
                        // leaves the logo empty.
                        if (!string.IsNullOrEmpty(entity.shopLogo) && entity.shopLogo.Contains("base64"))
                        {
                            shopLogo = admin.page.ashx.common.upload.Base64ToImage("shop", entity.shopLogo);
                        }
                        shop.shopLogo = shopLogo;

                        shop.shopDetail = entity.shopDetail;
                        // Counters and balance start at zero and the shop starts in the Valid
                        // state.
                        shop.viewCount = 0;
                        shop.fansCount = 0;
                        shop.collocationCount = 0;
                        shop.seeCount = 0;
                        shop.balance = 0;
                        shop.state = (int)ShopState.Valid;
                        // The creation time is stored as local server time in text form.
                        shop.insDateTime = curTime.ToString("yyyy-MM-dd HH:mm:ss");
                        //生成店铺id
                        flag = shopBaseDao.Insert(shop);
                        // On success the body carries shop.id as read after the insert; on failure
                        // the body is 0 and nothing is committed.
                        if (flag)
                        {
                            ts.Complete();

                            resultInfo.body = shop.id;
                        }
                        else
                        {
                            resultInfo.body = 0;
                        }
                    }
                }
                else
                {
                    statusCode = (int)OtherResultCode.loginAlready;
                    info = EnumExtension.GetEnumText(OtherResultCode.loginAlready);
                }
            }
            catch (Exception exc)
            {
                // An exception from the number query, the logo conversion, the insert or the
                // commit becomes a 500 and is logged, and the body keeps its default.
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
        /// 店铺编辑 999:店铺不存在
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public ResultDataInt EditShop(EditShopQuery entity)
        {
            ResultDataInt resultInfo = new ResultDataInt();

            int statusCode = (int)StatusCodeEnum._200;
            string info = EnumExtension.GetEnumText(StatusCodeEnum._200);
            try
            {
                var loginUser = db.User_Users.FirstOrDefault(u => u.id == entity.userId);
                if (loginUser != null)
                {
                    // Only the user's own shop is edited; another user's shop counts as not existing.
                    var shop = db.Shop_Shop.FirstOrDefault(s => s.id == entity.shopId && s.userId == entity.userId);
                    if (shop != null)
                    {
                        // Name and detail are overwritten with the request values even when those
                        // are empty or null.
                        shop.shopName = entity.shopName;

                        // Without a new base64 logo the stored logo is kept.
                        string shopLogo = shop.shopLogo;
                        if (!string.IsNullOrEmpty(entity.shopLogo) && entity.shopLogo.Contains("base64"))
                        {
                            shopLogo = admin.page.ashx.common.upload.Base64ToImage("shop", entity.shopLogo);
                        }
                        shop.shopLogo = shopLogo;

                        shop.shopDetail = entity.shopDetail;
                        // Every edit puts the shop back in the Valid state, whatever state it had
                        // before.
                        shop.state = (int)ShopState.Valid;
                        // The return value of Update is not checked, so the status stays 200
                        // unless Update throws.
                        shopBaseDao.Update(shop);
                    }
                    else
                    {
                        statusCode = (int)OtherResultCode.shopNotExist;
                        info = EnumExtension.GetEnumText(OtherResultCode.shopNotExist);
                    }
                }
                else
                {
                    statusCode = (int)OtherResultCode.loginAlready;
                    info = EnumExtension.GetEnumText(OtherResultCode.loginAlready);
                }
            }
            catch (Exception exc)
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
        /// Disposes the context created in the constructor when Web API disposes the controller.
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
