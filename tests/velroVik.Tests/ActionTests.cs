using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// The back office's edit, delete, approval, upload and settings jobs, each run as its page runs it
    /// (the list script's handler posts, or the edit page's post-back) through the started program, then
    /// the branches that refuse.
    /// </summary>
    [Collection("app")]
    public class ActionTests
    {
        private readonly AppFixture app;

        public ActionTests(AppFixture app)
        {
            this.app = app;
        }

        #region helpers

        private static string Unique()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>A logged-in browser whose Referer is the page the job is run from.</summary>
        private HttpClient LoggedIn(string page, string adminName = "admin", string password = "admin123")
        {
            var browser = app.Browser(page);
            app.LogIn(browser, adminName, password);
            return browser;
        }

        /// <summary>Posts to a handler as list.js does; answers the ResultData (after any text written before it).</summary>
        private static JObject Act(HttpClient browser, string handler, params string[] pairs)
        {
            return Answer(AppFixture.PostForm(browser, "admin/page/ashx/" + handler, pairs));
        }

        private static JObject Answer(string text)
        {
            int i = text.IndexOf('{');
            Assert.True(i >= 0, "no JSON in the answer: " + text);
            return JObject.Parse(text.Substring(i));
        }

        private int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(app.Sql(sql + "; select last_insert_rowid()", values));
        }

        private int Scalar(string sql, params object[] values)
        {
            return Convert.ToInt32(app.Sql(sql, values));
        }

        /// <summary>Sys_OperLog rows of a page and button whose newValue holds the text.</summary>
        private int Logs(string page, int operType, string newValueHolds)
        {
            return Scalar("select count(*) from Sys_OperLog where operatorId is not null and pageUrl = @p0 and operType = @p1 and newValue like @p2",
                page, operType, "%" + newValueHolds + "%");
        }

        private int LogsWithoutValue(string page, int operType)
        {
            return Scalar("select count(*) from Sys_OperLog where pageUrl = @p0 and operType = @p1", page, operType);
        }

        private int NewUser(string openId)
        {
            return Insert("insert into User_Users (openId, nickName, sex, state, insDateTime) values (@p0, @p0, 1, 1, '2024-01-01 10:00:00')", openId);
        }

        private int NewShop(string shopNO, decimal balance)
        {
            int userId = NewUser("o-" + shopNO);
            return Insert("insert into Shop_Shop (userId, shopNO, shopName, shopLogo, shopDetail, viewCount, fansCount, collocationCount, seeCount, balance, state, insDateTime) values (@p0, @p1, @p1, '', '', 0, 0, 0, 0, @p2, 10, '2024-01-01 10:00:00')",
                userId, shopNO, balance);
        }

        private int NewAdType(string typeName)
        {
            return Insert("insert into AD_Type (typeName, isView, isDelete) values (@p0, 1, 2)", typeName);
        }

        private int NewAd(int adTypeId, string title)
        {
            int shopId = NewShop("s-" + Unique(), 0);
            int userId = Scalar("select userId from Shop_Shop where id = @p0", shopId);
            return Insert("insert into Shop_AD (userId, shopId, adTypeId, adTitle, pics, video, detail2, state, insDateTime) values (@p0, @p1, @p2, @p3, '/upload/ad/old.png', '', 'old detail', 10, '2024-01-03 10:00:00')",
                userId, shopId, adTypeId, title);
        }

        private int NewPlan(string rpName)
        {
            return Insert("insert into Sys_RechargePlan (rpName, amount, seconds, num, sort, isView, insDateTime) values (@p0, 10, 5, 100, 1, 1, '2024-01-01 00:00:00')", rpName);
        }

        private int NewAdmin(string adminName, int roleId)
        {
            return Insert("insert into Sys_Admin (adminName, password, roleId) values (@p0, 'pw', @p1)", adminName, roleId);
        }

        /// <summary>A role holding every menu with the given buttons, and an admin of it.</summary>
        private string NewAdminWithButtons(string buttonIds)
        {
            string name = "r-" + Unique();
            int roleId = Insert("insert into Sys_Role (roleName, description) values (@p0, '')", name);
            app.Sql("insert into Sys_Permission (roleId, menuSn, menuName, menuUrl, parentSn, sort, buttonIds) select @p0, menuSn, menuName, menuUrl, parentSn, sort, @p1 from Sys_Menu", roleId, buttonIds);
            NewAdmin(name, roleId);
            return name;
        }

        private static byte[] Png(int width, int height)
        {
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.SteelBlue);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Posts one file as list.upload does (field "file", act and dic in the query); answers the text.</summary>
        private static string Upload(HttpClient browser, string act, string dic, byte[] data, string fileName, string extraQuery = "")
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(data), "file", fileName);
            string url = "admin/page/ashx/common/upload.ashx?act=" + act + "&dic=" + Uri.EscapeDataString(dic) + extraQuery;
            return browser.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The stored name of a successful upload.</summary>
        private static string Stored(string answer)
        {
            var json = JObject.Parse(answer);
            Assert.Equal("success", (string)json["result"]);
            return (string)json["id"];
        }

        private string UploadPath(string dic, string name)
        {
            return Path.Combine(app.WebRoot, "upload", dic, name);
        }

        #endregion

        #region team

        [Fact]
        public void Team_edit_sets_the_relations_openIds()
        {
            string unique = Unique();
            int a = NewUser("ta-" + unique), b = NewUser("tb-" + unique);
            NewUser("tc-" + unique);
            int id = Insert("insert into User_Rela (userId, openId, lUserId, lOpenId, insDateTime) values (@p0, @p1, @p2, @p3, '2024-01-02 10:00:00')", a, "ta-" + unique, b, "tb-" + unique);
            var browser = LoggedIn("admin/page/team/team_list.aspx");

            var answer = Act(browser, "team/team.ashx", "act", "edit", "id", id.ToString(), "openId", "ta-" + unique, "lOpenId", "tc-" + unique);

            Assert.Equal(200, (int)answer["statusCode"]);
            Assert.Equal("tc-" + unique, (string)app.Sql("select lOpenId from User_Rela where id = @p0", id));
            Assert.Equal(1, Logs("team_list.aspx", 40, "tc-" + unique));
        }

        [Theory]
        [InlineData("nobody", "tc")]
        [InlineData("ta", "nobody")]
        [InlineData("ta", "ta")]
        public void Team_edit_refuses_openIds_of_no_user_or_the_same_on_both_sides(string openId, string lOpenId)
        {
            string unique = Unique();
            int a = NewUser("ta-" + unique), b = NewUser("tb-" + unique);
            NewUser("tc-" + unique);
            int id = Insert("insert into User_Rela (userId, openId, lUserId, lOpenId, insDateTime) values (@p0, @p1, @p2, @p3, '2024-01-02 10:00:00')", a, "ta-" + unique, b, "tb-" + unique);
            var browser = LoggedIn("admin/page/team/team_list.aspx");

            var answer = Act(browser, "team/team.ashx", "act", "edit", "id", id.ToString(), "openId", openId + "-" + unique, "lOpenId", lOpenId + "-" + unique);

            Assert.Equal(1007, (int)answer["statusCode"]);
            Assert.Equal("ta-" + unique, (string)app.Sql("select openId from User_Rela where id = @p0", id));
            Assert.Equal("tb-" + unique, (string)app.Sql("select lOpenId from User_Rela where id = @p0", id));
        }

        #endregion

        #region shops

        [Fact]
        public void Shop_edit_saves_number_and_name()
        {
            string unique = Unique();
            int id = NewShop("se-" + unique, 0);
            var browser = LoggedIn("admin/page/shop/shop_list.aspx");

            var answer = Act(browser, "shop/shop.ashx", "act", "edit", "id", id.ToString(), "shopNO", "se2-" + unique, "shopName", "Renamed " + unique, "balance", "999");

            Assert.Equal(200, (int)answer["statusCode"]);
            // The balance changes only through recharges.
            Assert.Equal(0m, Convert.ToDecimal(app.Sql("select balance from Shop_Shop where id = @p0", id)));
            Assert.Equal("se2-" + unique, (string)app.Sql("select shopNO from Shop_Shop where id = @p0", id));
            Assert.Equal("Renamed " + unique, (string)app.Sql("select shopName from Shop_Shop where id = @p0", id));
            Assert.Equal(1, Logs("shop_list.aspx", 40, "se2-" + unique));
        }

        [Fact]
        public void Shop_reverse_recharge_lowers_the_balance_and_writes_an_FReCharge_row()
        {
            string unique = Unique();
            int id = NewShop("fx-" + unique, 100);
            var browser = LoggedIn("admin/page/shop/shop_list.aspx");

            var answer = Act(browser, "shop/shop.ashx", "act", "fx", "shopId", id.ToString(), "amt", "30");

            Assert.Equal(200, (int)answer["statusCode"]);
            Assert.Equal(70m, Convert.ToDecimal(app.Sql("select balance from Shop_Shop where id = @p0", id)));
            Assert.Equal(1, Scalar("select count(*) from Shop_InOutDetail where shopId = @p0 and tranType = 50 and amount = 30", id));
            Assert.Equal(1, Logs("shop_list.aspx", 80, "fx-" + unique));
        }

        [Fact]
        public void Shop_reverse_recharge_keeps_the_balance_when_its_detail_row_cannot_be_written()
        {
            string unique = Unique();
            int id = NewShop("ft-" + unique, 100);
            // Test-only failure: the database refuses this shop's detail row, after the balance update ran.
            app.Sql("create trigger fail_detail_" + unique + " before insert on Shop_InOutDetail when new.shopId = " + id + " begin select raise(abort, 'test'); end");
            var browser = LoggedIn("admin/page/shop/shop_list.aspx");

            var answer = Act(browser, "shop/shop.ashx", "act", "fx", "shopId", id.ToString(), "amt", "30");

            Assert.Equal(500, (int)answer["statusCode"]);
            Assert.Equal(100m, Convert.ToDecimal(app.Sql("select balance from Shop_Shop where id = @p0", id)));
            Assert.Equal(0, Scalar("select count(*) from Shop_InOutDetail where shopId = @p0", id));
        }

        [Fact]
        public void Shop_edit_and_reverse_recharge_refuse_a_taken_number_and_more_than_the_balance()
        {
            string unique = Unique();
            int id = NewShop("sa-" + unique, 100);
            NewShop("sb-" + unique, 0);
            var browser = LoggedIn("admin/page/shop/shop_list.aspx");

            var taken = Act(browser, "shop/shop.ashx", "act", "edit", "id", id.ToString(), "shopNO", "sb-" + unique, "shopName", "x");
            Assert.Equal(1001, (int)taken["statusCode"]);
            Assert.Equal("sa-" + unique, (string)app.Sql("select shopNO from Shop_Shop where id = @p0", id));

            var tooMuch = Act(browser, "shop/shop.ashx", "act", "fx", "shopId", id.ToString(), "amt", "101");
            Assert.Equal(1000, (int)tooMuch["statusCode"]);
            Assert.Equal("余额不足", (string)tooMuch["info"]);
            Assert.Equal(1000, (int)Act(browser, "shop/shop.ashx", "act", "fx", "shopId", id.ToString(), "amt", "-5")["statusCode"]);
            Assert.Equal(100m, Convert.ToDecimal(app.Sql("select balance from Shop_Shop where id = @p0", id)));
            Assert.Equal(0, Scalar("select count(*) from Shop_InOutDetail where shopId = @p0", id));
        }

        #endregion

        #region ad types

        [Fact]
        public void AdType_edit_delete_and_batch_delete()
        {
            string unique = Unique();
            int edited = NewAdType("te-" + unique), gone = NewAdType("td-" + unique), b1 = NewAdType("tb1-" + unique), b2 = NewAdType("tb2-" + unique);
            var browser = LoggedIn("admin/page/adType/adType_list.aspx");

            Assert.Equal(200, (int)Act(browser, "adType/adType.ashx", "act", "edit", "id", edited.ToString(), "typeName", "te2-" + unique, "isView", "2")["statusCode"]);
            Assert.Equal("te2-" + unique, (string)app.Sql("select typeName from AD_Type where id = @p0", edited));
            Assert.Equal(2, Scalar("select isView from AD_Type where id = @p0", edited));

            Assert.Equal(200, (int)Act(browser, "adType/adType.ashx", "act", "del", "id", gone.ToString())["statusCode"]);
            Assert.Equal(200, (int)Act(browser, "adType/adType.ashx", "act", "delRange", "data", b1 + "," + b2)["statusCode"]);
            Assert.Equal(0, Scalar("select count(*) from AD_Type where id in (@p0, @p1, @p2)", gone, b1, b2));

            Assert.Equal(1, Logs("adType_list.aspx", 40, "te2-" + unique));
            Assert.Equal(1, Logs("adType_list.aspx", 30, "td-" + unique));
            Assert.Equal(1, Logs("adType_list.aspx", 50, "tb2-" + unique));
        }

        [Fact]
        public void AdType_refuses_a_taken_name_and_deleting_a_type_an_ad_uses()
        {
            string unique = Unique();
            int used = NewAdType("tu-" + unique), free = NewAdType("tf-" + unique);
            NewAd(used, "ad-" + unique);
            var browser = LoggedIn("admin/page/adType/adType_list.aspx");

            var taken = Act(browser, "adType/adType.ashx", "act", "edit", "id", free.ToString(), "typeName", "tu-" + unique);
            Assert.Equal(1011, (int)taken["statusCode"]);
            Assert.Equal("tf-" + unique, (string)app.Sql("select typeName from AD_Type where id = @p0", free));

            Assert.Equal(1002, (int)Act(browser, "adType/adType.ashx", "act", "del", "id", used.ToString())["statusCode"]);
            Assert.Equal(1002, (int)Act(browser, "adType/adType.ashx", "act", "delRange", "data", free + "," + used)["statusCode"]);
            Assert.Equal(1002, (int)Act(browser, "adType/adType.ashx", "act", "delRange", "data", free + ", " + used)["statusCode"]);
            Assert.Equal(2, Scalar("select count(*) from AD_Type where id in (@p0, @p1)", used, free));
        }

        #endregion

        #region ads

        [Fact]
        public void Ad_pass_and_reject_set_the_state()
        {
            string unique = Unique();
            int id = NewAd(NewAdType("ta-" + unique), "ad-" + unique);
            var browser = LoggedIn("admin/page/ad/ad_list.aspx");
            int logs = LogsWithoutValue("ad_list.aspx", 60);

            Assert.Equal(200, (int)Act(browser, "ad/ad.ashx", "act", "pass", "id", id.ToString())["statusCode"]);
            Assert.Equal(20, Scalar("select state from Shop_AD where id = @p0", id));
            Assert.Equal(200, (int)Act(browser, "ad/ad.ashx", "act", "reject", "id", id.ToString())["statusCode"]);
            Assert.Equal(30, Scalar("select state from Shop_AD where id = @p0", id));
            Assert.Equal(logs + 2, LogsWithoutValue("ad_list.aspx", 60));

            Assert.Equal(1000, (int)Act(browser, "ad/ad.ashx", "act", "pass", "id", "999999")["statusCode"]);
        }

        [Fact]
        public void Ad_edit_page_binds_the_ad_and_saves_uploaded_pictures_and_video()
        {
            string unique = Unique();
            int typeId = NewAdType("tp-" + unique);
            int id = NewAd(typeId, "ad-" + unique);
            string page = "admin/page/ad/ad_edit.aspx?paramsPPP=editId%3D" + id;
            var browser = LoggedIn(page);

            string html = browser.GetStringAsync(page).Result;
            Assert.Contains("value=\"ad-" + unique + "\" name=\"txtAdTitle\"", html);
            Assert.Contains("value=\"/upload/ad/old.png\"", html);
            Assert.Contains("<option selected=\"selected\" value=\"" + typeId + "\">tp-" + unique + "</option>", html);
            Assert.Contains("<option selected=\"selected\" value=\"10\">", html);

            string pic1 = "/upload/ad/" + Stored(Upload(browser, "upload", "ad", Png(8, 8), "a.png"));
            string pic2 = "/upload/ad/" + Stored(Upload(browser, "upload", "ad", Png(8, 8), "b.png"));
            string video = "/upload/video/" + Stored(Upload(browser, "uploadVideo", "video", new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 }, "clip.mp4"));

            string after = AppFixture.PostBack(browser, page, new Dictionary<string, string>
            {
                { "txtAdTitle", "ad2-" + unique }, { "ddlAdTypeId", typeId.ToString() }, { "hfdpics", pic1 + "," + pic2 },
                { "hfVideo", video }, { "txtDetail2", "detail " + unique }, { "ddlState", "20" }, { "btnSubmit", "保存" }
            });

            Assert.Contains("广告列表", after);
            Assert.Equal("ad2-" + unique, (string)app.Sql("select adTitle from Shop_AD where id = @p0", id));
            Assert.Equal(pic1 + "," + pic2, (string)app.Sql("select pics from Shop_AD where id = @p0", id));
            Assert.Equal(video, (string)app.Sql("select video from Shop_AD where id = @p0", id));
            Assert.Equal("detail " + unique, (string)app.Sql("select detail2 from Shop_AD where id = @p0", id));
            Assert.Equal(20, Scalar("select state from Shop_AD where id = @p0", id));
            Assert.Equal("2024-01-03 10:00:00", (string)app.Sql("select insDateTime from Shop_AD where id = @p0", id));
            Assert.Equal(1, Logs("ad_edit.aspx", 40, "ad2-" + unique));
        }

        [Fact]
        public void Ad_edit_page_without_an_id_adds_an_ad()
        {
            string unique = Unique();
            int typeId = NewAdType("tn-" + unique);
            var browser = LoggedIn("admin/page/ad/ad_list.aspx");

            AppFixture.PostBack(browser, "admin/page/ad/ad_edit.aspx?paramsPPP=", new Dictionary<string, string>
            {
                { "txtAdTitle", "new-" + unique }, { "ddlAdTypeId", typeId.ToString() }, { "hfdpics", "/upload/ad/n.png" },
                { "txtDetail2", "d" }, { "ddlState", "10" }, { "btnSubmit", "保存" }
            });

            Assert.Equal(1, Scalar("select count(*) from Shop_AD where adTitle = @p0 and adTypeId = @p1 and pics = '/upload/ad/n.png' and state = 10", "new-" + unique, typeId));
            Assert.Equal(1, Logs("ad_edit.aspx", 20, "new-" + unique));
        }

        #endregion

        #region recharge plans

        [Fact]
        public void RechargePlan_list_edit_delete_and_batch_delete()
        {
            string unique = Unique();
            int edited = NewPlan("pe-" + unique), gone = NewPlan("pd-" + unique), b1 = NewPlan("pb1-" + unique), b2 = NewPlan("pb2-" + unique);
            var browser = LoggedIn("admin/page/rechargePlan/rechargePlan_list.aspx");

            var answer = Act(browser, "rechargePlan/rechargePlan.ashx", "act", "edit", "id", edited.ToString(), "rpName", "pe2-" + unique,
                "amount", "22.5", "seconds", "6", "num", "7", "sort", "8", "isView", "2");
            Assert.Equal(200, (int)answer["statusCode"]);
            Assert.Equal("pe2-" + unique, (string)app.Sql("select rpName from Sys_RechargePlan where id = @p0", edited));
            Assert.Equal(22.5m, Convert.ToDecimal(app.Sql("select amount from Sys_RechargePlan where id = @p0", edited)));
            Assert.Equal(7, Scalar("select num from Sys_RechargePlan where id = @p0", edited));

            Assert.Equal(200, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "del", "id", gone.ToString())["statusCode"]);
            Assert.Equal(200, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "delRange", "data", b1 + "," + b2)["statusCode"]);
            Assert.Equal(0, Scalar("select count(*) from Sys_RechargePlan where id in (@p0, @p1, @p2)", gone, b1, b2));

            Assert.Equal(1, Logs("rechargePlan_list.aspx", 40, "pe2-" + unique));
            Assert.Equal(1, Logs("rechargePlan_list.aspx", 30, "pd-" + unique));
            Assert.Equal(1, Logs("rechargePlan_list.aspx", 50, "pb2-" + unique));
        }

        [Fact]
        public void RechargePlan_list_refuses_a_taken_name_and_deleting_a_plan_an_ad_uses()
        {
            string unique = Unique();
            int used = NewPlan("pu-" + unique), free = NewPlan("pf-" + unique);
            Insert("insert into AD_RechargePlan (rpId) values (@p0)", used);
            var browser = LoggedIn("admin/page/rechargePlan/rechargePlan_list.aspx");

            Assert.Equal(1010, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "edit", "id", free.ToString(), "rpName", "pu-" + unique)["statusCode"]);
            Assert.Equal("pf-" + unique, (string)app.Sql("select rpName from Sys_RechargePlan where id = @p0", free));
            Assert.Equal(1003, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "del", "id", used.ToString())["statusCode"]);
            Assert.Equal(1003, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "delRange", "data", free + "," + used)["statusCode"]);
            Assert.Equal(1003, (int)Act(browser, "rechargePlan/rechargePlan.ashx", "act", "delRange", "data", free + ", " + used)["statusCode"]);
            Assert.Equal(2, Scalar("select count(*) from Sys_RechargePlan where id in (@p0, @p1)", used, free));
        }

        [Fact]
        public void RechargePlan_edit_page_adds_then_edits_a_plan()
        {
            string unique = Unique();
            var browser = LoggedIn("admin/page/rechargePlan/rechargePlan_list.aspx");

            string added = AppFixture.PostBack(browser, "admin/page/rechargePlan/rechargePlan_edit.aspx?paramsP=", new Dictionary<string, string>
            {
                { "txtRpName", "pn-" + unique }, { "txtAmount", "12.5" }, { "txtSeconds", "4" }, { "txtNum", "40" }, { "txtSort", "9" },
                { "ddlIsView", "2" }, { "btnSubmit", "保存" }
            });
            Assert.Contains("充值方案列表", added);
            int id = Scalar("select id from Sys_RechargePlan where rpName = @p0", "pn-" + unique);
            Assert.Equal(40, Scalar("select num from Sys_RechargePlan where id = @p0", id));
            Assert.Equal(12.5m, Convert.ToDecimal(app.Sql("select amount from Sys_RechargePlan where id = @p0", id)));

            string page = "admin/page/rechargePlan/rechargePlan_edit.aspx?paramsP=editId%3D" + id;
            Assert.Contains("value=\"pn-" + unique + "\"", browser.GetStringAsync(page).Result);
            AppFixture.PostBack(browser, page, new Dictionary<string, string>
            {
                { "txtRpName", "pn2-" + unique }, { "txtAmount", "13" }, { "ddlIsView", "1" }, { "btnSubmit", "保存" }
            });
            Assert.Equal("pn2-" + unique, (string)app.Sql("select rpName from Sys_RechargePlan where id = @p0", id));
            Assert.Equal(13m, Convert.ToDecimal(app.Sql("select amount from Sys_RechargePlan where id = @p0", id)));
            Assert.Equal(1, Scalar("select isView from Sys_RechargePlan where id = @p0", id));
            Assert.Equal(40, Scalar("select num from Sys_RechargePlan where id = @p0", id));

            Assert.Equal(1, Logs("rechargePlan_edit.aspx", 20, "pn-" + unique));
            Assert.Equal(1, Logs("rechargePlan_edit.aspx", 40, "pn2-" + unique));
        }

        [Fact]
        public void RechargePlan_edit_page_refuses_a_taken_name_on_add_and_on_edit()
        {
            string unique = Unique();
            NewPlan("pt-" + unique);
            int other = NewPlan("po-" + unique);
            var browser = LoggedIn("admin/page/rechargePlan/rechargePlan_list.aspx");

            string add = AppFixture.PostBack(browser, "admin/page/rechargePlan/rechargePlan_edit.aspx?paramsP=", new Dictionary<string, string>
            {
                { "txtRpName", "pt-" + unique }, { "txtAmount", "1" }, { "txtSeconds", "1" }, { "txtNum", "1" }, { "txtSort", "1" },
                { "ddlIsView", "1" }, { "btnSubmit", "保存" }
            });
            Assert.Contains("充值方案已存在", add);
            Assert.Equal(1, Scalar("select count(*) from Sys_RechargePlan where rpName = @p0", "pt-" + unique));

            string edit = AppFixture.PostBack(browser, "admin/page/rechargePlan/rechargePlan_edit.aspx?paramsP=editId%3D" + other, new Dictionary<string, string>
            {
                { "txtRpName", "pt-" + unique }, { "ddlIsView", "1" }, { "btnSubmit", "保存" }
            });
            Assert.Contains("充值方案已存在", edit);
            Assert.Equal("po-" + unique, (string)app.Sql("select rpName from Sys_RechargePlan where id = @p0", other));
        }

        #endregion

        #region withdrawals

        [Fact]
        public void Withdrawal_pass_asks_WeChat_Pay_for_the_transfer_and_keeps_the_request_applying_when_it_is_not_paid()
        {
            string unique = Unique();
            int userId = NewUser("w-" + unique);
            int id = Insert("insert into User_With (userId, amount, state, insDateTime) values (@p0, 12.34, 10, '2024-01-04 10:00:00')", userId);
            var browser = LoggedIn("admin/page/with/with_list.aspx");
            int logs = LogsWithoutValue("with_list.aspx", 60);

            var answer = JObject.Parse(AppFixture.PostForm(browser, "admin/page/ashx/with/with.ashx", "act", "pass", "id", id.ToString()));

            // The stand-in answers the transfer unpaid (not enough balance).
            Assert.Equal(1010, (int)answer["statusCode"]);
            Assert.Equal("余额不足", (string)answer["info"]);
            Assert.Equal(10, Scalar("select state from User_With where id = @p0", id));
            Assert.Equal(DBNull.Value, app.Sql("select passDateTime from User_With where id = @p0", id));
            Assert.Equal(logs + 1, LogsWithoutValue("with_list.aspx", 60));
        }

        [Fact]
        public void Withdrawal_pass_and_reject_refuse_a_request_already_passed_or_rejected()
        {
            string unique = Unique();
            int userId = NewUser("w-" + unique);
            int passed = Insert("insert into User_With (userId, amount, state, passDateTime, insDateTime) values (@p0, 7, 20, '2024-01-05 10:00:00', '2024-01-04 10:00:00')", userId);
            int rejected = Insert("insert into User_With (userId, amount, state, insDateTime) values (@p0, 3, 30, '2024-01-04 10:00:00')", userId);
            var browser = LoggedIn("admin/page/with/with_list.aspx");

            Assert.Equal(1014, (int)Act(browser, "with/with.ashx", "act", "pass", "id", passed.ToString())["statusCode"]);
            Assert.Equal("2024-01-05 10:00:00", (string)app.Sql("select passDateTime from User_With where id = @p0", passed));
            Assert.Equal(1009, (int)Act(browser, "with/with.ashx", "act", "reject", "id", rejected.ToString())["statusCode"]);
            Assert.Equal(1009, (int)Act(browser, "with/with.ashx", "act", "reject", "id", passed.ToString())["statusCode"]);
            Assert.Equal(20, Scalar("select state from User_With where id = @p0", passed));
            Assert.Equal(0, Scalar("select count(*) from User_InOutDetail where userId = @p0", userId));
        }

        [Fact]
        public void Withdrawal_reject_sets_Deny_and_refunds_the_amount()
        {
            string unique = Unique();
            int userId = NewUser("w-" + unique);
            int id = Insert("insert into User_With (userId, amount, state, insDateTime) values (@p0, 5.5, 10, '2024-01-04 10:00:00')", userId);
            var browser = LoggedIn("admin/page/with/with_list.aspx");
            int logs = LogsWithoutValue("with_list.aspx", 70);

            var answer = Act(browser, "with/with.ashx", "act", "reject", "id", id.ToString());

            Assert.Equal(200, (int)answer["statusCode"]);
            Assert.Equal(30, Scalar("select state from User_With where id = @p0", id));
            Assert.Equal(1, Scalar("select count(*) from User_InOutDetail where userId = @p0 and tranType = 40 and amount = 5.5", userId));
            Assert.Equal(logs + 1, LogsWithoutValue("with_list.aspx", 70));

            Assert.Equal(500, (int)Act(browser, "with/with.ashx", "act", "reject", "id", "999999")["statusCode"]);
        }

        [Fact]
        public void Withdrawal_reject_keeps_the_state_when_the_refund_cannot_be_written()
        {
            string unique = Unique();
            int userId = NewUser("w-" + unique);
            int id = Insert("insert into User_With (userId, amount, state, insDateTime) values (@p0, 5.5, 10, '2024-01-04 10:00:00')", userId);
            // Test-only failure: the database refuses this user's refund row, after the state update ran.
            app.Sql("create trigger fail_refund_" + unique + " before insert on User_InOutDetail when new.userId = " + userId + " begin select raise(abort, 'test'); end");
            var browser = LoggedIn("admin/page/with/with_list.aspx");

            var answer = Act(browser, "with/with.ashx", "act", "reject", "id", id.ToString());

            Assert.Equal(500, (int)answer["statusCode"]);
            Assert.Equal(10, Scalar("select state from User_With where id = @p0", id));
            Assert.Equal(0, Scalar("select count(*) from User_InOutDetail where userId = @p0", userId));
        }

        #endregion

        #region roles

        [Fact]
        public void Role_edit_page_saves_name_description_and_menus_the_role_then_has()
        {
            string unique = Unique();
            var browser = LoggedIn("admin/page/role/role_list.aspx");
            // As the page's script posts it: team list with search only, shop list with search and edit.
            string hfd = "[{\"menuSn\":\"M01\",\"menuList\":[{\"menuSn\":\"M0102\",\"buttonIds\":\"10\"}]},"
                + "{\"menuSn\":\"M02\",\"menuList\":[{\"menuSn\":\"M0201\",\"buttonIds\":\"10,40\"}]}]";

            string added = AppFixture.PostBack(browser, "admin/page/role/role_edit.aspx?paramsP=", new Dictionary<string, string>
            {
                { "txtRoleName", "role-" + unique }, { "txaDescription", "desc " + unique }, { "hfd", hfd }, { "btnSubmit", "保存" }
            });
            Assert.Contains("角色列表", added);
            int roleId = Scalar("select id from Sys_Role where roleName = @p0 and description = @p1", "role-" + unique, "desc " + unique);
            Assert.Equal("10", (string)app.Sql("select buttonIds from Sys_Permission where roleId = @p0 and menuSn = 'M0102'", roleId));
            Assert.Equal("/admin/page/shop/shop_list.aspx", (string)app.Sql("select menuUrl from Sys_Permission where roleId = @p0 and menuSn = 'M0201'", roleId));
            Assert.Equal(4, Scalar("select count(*) from Sys_Permission where roleId = @p0", roleId));
            Assert.Equal(1, Logs("role_edit.aspx", 20, "role-" + unique));

            // An admin of the role may edit shops but not relations.
            NewAdmin("ra-" + unique, roleId);
            int shopId = NewShop("rs-" + unique, 0);
            int a = NewUser("ru-" + unique), b = NewUser("rl-" + unique);
            string rela = Insert("insert into User_Rela (userId, openId, lUserId, lOpenId, insDateTime) values (@p0, @p1, @p2, @p3, '2024-01-02 10:00:00')", a, "ru-" + unique, b, "rl-" + unique).ToString();
            var shopPage = LoggedIn("admin/page/shop/shop_list.aspx", "ra-" + unique, "pw");
            Assert.Equal(200, (int)Act(shopPage, "shop/shop.ashx", "act", "edit", "id", shopId.ToString(), "shopNO", "rs2-" + unique)["statusCode"]);
            Assert.Equal(403, (int)Act(shopPage, "shop/shop.ashx", "act", "fx", "shopId", shopId.ToString(), "amt", "0")["statusCode"]);
            var teamPage = LoggedIn("admin/page/team/team_list.aspx", "ra-" + unique, "pw");
            Assert.Equal(1005, (int)Act(teamPage, "team/team.ashx", "act", "edit", "id", rela, "openId", "ru-" + unique, "lOpenId", "rl-" + unique)["statusCode"]);

            // The page shows the role and its permissions again; saved anew, the menus posted are all it has.
            string page = "admin/page/role/role_edit.aspx?paramsP=editId%3D" + roleId;
            string html = browser.GetStringAsync(page).Result;
            Assert.Contains("value=\"role-" + unique + "\"", html);
            Assert.Contains("desc " + unique + "</textarea>", html);
            AppFixture.PostBack(browser, page, new Dictionary<string, string>
            {
                { "txtRoleName", "role2-" + unique }, { "txaDescription", "desc2" },
                { "hfd", "[{\"menuSn\":\"M01\",\"menuList\":[{\"menuSn\":\"M0102\",\"buttonIds\":\"10,40\"}]}]" }, { "btnSubmit", "保存" }
            });
            Assert.Equal("role2-" + unique, (string)app.Sql("select roleName from Sys_Role where id = @p0", roleId));
            Assert.Equal(2, Scalar("select count(*) from Sys_Permission where roleId = @p0", roleId));
            Assert.Equal(1, Logs("role_edit.aspx", 40, "role2-" + unique));
            teamPage = LoggedIn("admin/page/team/team_list.aspx", "ra-" + unique, "pw");
            Assert.Equal(200, (int)Act(teamPage, "team/team.ashx", "act", "edit", "id", rela, "openId", "ru-" + unique, "lOpenId", "rl-" + unique)["statusCode"]);
            shopPage = LoggedIn("admin/page/shop/shop_list.aspx", "ra-" + unique, "pw");
            Assert.Equal(403, (int)Act(shopPage, "shop/shop.ashx", "act", "edit", "id", shopId.ToString(), "shopNO", "rs3-" + unique)["statusCode"]);
        }

        [Fact]
        public void Role_edit_page_refuses_a_taken_name_on_add_and_on_edit()
        {
            string unique = Unique();
            Insert("insert into Sys_Role (roleName, description) values (@p0, '')", "rt-" + unique);
            int other = Insert("insert into Sys_Role (roleName, description) values (@p0, '')", "ro-" + unique);
            var browser = LoggedIn("admin/page/role/role_list.aspx");

            string add = AppFixture.PostBack(browser, "admin/page/role/role_edit.aspx?paramsP=", new Dictionary<string, string>
            {
                { "txtRoleName", "rt-" + unique }, { "txaDescription", "dup" }, { "hfd", "[]" }, { "btnSubmit", "保存" }
            });
            Assert.Contains("权限名称已存在", add);
            Assert.Equal(1, Scalar("select count(*) from Sys_Role where roleName = @p0", "rt-" + unique));

            string edit = AppFixture.PostBack(browser, "admin/page/role/role_edit.aspx?paramsP=editId%3D" + other, new Dictionary<string, string>
            {
                { "txtRoleName", "rt-" + unique }, { "txaDescription", "dup" }, { "hfd", "[]" }, { "btnSubmit", "保存" }
            });
            Assert.Contains("权限名称已存在", edit);
            Assert.Equal("ro-" + unique, (string)app.Sql("select roleName from Sys_Role where id = @p0", other));
        }

        #endregion

        #region base settings

        [Fact]
        public void BaseSet_page_shows_the_settings_and_saves_them_with_an_uploaded_logo()
        {
            var browser = LoggedIn("admin/page/baseSet/baseSet_list.aspx");
            int maxPacketCount = Scalar("select maxPacketCount from Sys_BaseSet");
            string html = browser.GetStringAsync("admin/page/baseSet/baseSet_list.aspx").Result;
            Assert.Contains("value=\"" + maxPacketCount + "\" name=\"txtMaxPacketCount\"", html);

            string logo = "/upload/shop/" + Stored(Upload(browser, "upload", "shop", Png(16, 16), "logo.png"));
            string after = AppFixture.PostBack(browser, "admin/page/baseSet/baseSet_list.aspx", new Dictionary<string, string>
            {
                { "txtMaxPacketCount", (maxPacketCount + 1).ToString() }, { "txtSeePercent", "0.45" }, { "txtRecommendFrozenDays", "9" },
                { "hfddefaultShopLogo", logo }, { "btnSubmit", "保存" }
            });

            Assert.Contains("更新成功", after);
            Assert.Equal(maxPacketCount + 1, Scalar("select maxPacketCount from Sys_BaseSet"));
            Assert.Equal(0.45m, Convert.ToDecimal(app.Sql("select seePercent from Sys_BaseSet")));
            Assert.Equal(9, Scalar("select recommendFrozenDays from Sys_BaseSet"));
            Assert.Equal(logo, (string)app.Sql("select defaultShopLogo from Sys_BaseSet"));
            Assert.Contains("value=\"" + logo + "\"", browser.GetStringAsync("admin/page/baseSet/baseSet_list.aspx").Result);
        }

        #endregion

        #region admins

        [Fact]
        public void Admin_edit_delete_and_batch_delete()
        {
            string unique = Unique();
            int edited = NewAdmin("ae-" + unique, 1), gone = NewAdmin("ad-" + unique, 1), b1 = NewAdmin("ab1-" + unique, 1), b2 = NewAdmin("ab2-" + unique, 1);
            var browser = LoggedIn("admin/page/admin/admin_list.aspx");

            // The page sends an empty password to keep the old one.
            Assert.Equal(200, (int)Act(browser, "admin/admin.ashx", "act", "edit", "id", edited.ToString(), "adminName", "ae2-" + unique, "password", "", "roleId", "1")["statusCode"]);
            Assert.Equal("ae2-" + unique, (string)app.Sql("select adminName from Sys_Admin where id = @p0", edited));
            Assert.Equal("pw", (string)app.Sql("select password from Sys_Admin where id = @p0", edited));

            Assert.Equal(200, (int)Act(browser, "admin/admin.ashx", "act", "del", "id", gone.ToString())["statusCode"]);
            Assert.Equal(200, (int)Act(browser, "admin/admin.ashx", "act", "delRange", "data", b1 + "," + b2)["statusCode"]);
            Assert.Equal(0, Scalar("select count(*) from Sys_Admin where id in (@p0, @p1, @p2)", gone, b1, b2));

            Assert.Equal(1, Logs("admin_list.aspx", 40, "ae2-" + unique));
            Assert.Equal(1, Logs("admin_list.aspx", 30, "ad-" + unique));
            Assert.Equal(1, Logs("admin_list.aspx", 50, "ab2-" + unique));
        }

        [Fact]
        public void Admin_edit_refuses_a_taken_name()
        {
            string unique = Unique();
            int id = NewAdmin("an-" + unique, 1);
            var browser = LoggedIn("admin/page/admin/admin_list.aspx");

            Assert.Equal(1012, (int)Act(browser, "admin/admin.ashx", "act", "edit", "id", id.ToString(), "adminName", "admin", "password", "", "roleId", "1")["statusCode"]);
            Assert.Equal("an-" + unique, (string)app.Sql("select adminName from Sys_Admin where id = @p0", id));
        }

        #endregion

        #region uploads

        [Fact]
        public void Upload_stores_files_under_upload_dic_and_answers_their_names()
        {
            string dic = "t" + Unique();
            var browser = LoggedIn("admin/page/ad/ad_edit.aspx?paramsPPP=");
            byte[] png = Png(40, 20);

            string picture = Stored(Upload(browser, "upload", dic, png, "a.png"));
            Assert.EndsWith(".png", picture);
            Assert.Equal(png, File.ReadAllBytes(UploadPath(dic, picture)));

            string file = Stored(Upload(browser, "uploadFile", dic, new byte[] { 1, 2, 3 }, "notes.txt"));
            Assert.EndsWith(".txt", file);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(UploadPath(dic, file)));

            string video = Stored(Upload(browser, "uploadVideo", dic, new byte[] { 4, 5, 6 }, "clip.mp4"));
            Assert.EndsWith(".mp4", video);
            Assert.Equal(new byte[] { 4, 5, 6 }, File.ReadAllBytes(UploadPath(dic, video)));

            // uploadm keeps the picture and answers the name of its copy scaled to maxWidth ("m" + name).
            string scaled = Stored(Upload(browser, "uploadm", dic, png, "b.png", "&maxWidth=20"));
            Assert.StartsWith("m", scaled);
            Assert.Equal(png, File.ReadAllBytes(UploadPath(dic, scaled.Substring(1))));
            using (var image = Image.FromFile(UploadPath(dic, scaled)))
            {
                Assert.Equal(20, image.Width);
                Assert.Equal(10, image.Height);
            }

            var base64 = browser.PostAsync("admin/page/ashx/common/upload.ashx?act=saveBase64Image&dic=" + dic, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "image", "data:image/png;base64," + Convert.ToBase64String(png) }
            })).Result.Content.ReadAsStringAsync().Result;
            Assert.StartsWith("/upload/" + dic + "/", base64);
            Assert.EndsWith(".png", base64);
            using (var image = Image.FromFile(UploadPath(dic, base64.Substring(("/upload/" + dic + "/").Length))))
            {
                Assert.Equal(40, image.Width);
            }
        }

        [Theory]
        [InlineData("upload")]
        [InlineData("uploadm")]
        [InlineData("uploadFile")]
        [InlineData("uploadVideo")]
        [InlineData("saveBase64Image")]
        public void Upload_refuses_a_dic_that_leaves_upload(string act)
        {
            string dic = "../out" + Unique();
            var browser = LoggedIn("admin/page/ad/ad_edit.aspx?paramsPPP=");
            byte[] png = Png(8, 8);

            string answer = act == "saveBase64Image"
                ? browser.PostAsync("admin/page/ashx/common/upload.ashx?act=saveBase64Image&dic=" + Uri.EscapeDataString(dic), new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "image", "data:image/png;base64," + Convert.ToBase64String(png) }
                    })).Result.Content.ReadAsStringAsync().Result
                : Upload(browser, act, dic, png, "a.png", "&maxWidth=4");

            if (act == "saveBase64Image")
            {
                Assert.Equal("", answer);
            }
            else
            {
                Assert.Equal("error", (string)JObject.Parse(answer)["result"]);
            }
            Assert.False(Directory.Exists(Path.Combine(app.WebRoot, dic.Substring(3))));
            Assert.False(Directory.Exists(Path.Combine(app.WebRoot, "upload", dic)));
        }

        [Theory]
        [InlineData("upload")]
        [InlineData("uploadm")]
        [InlineData("uploadFile")]
        [InlineData("uploadVideo")]
        public void Upload_refuses_a_file_the_server_would_run(string act)
        {
            string dic = "t" + Unique();
            var browser = LoggedIn("admin/page/ad/ad_edit.aspx?paramsPPP=");

            string answer = Upload(browser, act, dic, System.Text.Encoding.UTF8.GetBytes("hello"), "page.aspx", "&maxWidth=4");

            Assert.Equal("error", (string)JObject.Parse(answer)["result"]);
            Assert.Empty(Directory.GetFiles(Path.Combine(app.WebRoot, "upload", dic)));
        }

        #endregion

        #region refusals without the button

        public static IEnumerable<object[]> Writes()
        {
            yield return new object[] { "team/team_list.aspx", "team/team.ashx", new[] { "act", "edit", "id", "1", "openId", "", "lOpenId", "" }, 1005 };
            yield return new object[] { "shop/shop_list.aspx", "shop/shop.ashx", new[] { "act", "edit", "id", "1", "shopNO", "x" }, 403 };
            yield return new object[] { "shop/shop_list.aspx", "shop/shop.ashx", new[] { "act", "fx", "shopId", "1", "amt", "0" }, 403 };
            yield return new object[] { "adType/adType_list.aspx", "adType/adType.ashx", new[] { "act", "edit", "id", "1", "typeName", "x" }, 1004 };
            yield return new object[] { "adType/adType_list.aspx", "adType/adType.ashx", new[] { "act", "del", "id", "1" }, 1004 };
            yield return new object[] { "adType/adType_list.aspx", "adType/adType.ashx", new[] { "act", "delRange", "data", "1" }, 1004 };
            yield return new object[] { "ad/ad_list.aspx", "ad/ad.ashx", new[] { "act", "pass", "id", "1" }, 1004 };
            yield return new object[] { "ad/ad_list.aspx", "ad/ad.ashx", new[] { "act", "reject", "id", "1" }, 1004 };
            yield return new object[] { "rechargePlan/rechargePlan_list.aspx", "rechargePlan/rechargePlan.ashx", new[] { "act", "edit", "id", "1", "rpName", "x" }, 1006 };
            yield return new object[] { "rechargePlan/rechargePlan_list.aspx", "rechargePlan/rechargePlan.ashx", new[] { "act", "del", "id", "1" }, 1006 };
            yield return new object[] { "rechargePlan/rechargePlan_list.aspx", "rechargePlan/rechargePlan.ashx", new[] { "act", "delRange", "data", "1" }, 1006 };
            yield return new object[] { "with/with_list.aspx", "with/with.ashx", new[] { "act", "pass", "id", "1" }, 403 };
            yield return new object[] { "with/with_list.aspx", "with/with.ashx", new[] { "act", "reject", "id", "1" }, 403 };
            yield return new object[] { "admin/admin_list.aspx", "admin/admin.ashx", new[] { "act", "edit", "id", "1", "adminName", "x" }, 401 };
            yield return new object[] { "admin/admin_list.aspx", "admin/admin.ashx", new[] { "act", "del", "id", "1" }, 401 };
            yield return new object[] { "admin/admin_list.aspx", "admin/admin.ashx", new[] { "act", "delRange", "data", "1" }, 401 };
        }

        [Fact]
        public void Ad_list_needs_the_search_button_and_ad_audit_the_audit_button_itself()
        {
            string unique = Unique();
            int id = NewAd(NewAdType("tr-" + unique), "ad-" + unique);
            var noSearch = LoggedIn("admin/page/ad/ad_list.aspx", NewAdminWithButtons("20"), "pw");
            var list = Act(noSearch, "ad/ad.ashx", "act", "getList", "pageNumber", "1", "pageSize", "10", "shopName", "", "shopNO", "", "start", "", "end", "");
            Assert.Equal(1004, (int)list["statusCode"]);
            Assert.Null(list["rows"]);

            // 160 is not the audit button 60.
            var browser = LoggedIn("admin/page/ad/ad_list.aspx", NewAdminWithButtons("10,160"), "pw");
            Assert.Equal(1004, (int)Act(browser, "ad/ad.ashx", "act", "pass", "id", id.ToString())["statusCode"]);
            Assert.Equal(1004, (int)Act(browser, "ad/ad.ashx", "act", "reject", "id", id.ToString())["statusCode"]);
            Assert.Equal(10, Scalar("select state from Shop_AD where id = @p0", id));
        }

        [Theory]
        [MemberData(nameof(Writes))]
        public void List_writes_are_refused_to_a_role_with_search_only(string page, string handler, string[] pairs, int statusCode)
        {
            string name = NewAdminWithButtons("10");
            var browser = LoggedIn("admin/page/" + page, name, "pw");
            int logs = Scalar("select count(*) from Sys_OperLog");

            Assert.Equal(statusCode, (int)Act(browser, handler, pairs)["statusCode"]);
            Assert.Equal(logs, Scalar("select count(*) from Sys_OperLog"));
        }

        [Theory]
        [InlineData("ad/ad_edit.aspx?paramsPPP=", "txtAdTitle", "没有权限")]
        [InlineData("rechargePlan/rechargePlan_edit.aspx?paramsP=", "txtRpName", "没有权限")]
        [InlineData("role/role_edit.aspx?paramsP=", "txtRoleName", "没有权限")]
        [InlineData("baseSet/baseSet_list.aspx", "txtMaxPacketCount", "无权访问")]
        public void Edit_pages_refuse_a_role_with_search_only(string page, string field, string message)
        {
            string name = NewAdminWithButtons("10");
            var browser = LoggedIn("admin/page/" + page, name, "pw");
            int logs = Scalar("select count(*) from Sys_OperLog");
            int maxPacketCount = Scalar("select maxPacketCount from Sys_BaseSet");

            string answer = AppFixture.PostBack(browser, "admin/page/" + page, new Dictionary<string, string>
            {
                { field, "77" }, { "hfd", "[]" }, { "txtDetail2", "" }, { "btnSubmit", "保存" }
            });

            Assert.Contains(message, answer);
            Assert.Equal(logs, Scalar("select count(*) from Sys_OperLog"));
            Assert.Equal(0, Scalar("select count(*) from Shop_AD where adTitle = '77'") + Scalar("select count(*) from Sys_RechargePlan where rpName = '77'") + Scalar("select count(*) from Sys_Role where roleName = '77'"));
            Assert.Equal(maxPacketCount, Scalar("select maxPacketCount from Sys_BaseSet"));
        }

        #endregion
    }
}
