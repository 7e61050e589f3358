using System;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// The Web API jobs of the mini-program, through the started program.
    /// </summary>
    [Collection("app")]
    public class ApiTests
    {
        private readonly AppFixture app;

        public ApiTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Authorization_creates_a_user_then_updates_it_and_reports_its_shop()
        {
            string openId = "o-" + Guid.NewGuid().ToString("N");
            var first = app.PostJson("api/GetOpenId/Authorization", new { openId, nickName = "Ann", city = "Xi'an" });
            Assert.Equal(200, (int)first["statusCode"]);
            int userId = (int)first["body"]["userId"];
            Assert.True(userId > 0);
            Assert.Equal(0, (int)first["body"]["shopId"]);

            var again = app.PostJson("api/GetOpenId/Authorization", new { openId, nickName = "Anna", city = "Beijing" });
            Assert.Equal(userId, (int)again["body"]["userId"]);
            Assert.Equal("Anna", (string)app.Sql("select nickName from User_Users where id = @p0", userId));

            var shop = app.PostJson("api/Shop/CreateShop", new { userId, shopName = "Ann's", shopDetail = "tea" });
            Assert.Equal(200, (int)shop["statusCode"]);
            int shopId = (int)shop["body"];
            Assert.True(shopId > 0);

            var withShop = app.PostJson("api/GetOpenId/Authorization", new { openId });
            Assert.Equal(shopId, (int)withShop["body"]["shopId"]);
        }
    }
}
