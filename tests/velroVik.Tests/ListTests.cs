/*
 * Drives the back office's login, logout, list pages and list handlers through the running program
 * with a cookie-keeping browser. Each test writes its own rows, through the API for users and
 * shops and through Sql for everything else, with names ending in a per-test random suffix. It
 * then asks a list handler for page one with a filter chosen so that only one of its rows can
 * match, and checks total and the row's fields. ListText sends every filter a list page sends,
 * filling unset ones with the empty or first-item defaults from Filters; an answer to a refused
 * request carries no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// The back office's login, logout and lists, through the started program as a browser uses them:
    /// a session cookie, a Referer, and every filter the list page sends (empty when not set).
    /// </summary>
    [Collection("app")]
    public class ListTests
    {
        /// <summary>
        /// Shared fixture: rows from other tests stay in the same database, so every filter
        /// includes this test's suffix.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// Eight hex characters of a new GUID. xunit makes a new instance for each test, so each
        /// test gets its own suffix and its names match none of the other tests' rows.
        /// </summary>
        private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Fixed insert time for the directly written rows that have one; lists are asked with
        /// empty start and end, and the expected totals show that such rows are still counted.
        /// </summary>
        private const string Now = "2024-05-06 07:08:09";

        // The filters each list page sends (src/admin/js/list.js params); "=0" is a drop-down's first item.
        private static readonly Dictionary<string, string> Filters = new Dictionary<string, string>
        {
            { "users", "nickName tcNO sex=0 start end" },
            { "team", "userId nickName lNickName start end" },
            { "shop", "userId shopName shopNO start end" },
            { "ad", "shopId shopName shopNO adTypeId=0 state=0 start end" },
            { "adType", "typeName isView=0" },
            { "admin", "adminName roleId=0" },
            { "rechargePlan", "rpName isView=0" },
            { "with", "userId nickName state=0 start end" },
            { "fans", "shopId nickName shopName start end" },
            { "follow", "userId nickName shopName start end" },
            { "collection", "userId nickName adTitle start end" },
            { "footPrint", "userId nickName adTitle start end" },
            { "share", "userId nickName lNickName shareType=0 start end" },
            { "userInOut", "userId nickName tranType=0 start end" },
            { "shopInOut", "shopId shopName tranType=0 start end" },
            { "role", "roleName" },
        };

        public ListTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// A new browser logged in as the default admin, so its cookie carries an admin session.
        /// </summary>
        private HttpClient Admin()
        {
            var browser = app.Browser();
            app.LogIn(browser);
            return browser;
        }

        /// <summary>Asks a list handler for its first page as the list page does; the given filters set.</summary>
        private static string ListText(HttpClient browser, string name, params string[] set)
        {
            // The Referer names the list page the handler belongs to, as that page's script would
            // send it.
            browser.DefaultRequestHeaders.Referrer = new Uri(browser.BaseAddress, "admin/page/" + name + "/" + name + "_list.aspx");
            // Base paging: the first page, ten rows, and empty sort fields.
            var pairs = new List<string> { "act", "getList", "pageNumber", "1", "pageSize", "10", "sortName", "", "sortOrder", "" };
            // Each filter of the list is sent in its written order: its value comes from set when
            // the name appears there at a key position, otherwise from the default after "=",
            // otherwise it is empty. For ListText(b, "ad", "shopName", "asX", "state", "20") the
            // pairs are shopId "", shopName "asX", shopNO "", adTypeId "0", state "20", start ""
            // and end "".
            foreach (var f in Filters[name].Split(' '))
            {
                string key = f.Split('=')[0];
                // Array.IndexOf finds only the first occurrence, and the even-index check means a
                // filter name that appears only as another key's value falls back to its default.
                int i = Array.IndexOf(set, key);
                pairs.Add(key);
                pairs.Add(i >= 0 && i % 2 == 0 ? set[i + 1] : (f.Contains("=") ? f.Split('=')[1] : ""));
            }
            // Each list has its own handler at admin/page/ashx/{name}/{name}.ashx.
            return AppFixture.PostForm(browser, "admin/page/ashx/" + name + "/" + name + ".ashx", pairs.ToArray());
        }

        private static JObject List(HttpClient browser, string name, params string[] set)
        {
            // Parsing throws when the handler answers anything but JSON, so a refused request
            // fails here; tests that expect a refusal use ListText instead.
            return JObject.Parse(ListText(browser, name, set));
        }

        /// <summary>
        /// The openId is derived from the nick name, so a second call with the same name returns
        /// the same user instead of a new one.
        /// </summary>
        private int User(string nickName)
        {
            var answer = app.PostJson("api/GetOpenId/Authorization", new { openId = "o-" + nickName, nickName });
            return (int)answer["body"]["userId"];
        }

        private int Shop(int userId, string shopName)
        {
            // The returned body is the new shop's id; shopDetail is filled so the request carries
            // every field the API tests send.
            return (int)app.PostJson("api/Shop/CreateShop", new { userId, shopName, shopDetail = "d" })["body"];
        }

        /// <summary>
        /// Runs an insert and returns the largest id in its table, taken as the third word of the
        /// SQL: for "insert into AD_Type (..." that word is AD_Type. The SQL must start with
        /// "insert into" and the table name. The result is the new row's id only while nothing else
        /// inserts into that table in between, which holds because classes of the "app" collection
        /// run one at a time.
        /// </summary>
        private int Id(string sql, params object[] values)
        {
            app.Sql(sql, values);
            return Convert.ToInt32(app.Sql("select max(id) from " + sql.Split(' ')[2]));
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused_and_lists_answer_it_no_rows()
        {
            // This browser never logs in successfully, so it has no admin session.
            var browser = app.Browser();
            string page = app.LogIn(browser, "admin", "wrong");
            Assert.Contains("管理员名或密码错误", page);
            // After the failed login, the same cookie jar still gets no rows from a list.
            Assert.DoesNotContain("\"rows\"", ListText(browser, "users"));
        }

        [Fact]
        public void Every_list_without_login_answers_no_rows()
        {
            var browser = app.Browser();
            // Every list in Filters is asked with all its filters at their defaults.
            foreach (var name in Filters.Keys)
            {
                Assert.DoesNotContain("\"rows\"", ListText(browser, name));
            }
        }

        [Fact]
        public void Logout_ends_the_session_and_a_page_then_goes_to_login()
        {
            var browser = Admin();
            // The role list answers rows while the session is live, as the baseline for the checks
            // after logout.
            Assert.NotNull(List(browser, "role")["rows"]);
            Assert.Equal("success", AppFixture.PostForm(browser, "admin/page/ashx/admin/admin.ashx", "act", "loginOut"));
            // Redirects are followed, so the final URL shows that the page sent the browser to the
            // login page.
            var answer = browser.GetAsync("admin/page/users/users_list.aspx").Result;
            Assert.EndsWith("/admin/login.aspx", answer.RequestMessage.RequestUri.AbsolutePath);
            Assert.DoesNotContain("\"rows\"", ListText(browser, "role"));
        }

        [Fact]
        public void Every_list_page_opens_after_login_with_its_table()
        {
            var browser = Admin();
            foreach (var name in Filters.Keys)
            {
                string path = "admin/page/" + name + "/" + name + "_list.aspx";
                // All pages share one session; a lost session would end at login.aspx and fail the
                // path check.
                var answer = browser.GetAsync(path).Result;
                Assert.Equal(200, (int)answer.StatusCode);
                Assert.EndsWith(path, answer.RequestMessage.RequestUri.AbsolutePath);
                Assert.Contains("<table id=\"list\"", answer.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void Users_list_filters_by_nick_name_and_sums_each_kind_of_coin()
        {
            int id = User("ua" + unique);
            User("ub" + unique);
            // Tuples are (tranType, amount), summing by type to 10 = 1.5, 20 = 2, 30 = 3 + 4.25 =
            // 7.25 and 40 = 9. The expected allInAmount of 10.75 is 1.5 + 2 + 7.25, so type 40 is
            // not part of it.
            foreach (var t in new[] { (10, 1.5m), (20, 2m), (30, 3m), (30, 4.25m), (40, 9m) })
            {
                app.Sql("insert into User_InOutDetail (userId, amount, tranType, insDateTime) values (@p0, @p1, @p2, @p3)", id, t.Item2, t.Item1, Now);
            }
            // Tuples are (state, amount). withAmount is expected to equal the state 20 amount of 6
            // and withingAmount the state 10 amount of 5; the state 30 amount of 7 appears in
            // neither.
            foreach (var w in new[] { (10, 5m), (20, 6m), (30, 7m) })
            {
                app.Sql("insert into User_With (userId, amount, state, insDateTime) values (@p0, @p1, @p2, @p3)", id, w.Item2, w.Item1, Now);
            }

            // The ub user's name differs in its second letter, so only the ua user can match.
            var list = List(Admin(), "users", "nickName", "ua" + unique);
            Assert.Equal(1, (int)list["total"]);
            var row = list["rows"][0];
            Assert.Equal(id, (int)row["id"]);
            Assert.Equal(10.75m, (decimal)row["allInAmount"]);
            Assert.Equal(1.5m, (decimal)row["seeAmount"]);
            Assert.Equal(2m, (decimal)row["shareAmount"]);
            Assert.Equal(7.25m, (decimal)row["recommendAmount"]);
            Assert.Equal(6m, (decimal)row["withAmount"]);
            Assert.Equal(5m, (decimal)row["withingAmount"]);
        }

        [Fact]
        public void Team_list_filters_by_nick_name_and_shows_the_upline()
        {
            int user = User("ta" + unique), upline = User("tl" + unique);
            // Each user is recorded as the other's upline, so the filter has to apply to the row's
            // own user: the second row's upline nick name is the ta name too.
            app.Sql("insert into User_Rela (userId, openId, lUserId, lOpenId, insDateTime) values (@p0, @p1, @p2, @p3, @p4)", user, "o-ta" + unique, upline, "o-tl" + unique, Now);
            app.Sql("insert into User_Rela (userId, openId, lUserId, lOpenId, insDateTime) values (@p0, @p1, @p2, @p3, @p4)", upline, "o-tl" + unique, user, "o-ta" + unique, Now);

            var list = List(Admin(), "team", "nickName", "ta" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("tl" + unique, (string)list["rows"][0]["lNickName"]);
            Assert.Equal("o-tl" + unique, (string)list["rows"][0]["lOpenId"]);
        }

        [Fact]
        public void Shop_list_filters_by_shop_name_and_totals_each_transaction_type()
        {
            int owner = User("so" + unique);
            int shop = Shop(owner, "sa" + unique);
            Shop(owner, "sb" + unique);
            // Tuples are (tranType, amount). Type 10 sums 100 + 50.5 = 150.5 for allRecharge, and
            // types 20, 30, 40 and 50 give adRecharge 20, adOut 7.5, adBack 2.25 and fRecharge 1,
            // one row each.
            foreach (var t in new[] { (10, 100m), (10, 50.5m), (20, 20m), (30, 7.5m), (40, 2.25m), (50, 1m) })
            {
                app.Sql("insert into Shop_InOutDetail (shopId, amount, tranType, insDateTime) values (@p0, @p1, @p2, @p3)", shop, t.Item2, t.Item1, Now);
            }

            var list = List(Admin(), "shop", "shopName", "sa" + unique);
            Assert.Equal(1, (int)list["total"]);
            var row = list["rows"][0];
            Assert.Equal(shop, (int)row["id"]);
            // nickName comes from the shop owner's user row.
            Assert.Equal("so" + unique, (string)row["nickName"]);
            Assert.Equal(150.5m, (decimal)row["allRecharge"]);
            Assert.Equal(20m, (decimal)row["adRecharge"]);
            Assert.Equal(7.5m, (decimal)row["adOut"]);
            Assert.Equal(2.25m, (decimal)row["adBack"]);
            Assert.Equal(1m, (decimal)row["fRecharge"]);
        }

        [Fact]
        public void Ad_list_filters_by_shop_name_and_state()
        {
            int user = User("ao" + unique);
            int shop = Shop(user, "as" + unique);
            // A new ad type with isView 1 and isDelete 2; its id is needed for the ads below.
            int type = Id("insert into AD_Type (typeName, isView, isDelete) values (@p0, 1, 2)", "at" + unique);
            foreach (var state in new[] { 10, 20 })
            {
                // One ad per state, titled with the state and the suffix; only the state filter
                // separates the two.
                app.Sql("insert into Shop_AD (userId, shopId, adTypeId, adTitle, state, insDateTime) values (@p0, @p1, @p2, @p3, @p4, @p5)", user, shop, type, "ad" + state + unique, state, Now);
            }

            var list = List(Admin(), "ad", "shopName", "as" + unique, "state", "20");
            Assert.Equal(1, (int)list["total"]);
            var row = list["rows"][0];
            // The row carries the ad type's name and the owner's nick name; stateName is the text
            // the list gives for state 20.
            Assert.Equal("ad20" + unique, (string)row["adTitle"]);
            Assert.Equal("at" + unique, (string)row["typeName"]);
            Assert.Equal("ao" + unique, (string)row["nickName"]);
            Assert.Equal("已审核", (string)row["stateName"]);
        }

        [Fact]
        public void Ad_type_list_filters_by_name_and_shown()
        {
            app.Sql("insert into AD_Type (typeName, isView, isDelete) values (@p0, 1, 2)", "ta" + unique);
            app.Sql("insert into AD_Type (typeName, isView, isDelete) values (@p0, 2, 2)", "tb" + unique);

            // The name filter is only the suffix, which both types contain, so finding either
            // needs a match on part of the name; isView 2 then leaves only the tb type.
            var list = List(Admin(), "adType", "typeName", unique, "isView", "2");
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("tb" + unique, (string)list["rows"][0]["typeName"]);
        }

        [Fact]
        public void Admin_list_filters_by_name_and_shows_the_role_name()
        {
            // Two admins on role 1; the name filter picks the ma one, and the row carries the name
            // of role 1.
            app.Sql("insert into Sys_Admin (adminName, password, roleId) values (@p0, 'x', 1)", "ma" + unique);
            app.Sql("insert into Sys_Admin (adminName, password, roleId) values (@p0, 'x', 1)", "mb" + unique);

            var list = List(Admin(), "admin", "adminName", "ma" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("超级管理员", (string)list["rows"][0]["roleName"]);
        }

        [Fact]
        public void Recharge_plan_list_filters_by_name()
        {
            // Only the pa plan has amount 9.5, so the amount read back shows which plan matched.
            app.Sql("insert into Sys_RechargePlan (rpName, amount, seconds, num, sort, isView, insDateTime) values (@p0, 9.5, 30, 2, 1, 1, @p1)", "pa" + unique, Now);
            app.Sql("insert into Sys_RechargePlan (rpName, amount, seconds, num, sort, isView, insDateTime) values (@p0, 1, 1, 1, 1, 1, @p1)", "pb" + unique, Now);

            var list = List(Admin(), "rechargePlan", "rpName", "pa" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(9.5m, (decimal)list["rows"][0]["amount"]);
        }

        [Fact]
        public void Withdrawal_list_filters_by_nick_name_and_state()
        {
            int user = User("wa" + unique);
            // Two withdrawals by one user in states 10 and 20; filtering by state 20 leaves the
            // 8.5 one, whose state name is Passed.
            app.Sql("insert into User_With (userId, amount, state, insDateTime) values (@p0, 3, 10, @p1)", user, Now);
            app.Sql("insert into User_With (userId, amount, state, insDateTime) values (@p0, 8.5, 20, @p1)", user, Now);

            var list = List(Admin(), "with", "nickName", "wa" + unique, "state", "20");
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(8.5m, (decimal)list["rows"][0]["amount"]);
            Assert.Equal("Passed", (string)list["rows"][0]["stateName"]);
        }

        [Fact]
        public void Fans_list_filters_by_shop_name()
        {
            int fan = User("fa" + unique);
            int shopA = Shop(fan, "fsa" + unique), shopB = Shop(fan, "fsb" + unique);
            // One fan of two shops; the shop name filter keeps only the row for the fsa shop.
            app.Sql("insert into Shop_Fans (userId, shopId, insDateTime) values (@p0, @p1, @p2)", fan, shopA, Now);
            app.Sql("insert into Shop_Fans (userId, shopId, insDateTime) values (@p0, @p1, @p2)", fan, shopB, Now);

            var list = List(Admin(), "fans", "shopName", "fsa" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("fa" + unique, (string)list["rows"][0]["nickName"]);
        }

        [Fact]
        public void Follow_collection_and_footprint_lists_each_show_their_own_kind_of_record()
        {
            int user = User("ra" + unique);
            int shop = Shop(user, "rs" + unique);
            int type = Id("insert into AD_Type (typeName, isView, isDelete) values (@p0, 1, 2)", "rt" + unique);
            int ad = Id("insert into Shop_AD (userId, shopId, adTypeId, adTitle, state, insDateTime) values (@p0, @p1, @p2, @p3, 20, @p4)", user, shop, type, "rad" + unique, Now);
            // typeId 10 footprint, 20 collection, 30 follow; isDelete 2 kept, 1 deleted.
            foreach (var r in new[] { (10, 2), (20, 2), (30, 2), (10, 1), (20, 1), (30, 1) })
            {
                app.Sql("insert into AD_Records (userId, shopId, adId, typeId, isDelete, insDateTime) values (@p0, @p1, @p2, @p3, @p4, @p5)", user, shop, ad, r.Item1, r.Item2, Now);
            }
            var browser = Admin();

            // Each of the three lists is expected to count exactly one of the six records, the
            // kept one of its own type; deleted rows and the other types are left out.
            var follow = List(browser, "follow", "nickName", "ra" + unique);
            Assert.Equal(1, (int)follow["total"]);
            Assert.Equal(30, (int)follow["rows"][0]["typeId"]);
            Assert.Equal("rs" + unique, (string)follow["rows"][0]["shopName"]);

            // The collection and footprint lists are filtered by ad title, the follow list by the
            // user's nick name.
            var collection = List(browser, "collection", "adTitle", "rad" + unique);
            Assert.Equal(1, (int)collection["total"]);
            Assert.Equal(20, (int)collection["rows"][0]["typeId"]);

            var footPrint = List(browser, "footPrint", "adTitle", "rad" + unique);
            Assert.Equal(1, (int)footPrint["total"]);
            Assert.Equal(10, (int)footPrint["rows"][0]["typeId"]);
            Assert.Equal("ra" + unique, (string)footPrint["rows"][0]["nickName"]);
        }

        [Fact]
        public void Share_list_filters_by_upline_nick_name()
        {
            int user = User("ha" + unique), first = User("hl1" + unique), second = User("hl2" + unique);
            // One user with two uplines, share type 10 through hl1 and type 20 through hl2;
            // filtering by the upline nick name hl2 keeps only the second.
            app.Sql("insert into User_Share (userId, lUserId, shareType, insDateTime) values (@p0, @p1, 10, @p2)", user, first, Now);
            app.Sql("insert into User_Share (userId, lUserId, shareType, insDateTime) values (@p0, @p1, 20, @p2)", user, second, Now);

            var list = List(Admin(), "share", "lNickName", "hl2" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("ha" + unique, (string)list["rows"][0]["nickName"]);
            Assert.Equal(20, (int)list["rows"][0]["shareType"]);

            // A request without the end date has no upper bound.
            var noEnd = JObject.Parse(AppFixture.PostForm(Admin(), "admin/page/ashx/share/share.ashx", "act", "getList", "pageNumber", "1", "pageSize", "10",
                "userId", "", "nickName", "", "lNickName", "hl2" + unique, "shareType", "0", "start", ""));
            // This request also leaves out sortName and sortOrder, and the handler still answers
            // the same single row.
            Assert.Equal(1, (int)noEnd["total"]);
        }

        [Fact]
        public void User_transaction_list_filters_by_nick_name_and_type()
        {
            int user = User("ia" + unique);
            // Types 10 and 30; the tranType 30 filter keeps the 4.5 row, whose type name is
            // Recommend.
            app.Sql("insert into User_InOutDetail (userId, amount, tranType, insDateTime) values (@p0, 1, 10, @p1)", user, Now);
            app.Sql("insert into User_InOutDetail (userId, amount, tranType, insDateTime) values (@p0, 4.5, 30, @p1)", user, Now);

            var list = List(Admin(), "userInOut", "nickName", "ia" + unique, "tranType", "30");
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(4.5m, (decimal)list["rows"][0]["amount"]);
            Assert.Equal("Recommend", (string)list["rows"][0]["tranTypeName"]);
        }

        [Fact]
        public void Shop_transaction_list_filters_by_shop_name_and_type()
        {
            int shop = Shop(User("ja" + unique), "js" + unique);
            // Types 10 and 50; the tranType 50 filter keeps the 12.5 row, whose type name is
            // FReCharge.
            app.Sql("insert into Shop_InOutDetail (shopId, amount, tranType, insDateTime) values (@p0, 100, 10, @p1)", shop, Now);
            app.Sql("insert into Shop_InOutDetail (shopId, amount, tranType, insDateTime) values (@p0, 12.5, 50, @p1)", shop, Now);

            var list = List(Admin(), "shopInOut", "shopName", "js" + unique, "tranType", "50");
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal(12.5m, (decimal)list["rows"][0]["amount"]);
            Assert.Equal("FReCharge", (string)list["rows"][0]["tranTypeName"]);
        }

        [Fact]
        public void Role_list_filters_by_name()
        {
            // The descriptions tell the two roles apart, so the one read back shows which role the
            // rb filter found.
            app.Sql("insert into Sys_Role (roleName, description) values (@p0, 'first')", "ra" + unique);
            app.Sql("insert into Sys_Role (roleName, description) values (@p0, 'second')", "rb" + unique);

            var list = List(Admin(), "role", "roleName", "rb" + unique);
            Assert.Equal(1, (int)list["total"]);
            Assert.Equal("second", (string)list["rows"][0]["description"]);
        }
    }
}
