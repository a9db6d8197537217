using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Shares the one Server fixture with the other "server" tests.
    /// </summary>
    [Collection("server")]
    public class PageTests
    {
        readonly Server _server;

        public PageTests(Server server)
        {
            _server = server;
        }

        static string[] Pages()
        {
            string config = File.ReadAllText(Path.Combine(Server.OutDir, "business", "web.config"));
            // Pages are the "~/name.aspx" rewrite targets in web.config, so a new rewrite rule
            // joins both page loops.
            return Regex.Matches(config, "url=\"~/(\\w+)\\.aspx\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void EveryPageOpensForASignedInUserAndSendsVisitorsToLogin()
        {
            _server.NewUser();
            foreach (string page in Pages())
            {
                string html = _server.Text(page + ".html");
                Assert.True(html.Contains("action=\"" + page + ".aspx\"") && html.Contains("</html>"), page);
                // preview is the only page allowed to lack the left navigation.
                Assert.True(page == "preview" || html.Contains("<dl class=\"leftnav\">"), page);
            }
            _server.Logout();
            foreach (string page in Pages())
            {
                Assert.Equal("/login.html", _server.Send(page + ".html").Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void AccessLogRecordsThePageModule()
        {
            _server.NewUser();
            _server.Text("biz/plan/planlist.aspx");
            // Opening planlist is logged with MODULE 2.
            Assert.Equal(2, (int)_server.Post("search_log")["Data"][0]["MODULE"]);
        }

        [Fact]
        public void IisSendsHtmlThroughUrlRewiter()
        {
            // Iis returns the raw HTTP response; the JSON body starts at the first '{'.
            string token = (string)JToken(Server.Iis("/api/login", "", "{\"Name\":\"" + _server.NewUser() + "\",\"Password\":\"abc123\"}"))["TOKEN"];
            string page = Server.Iis("/diarylist.html", "", "", "bralevan_cookie=" + token);
            Assert.StartsWith("200", page);
            Assert.Contains("action=\"/biz/diary/diarylist.aspx", page);
            Assert.Contains("<form method=\"post\" action=\"handler.ashx?optype=login\">", Server.Iis("/login.html"));
            Assert.Contains("Location: /login.html", Server.Iis("/diarylist.html"));
            string broken = Server.Iis("/nosuchpage.html");
            Assert.Contains("对不起，出现问题！请联系系统管理员。", broken);
            // The error page shows a general message, with no exception text.
            Assert.DoesNotContain("Exception", broken);
        }

        static Newtonsoft.Json.Linq.JObject JToken(string output)
        {
            return Newtonsoft.Json.Linq.JObject.Parse(output.Substring(output.IndexOf('{')));
        }
    }
}
