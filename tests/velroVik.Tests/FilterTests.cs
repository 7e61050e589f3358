/*
 * Tests ApiSecurityFilter and ApiSecurityFilterPub in process, without the server. Run builds an
 * HttpActionContext for ShopController.CreateShop, or for a renamed action through NamedAction,
 * and puts the signing headers on its request. It also sets HttpContext.Current to a request
 * carrying the query or a POST body, then calls OnActionExecuting. A filter passes by leaving
 * Response null; otherwise the statusCode in its JSON answer is the result. Signatures are the MD5
 * of timestamp, nonce, staff id and sign token, followed by the sorted query pairs or the body;
 * the static constructor caches a token for staff 7 before any test runs.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Model;
using Newtonsoft.Json.Linq;
using velroVik.Controllers;
using velroVik.Filters;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// The two signature filters, run on an action context whose request carries the headers, with a real
    /// HttpContext (no controller carries them).
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// The sign token cached for staff 7; ApiSecurityFilter signatures include it in its
        /// default string form, while ApiSecurityFilterPub ones use an empty token.
        /// </summary>
        private static readonly Guid token = Guid.NewGuid();

        static FilterTests()
        {
            // Mono's System.Web switches ConfigurationManager to web.config files once HttpRuntime starts,
            // which outside a host finds none: keep this assembly's App.config (UrlExpireTime, as
            // src/Web.config gives it), which xunit loads into the test AppDomain.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var original = configSystem.GetValue(null);
            // The cache key matches the staffid header "7"; staff 8 is never cached, which the
            // token test relies on.
            HttpRuntime.Cache.Insert("7", new Token { SignToken = token });
            configSystem.SetValue(null, original);
        }

        private static string Now()
        {
            // Milliseconds since the Unix epoch in UTC, as a decimal string; one second after the
            // epoch gives "1000".
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                // Upper-case hex, two digits per byte, which gives 32 characters for the 16-byte
                // hash.
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(text))) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>A POST whose body the host hands to HttpRequest.InputStream.</summary>
        private class PostRequest : System.Web.Hosting.SimpleWorkerRequest
        {
            /// <summary>
            /// UTF-8 bytes of the body, handed out whole as the preloaded entity.
            /// </summary>
            private readonly byte[] body;
            public PostRequest(string body) : base("/", Directory.GetCurrentDirectory(), "api/Shop/CreateShop", "", new StringWriter()) { this.body = Encoding.UTF8.GetBytes(body); }
            public override string GetHttpVerbName() { return "POST"; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Only Content-Length and Content-Type are answered, so HttpRequest sees a JSON body
            /// of the right length; every other known header is absent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return index == HeaderContentLength ? body.Length.ToString() : index == HeaderContentType ? "application/json" : null; }
        }

        /// <summary>Runs the filter; answers the statusCode it wrote, or 0 when the request passes.</summary>
        private static int Run(ActionFilterAttribute filter, string method, string query, string staffId, string timeStamp, string nonce, string signature, string action = "CreateShop", string body = null)
        {
            // A context carrying the query, used as it is when there is no body.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/api/Shop/" + action + "?" + query, query), new HttpResponse(new StringWriter()));
            if (body != null)
            {
                // As Web API's parameter binding does before the filter runs: the body is read to its end.
                HttpContext.Current = new HttpContext(new PostRequest(body));
                new StreamReader(HttpContext.Current.Request.InputStream).ReadToEnd();
            }
            // The filter reads method, URL and headers from this message; each header is added
            // only when given, so null tests a missing header.
            var request = new HttpRequestMessage(new HttpMethod(method), "http://localhost/api/Shop/" + action + "?" + query);
            if (staffId != null) request.Headers.Add("staffid", staffId);
            if (timeStamp != null) request.Headers.Add("timestamp", timeStamp);
            if (nonce != null) request.Headers.Add("nonce", nonce);
            if (signature != null) request.Headers.Add("signature", signature);
            var config = new HttpConfiguration();
            var controller = new HttpControllerDescriptor(config, "Shop", typeof(ShopController));
            var descriptor = new ReflectedHttpActionDescriptor(controller, typeof(ShopController).GetMethod("CreateShop"));
            // The context is built with the CreateShop descriptor and then given whichever
            // descriptor the action name calls for.
            var context = new HttpActionContext(new HttpControllerContext { Request = request, Configuration = config, ControllerDescriptor = controller }, descriptor);
            // For another action name, the filter sees that name through NamedAction while the
            // method behind it is still CreateShop.
            if (action != "CreateShop") descriptor = new NamedAction(controller, action);
            context.ActionDescriptor = descriptor;
            filter.OnActionExecuting(context);
            // A passing filter leaves Response unset; a refusal is a JSON body, and its statusCode
            // is returned.
            if (context.Response == null) return 0;
            return (int)JObject.Parse(context.Response.Content.ReadAsStringAsync().Result)["statusCode"];
        }

        /// <summary>
        /// Reports any action name while reusing CreateShop's method, so the filter can be handed
        /// an action such as GetToken.
        /// </summary>
        private class NamedAction : ReflectedHttpActionDescriptor
        {
            private readonly string name;
            public NamedAction(HttpControllerDescriptor controller, string name) : base(controller, typeof(ShopController).GetMethod("CreateShop")) { this.name = name; }
            public override string ActionName { get { return name; } }
        }

        [Theory]
        [InlineData(typeof(ApiSecurityFilter), null)]
        [InlineData(typeof(ApiSecurityFilterPub), "")]
        public void A_request_signed_over_its_sorted_query_passes(Type filterType, string signToken)
        {
            var filter = (ActionFilterAttribute)Activator.CreateInstance(filterType);
            string ts = Now();
            // Worked example: the query b=2&a=1 is signed as "a1b2", with pairs sorted by key and
            // each written as key then value without separators. That part follows timestamp,
            // nonce "n1", staff "7" and the token.
            string sign = Md5(ts + "n1" + "7" + (signToken ?? token.ToString()) + "a1b2");
            Assert.Equal(0, Run(filter, "GET", "b=2&a=1", "7", ts, "n1", sign));
        }

        [Theory]
        [InlineData(typeof(ApiSecurityFilter), null)]
        [InlineData(typeof(ApiSecurityFilterPub), "")]
        public void A_POST_signed_over_its_body_passes_after_binding_read_it(Type filterType, string signToken)
        {
            var filter = (ActionFilterAttribute)Activator.CreateInstance(filterType);
            string ts = Now();
            string body = "{\"userId\":7,\"shopName\":\"Tea\"}";
            // For a POST, the body text takes the query's place in the signed string. Run reads
            // the body to its end before the filter runs, so the filter has to get it from an
            // already consumed stream.
            string sign = Md5(ts + "n1" + "7" + (signToken ?? token.ToString()) + body);
            Assert.Equal(0, Run(filter, "POST", "", "7", ts, "n1", sign, body: body));
        }

        [Theory]
        [InlineData(typeof(ApiSecurityFilter))]
        [InlineData(typeof(ApiSecurityFilterPub))]
        public void Bad_requests_are_refused_with_their_code(Type filterType)
        {
            var filter = (ActionFilterAttribute)Activator.CreateInstance(filterType);
            string ts = Now();
            // ApiSecurityFilterPub signs with an empty token, so choosing the token here lets the
            // same signature expressions serve both filters.
            string signToken = filterType == typeof(ApiSecurityFilter) ? token.ToString() : "";
            // missing or bad headers
            Assert.Equal(400, Run(filter, "GET", "a=1", null, ts, "n1", "x"));
            // A staff id that is not a number is refused like a missing one.
            Assert.Equal(400, Run(filter, "GET", "a=1", "seven", ts, "n1", "x"));
            // a timestamp older than UrlExpireTime
            string old = (long.Parse(ts) - 301 * 1000).ToString();
            // This signature matches the old timestamp, so only the age of 301 seconds can cause
            // the 407.
            Assert.Equal(407, Run(filter, "GET", "a=1", "7", old, "n1", Md5(old + "n1" + "7" + signToken + "a1")));
            // a signature that does not cover the query sent
            Assert.Equal(406, Run(filter, "GET", "a=2", "7", ts, "n1", Md5(ts + "n1" + "7" + signToken + "a1")));
            // a method other than GET and POST
            Assert.Equal(405, Run(filter, "PUT", "", "7", ts, "n1", Md5(ts + "n1" + "7" + signToken)));
        }

        [Fact]
        public void The_token_filter_refuses_a_staff_without_a_cached_token_and_lets_GetToken_go_unsigned()
        {
            var filter = new ApiSecurityFilter();
            string ts = Now();
            // Staff 8 has no token in the cache, so the answer is 403 even with a signature built
            // without one.
            Assert.Equal(403, Run(filter, "GET", "a=1", "8", ts, "n1", Md5(ts + "n1" + "8" + "a1")));
            // GetToken is let through with no signature header at all, but the other headers are
            // still required: without a timestamp it answers 400.
            Assert.Equal(0, Run(filter, "GET", "", "8", ts, "n1", null, "GetToken"));
            Assert.Equal(400, Run(filter, "GET", "", "8", null, "n1", null, "GetToken"));
        }
    }
}
