/*
 * Drives the mini-program's Web API end to end over HTTP against the program that AppFixture
 * starts. Requests are JSON sent through PostJson, and each test checks the statusCode/body
 * envelope that comes back and, through Sql, the rows left in the test copy's database. Users come
 * from the Authorization action with a fresh openId, shops come from CreateShop, and shop logos
 * are sent as PNG data URLs built in memory. Besides the actions themselves, the tests check the
 * duration log the program writes under the web root and the Swagger document and page.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// The Web API jobs of the mini-program, through the started program.
    /// </summary>
    [Collection("app")]
    public class ApiTests
    {
        /// <summary>
        /// One fixture is shared by every class in the "app" collection, so the database and
        /// uploaded files persist across tests; each test therefore makes its own users with new
        /// openIds instead of expecting empty tables.
        /// </summary>
        private readonly AppFixture app;

        public ApiTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Authorization_creates_a_user_then_updates_it_and_reports_its_shop()
        {
            // A new GUID makes the openId unknown to the database, so the first call has to take
            // the create path.
            string openId = "o-" + Guid.NewGuid().ToString("N");
            var first = app.PostJson("api/GetOpenId/Authorization", new { openId, nickName = "Ann", city = "Xi'an" });
            Assert.Equal(200, (int)first["statusCode"]);
            int userId = (int)first["body"]["userId"];
            Assert.True(userId > 0);
            // A user just created owns no shop yet, which the action reports as shopId 0.
            Assert.Equal(0, (int)first["body"]["shopId"]);

            // Same openId again: the same userId comes back and the sent fields overwrite the
            // stored ones, as the nickName read back shows.
            var again = app.PostJson("api/GetOpenId/Authorization", new { openId, nickName = "Anna", city = "Beijing" });
            Assert.Equal(userId, (int)again["body"]["userId"]);
            Assert.Equal("Anna", (string)app.Sql("select nickName from User_Users where id = @p0", userId));

            var shop = app.PostJson("api/Shop/CreateShop", new { userId, shopName = "Ann's", shopDetail = "tea" });
            Assert.Equal(200, (int)shop["statusCode"]);
            // CreateShop answers the new shop's id as the bare body, not inside an object.
            int shopId = (int)shop["body"];
            Assert.True(shopId > 0);

            // Only the openId is sent this time; the answer now carries the shop just created for
            // this user.
            var withShop = app.PostJson("api/GetOpenId/Authorization", new { openId });
            Assert.Equal(shopId, (int)withShop["body"]["shopId"]);
        }

        /// <summary>
        /// Builds a 4x4 PNG filled with one colour and returns it as a data URL with the image/png
        /// prefix, the form in which the shopLogo field is posted.
        /// </summary>
        private static string PngDataUrl(Color color)
        {
            using (var bmp = new Bitmap(4, 4))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(color);
                bmp.Save(ms, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Creates a user with a never-used openId and returns its id, for tests that only need
        /// some existing user.
        /// </summary>
        private int NewUser()
        {
            return (int)app.PostJson("api/GetOpenId/Authorization", new { openId = "o-" + Guid.NewGuid().ToString("N") })["body"]["userId"];
        }

        [Fact]
        public void CreateShop_numbers_the_shop_and_saves_its_logo_then_EditShop_saves_the_changes()
        {
            int userId = NewUser();
            int shopId = (int)app.PostJson("api/Shop/CreateShop", new { userId, shopName = "Tea", shopLogo = PngDataUrl(Color.Red), shopDetail = "green" })["body"];
            // The shop number is not sent, so it is read back to check that the program made one:
            // the prefix followed by at least nine digits.
            string shopNO = (string)app.Sql("select shopNO from Shop_Shop where id = @p0", shopId);
            Assert.Matches("^tc[0-9]{9,}$", shopNO);
            string logo = (string)app.Sql("select shopLogo from Shop_Shop where id = @p0", shopId);
            Assert.StartsWith("/upload/shop/", logo);
            // The stored logo is a site-relative path; the leading slash is trimmed because
            // Path.Combine would otherwise return the rooted second part alone and look outside
            // the web root copy.
            Assert.True(File.Exists(Path.Combine(app.WebRoot, logo.TrimStart('/'))));

            var edit = app.PostJson("api/Shop/EditShop", new { userId, shopId, shopName = "Coffee", shopLogo = PngDataUrl(Color.Blue), shopDetail = "black" });
            Assert.Equal(200, (int)edit["statusCode"]);
            Assert.Equal("Coffee", (string)app.Sql("select shopName from Shop_Shop where id = @p0", shopId));
            Assert.Equal("black", (string)app.Sql("select shopDetail from Shop_Shop where id = @p0", shopId));
            string newLogo = (string)app.Sql("select shopLogo from Shop_Shop where id = @p0", shopId);
            // A new upload is stored under a new path, not under the old file's name.
            Assert.NotEqual(logo, newLogo);

            // Without a new logo the stored one is kept.
            Assert.Equal(200, (int)app.PostJson("api/Shop/EditShop", new { userId, shopId, shopName = "Tea again" })["statusCode"]);
            Assert.Equal(newLogo, (string)app.Sql("select shopLogo from Shop_Shop where id = @p0", shopId));
        }

        [Fact]
        public void Shop_actions_refuse_an_unknown_user_or_shop()
        {
            // userId 999999 is taken to be absent from the fresh database; an unknown user answers
            // 101 for both create and edit, even with shopId 1 on the edit.
            Assert.Equal(101, (int)app.PostJson("api/Shop/CreateShop", new { userId = 999999, shopName = "x" })["statusCode"]);
            Assert.Equal(101, (int)app.PostJson("api/Shop/EditShop", new { userId = 999999, shopId = 1, shopName = "x" })["statusCode"]);
            // A real user with an unknown shop answers 999 instead.
            Assert.Equal(999, (int)app.PostJson("api/Shop/EditShop", new { userId = NewUser(), shopId = 999999, shopName = "x" })["statusCode"]);

            // Another user's shop is not edited.
            int shopId = (int)app.PostJson("api/Shop/CreateShop", new { userId = NewUser(), shopName = "Mine" })["body"];
            // A second new user editing the first user's shop also gets 999, and the name read
            // back afterwards is unchanged.
            Assert.Equal(999, (int)app.PostJson("api/Shop/EditShop", new { userId = NewUser(), shopId, shopName = "Taken" })["statusCode"]);
            Assert.Equal("Mine", (string)app.Sql("select shopName from Shop_Shop where id = @p0", shopId));
        }

        [Fact]
        public void GetOpenId_answers_what_the_sign_in_service_says_for_the_code()
        {
            var answer = app.PostJson("api/GetOpenId/GetOpenId", new { code = "abc123" });
            Assert.Equal(200, (int)answer["statusCode"]);
            // The body is the sign-in service's reply passed through as a JSON string, so it is
            // parsed a second time.
            var session = Newtonsoft.Json.Linq.JObject.Parse((string)answer["body"]);
            Assert.StartsWith("o", (string)session["openid"]);
            Assert.False(string.IsNullOrEmpty((string)session["session_key"]));

            // An empty code is still forwarded; the service's error object comes back the same
            // way, carrying errcode 40029.
            var empty = Newtonsoft.Json.Linq.JObject.Parse((string)app.PostJson("api/GetOpenId/GetOpenId", new { code = "" })["body"]);
            Assert.Equal(40029, (int)empty["errcode"]);
        }

        [Fact]
        public void Every_action_logs_its_duration()
        {
            // This call only makes sure at least one EditShop entry exists; the log file is shared
            // by all tests, so the pattern may match any of their entries.
            app.PostJson("api/Shop/EditShop", new { userId = 999999, shopId = 1 });
            // log/ is left out of the copy AppFixture makes, so this file exists only because the
            // running program wrote it.
            string log = File.ReadAllText(Path.Combine(app.WebRoot, "log/log.txt"));
            Assert.Matches("controller：【Shop】 - action：【EditShop】 take: [0-9.]+ ms", log);
        }

        [Fact]
        public void Api_docs_list_each_action_with_its_xml_summary()
        {
            using (var client = new HttpClient { BaseAddress = new Uri(app.BaseUrl) })
            {
                // The generated document must be Swagger 2.0, list both routes, and give
                // CreateShop a summary that starts with the text shown.
                var docs = Newtonsoft.Json.Linq.JObject.Parse(client.GetStringAsync("swagger/docs/v1").Result);
                Assert.Equal("2.0", (string)docs["swagger"]);
                Assert.StartsWith("店铺创建", (string)docs["paths"]["/api/Shop/CreateShop"]["post"]["summary"]);
                Assert.NotNull(docs["paths"]["/api/GetOpenId/Authorization"]);

                // The UI page at swagger must mention EditShop's route in its HTML.
                string page = client.GetStringAsync("swagger").Result;
                Assert.Contains("/api/Shop/EditShop", page);
            }
        }
    }
}
