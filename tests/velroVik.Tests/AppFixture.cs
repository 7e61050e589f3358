/*
 * Runs the whole program for the integration tests. It locates the source tree and copies src/
 * into a new temporary directory without databases, uploads, logs or obj. It then points the
 * copy's Web.config at a sign-in service process it starts on a free port, and starts xsp4 on
 * another free port serving that copy. The constructor waits until the login page answers and
 * makes one failed login so the database exists before any test calls Sql. Tests reach the program
 * through PostJson for the API, through Browser, LogIn, PostBack and PostForm for the back office
 * with a cookie session, and through Sql; Dispose kills the started processes and deletes the
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace velroVik.Tests
{
    /// <summary>
    /// Starts the program as the README does (the repaired xsp4 and the WeChat sign-in stand-in), on a
    /// copy of src/ so that each run begins with a fresh database, and stops both at the end.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// Directory holding src/Web.config, found by walking up from the test assembly.
        /// </summary>
        public string Root { get; private set; }
        /// <summary>
        /// Temporary copy of src/ that the server runs from; tests read uploaded files and the log
        /// under it, and Sql opens its database.
        /// </summary>
        public string WebRoot { get; private set; }
        /// <summary>
        /// Root URL of the started server; the trailing slash makes relative paths such as
        /// "api/..." resolve beneath it.
        /// </summary>
        public string BaseUrl { get; private set; }
        /// <summary>
        /// Every process Start launches, kept so Dispose can stop them.
        /// </summary>
        private readonly List<Process> processes = new List<Process>();

        public AppFixture()
        {
            Root = FindRoot();
            WebRoot = Path.Combine(Path.GetTempPath(), "velroVik-test-" + Guid.NewGuid().ToString("N"));
            // Leaving out *.db files makes the program build a new database in the copy.
            Copy(Path.Combine(Root, "src"), WebRoot);

            int weChatPort = FreePort();
            string config = File.ReadAllText(Path.Combine(WebRoot, "Web.config"));
            // The copy's Web.config names the service at port 8093; that URL is rewritten to the
            // free port chosen here, so the program calls the process started next.
            config = config.Replace("http://127.0.0.1:8093", "http://127.0.0.1:" + weChatPort);
            File.WriteAllText(Path.Combine(WebRoot, "Web.config"), config);
            // The sign-in service runs under mono and takes its port as its only argument.
            Start("mono", "\"" + Path.Combine(Root, "stubs/WeChatSignIn/bin/WeChatSignIn.exe") + "\" " + weChatPort);

            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            // The copy is served at / on the loopback address only, on a second free port.
            Start(Path.Combine(Root, "stubs/xsp4/xsp4"), "--root \"" + WebRoot + "\" --applications /:\"" + WebRoot + "\" --port " + port + " --address 127.0.0.1 --nonstop");

            // Polls the login page every half second for up to 90 seconds. Only an exception, such
            // as a refused connection while the server starts, counts as not ready; an HTTP error
            // status does not throw here, so any answer ends the wait.
            var deadline = DateTime.Now.AddSeconds(90);
            while (true)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.GetAsync(BaseUrl + "admin/login.aspx").Result.Content.ReadAsStringAsync().Wait();
                    }
                    break;
                }
                catch (Exception)
                {
                    if (DateTime.Now > deadline) throw new Exception("the program did not answer at " + BaseUrl);
                    Thread.Sleep(500);
                }
            }
            // The program creates its database on first use; a refused login makes it do so before a test's
            // Sql would create an empty file in its place.
            LogIn(Browser(), "-", "-");
        }

        /// <summary>A browser-like client: its own cookie jar, and the Referer the pages send.</summary>
        public HttpClient Browser(string referer = "admin/page/welcome.aspx")
        {
            // Each browser gets its own CookieContainer, so sessions never mix between clients.
            // Redirects are followed, so a caller sees the final page and can read its URL from
            // RequestMessage.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            var client = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl) };
            // Sent with every request unless a caller replaces it, as ListText does for each list.
            client.DefaultRequestHeaders.Referrer = new Uri(BaseUrl + referer);
            return client;
        }

        /// <summary>Logs in through the login page as a browser does; the client keeps the session cookie.</summary>
        public string LogIn(HttpClient browser, string adminName = "admin", string password = "admin123")
        {
            // PostBack matches these names to the page's inputs, prefixed WebForms names included.
            // The button field is passed explicitly because PostBack drops submit inputs. The
            // returned text is the page after the post, which tests search for the error message.
            return PostBack(browser, "admin/login.aspx", new Dictionary<string, string>
            {
                { "txtAdminName", adminName }, { "txtPassword", password }, { "btnLogin", "登录" }
            });
        }

        /// <summary>
        /// Opens a WebForms page, then posts its form back with the hidden fields it carries, the given
        /// fields changed; answers the page that comes back.
        /// </summary>
        public static string PostBack(HttpClient browser, string page, IDictionary<string, string> fields)
        {
            // The GET fetches the hidden state fields the post-back needs and, through the cookie
            // jar, the session they belong to.
            string html = browser.GetStringAsync(page).Result;
            var form = new Dictionary<string, string>();
            // A regex scan of input tags: it only sees attributes written in double quotes, and an
            // input without a value gets an empty string because a failed match's group is empty.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(html, "<input[^>]*>"))
            {
                var name = System.Text.RegularExpressions.Regex.Match(m.Value, "name=\"([^\"]*)\"");
                var value = System.Text.RegularExpressions.Regex.Match(m.Value, "value=\"([^\"]*)\"");
                var type = System.Text.RegularExpressions.Regex.Match(m.Value, "type=\"([^\"]*)\"");
                // Submit buttons are left out so only the button named in fields counts as
                // pressed, and checkboxes are left out so they read as unchecked unless a field
                // sets them; an input without a name cannot be posted.
                if (!name.Success || type.Groups[1].Value == "submit" || type.Groups[1].Value == "checkbox") continue;
                // Values are HTML-decoded because the page encodes them and the raw text has to go
                // back.
                form[name.Groups[1].Value] = System.Net.WebUtility.HtmlDecode(value.Groups[1].Value);
            }
            foreach (var f in fields)
            {
                // A field matches an input of the same name, or one whose unique name ends with
                // "$" and that name; for example "txtPassword" would set a name such as
                // "ctl00$main$txtPassword". With no match, the field is added under its own name.
                var key = form.Keys.FirstOrDefault(k => k == f.Key || k.EndsWith("$" + f.Key)) ?? f.Key;
                form[key] = f.Value;
            }
            var answer = browser.PostAsync(page, new FormUrlEncodedContent(form)).Result;
            return answer.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a form to a handler as the pages' script does; answers the text.</summary>
        public static string PostForm(HttpClient browser, string path, params string[] pairs)
        {
            var form = new List<KeyValuePair<string, string>>();
            // pairs alternate key and value, and a trailing key without a value is dropped; a list
            // rather than a dictionary keeps the order and any repeated key.
            for (int i = 0; i + 1 < pairs.Length; i += 2) form.Add(new KeyValuePair<string, string>(pairs[i], pairs[i + 1]));
            return browser.PostAsync(path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        public JToken PostJson(string path, object body)
        {
            // A fresh client with no cookie jar, so API calls carry no session.
            using (var client = new HttpClient { BaseAddress = new Uri(BaseUrl) })
            {
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var text = client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
                // The answer must be JSON; JToken.Parse throws on anything else, such as an HTML
                // error page.
                return JToken.Parse(text);
            }
        }

        /// <summary>Runs SQL on the test copy's database (test data the program has no job to write).</summary>
        public object Sql(string sql, params object[] values)
        {
            // Opens a new connection on each call to the database file the program made in the
            // copy.
            using (var conn = new SqliteConnection("Data Source=" + Path.Combine(WebRoot, "App_Data/velroVik.db")))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // Values bind by position to @p0, @p1 and so on, so the SQL text names them in
                    // that order.
                    for (int i = 0; i < values.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                    // Returns the first column of the first row, or null when there is none, as
                    // for an insert; callers cast it to the type they expect.
                    return cmd.ExecuteScalar();
                }
            }
        }

        private void Start(string file, string args)
        {
            // All three streams are redirected, so the child never writes into the test runner's
            // console.
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            var p = Process.Start(info);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            // Reading output and error asynchronously into empty handlers keeps the pipes drained,
            // so a chatty child does not block on a full buffer.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            processes.Add(p);
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick an unused port; the listener is stopped at once so the
            // child can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src/Web.config"))) dir = dir.Parent;
            // The walk reached the file-system root without finding src/Web.config.
            if (dir == null) throw new Exception("no src/Web.config above the test assembly");
            return dir.FullName;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                // Database files are not copied, so the copy starts without data.
                if (file.EndsWith(".db")) continue;
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (var dir in Directory.GetDirectories(from))
            {
                var name = Path.GetFileName(dir);
                // obj holds build output, while upload and log hold files written at run time;
                // none of them is carried into the copy.
                if (name == "obj" || name == "upload" || name == "log") continue;
                Copy(dir, Path.Combine(to, name));
            }
        }

        public void Dispose()
        {
            foreach (var p in processes)
            {
                // Each process is killed only if still running and given five seconds to exit;
                // errors are swallowed so one process cannot keep the others, or the copy, from
                // being cleaned up.
                try { if (!p.HasExited) { p.Kill(); p.WaitForExit(5000); } } catch (Exception) { }
            }
            // Deleting the copy can fail while a file is still held; that failure is ignored.
            try { Directory.Delete(WebRoot, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Binds the "app" collection to one AppFixture, built before the first test of any class
    /// marked with that collection and disposed after the last; xunit runs those classes one at a
    /// time.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
