using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class PortalTests
    {
        readonly Server _server;

        public PortalTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void RegisterSignsTheNewUserInWithDefaultDicsAndOwnContact()
        {
            string email = _server.NewUser();
            // Registration seeds the events dictionary. Top-level entries (PID 0) come back in
            // this order.
            Assert.Equal(new[] { "学习", "健康", "工作", "待定" }, _server.Post("search_dic", "DICTYPE=events")["Data"].Where(d => (int)d["PID"] == 0).Select(d => (string)d["DICNAME"]));
            JToken self = _server.Post("search_person")["Data"].Single();
            Assert.Equal(email, (string)self["EMAIL"]);
            // The user's own contact is created at registration with STATUS -2.
            Assert.Equal(-2, (int)self["STATUS"]);
        }

        /// <summary>
        /// The checks run in this order. Each row breaks only the first rule it reaches.
        /// </summary>
        [Theory]
        [InlineData("", "abc123", "abc123", "请输入邮箱！")]
        [InlineData("a@b", "abc123", "abc123", "邮箱格式不正确！")]
        [InlineData("x@t.cn", "", "", "请输入密码！")]
        [InlineData("x@t.cn", "abc", "abc", "密码必须在6到10个字符之间！")]
        [InlineData("x@t.cn", "abc123", "abc124", "两次密码输入不一致！")]
        public void RegisterRefusesBadInput(string email, string pwd, string pwd2, string error)
        {
            Assert.Equal(error, (string)_server.Post("register", "EMAIL=" + email, "PWD=" + pwd, "PWD2=" + pwd2)["ErrorString"]);
        }

        [Fact]
        public void RegisterRefusesLongOrUsedEmail()
        {
            string email = _server.NewUser();
            Assert.Equal("邮箱已存在！", (string)_server.Post("register", "EMAIL=" + email, "PWD=abc123", "PWD2=abc123")["ErrorString"]);
            // 50 letters plus "@t.cn" is 55 characters, over the 50 limit.
            Assert.Equal("邮箱不得超过50个字符！", (string)_server.Post("register", "EMAIL=" + new string('a', 50) + "@t.cn", "PWD=abc123", "PWD2=abc123")["ErrorString"]);
        }

        [Fact]
        public void LoginPreloginAndLogout()
        {
            // The time is taken before and after registering, so a minute rollover still matches
            // one of the two.
            string[] registered = { DateTime.Now.ToString("yyyy年MM月dd日 HH时mm分"), null };
            string email = _server.NewUser();
            registered[1] = DateTime.Now.ToString("yyyy年MM月dd日 HH时mm分");
            _server.Logout();
            Assert.Equal("账号或密码错误，请重新输入。", (string)_server.Post("login", "YHM=" + email, "PWD=wrong1")["ErrorString"]);
            // NOLOGIN=1 is reported back by prelogin as "1".
            Assert.True((bool)_server.Post("login", "YHM=" + email, "PWD=abc123", "NOLOGIN=1")["Success"]);
            Assert.Equal("1", (string)_server.Post("prelogin")["OBJ"]);
            Assert.Contains((string)_server.Post("fetch_portalobj")["Data"][0]["BeforeLoginTime"], registered);
            var logout = _server.Send("handler.ashx?optype=logout");
            // Redirects are not followed, so the 302 and its Location stay visible.
            Assert.Equal(302, (int)logout.StatusCode);
            Assert.Equal("/login.html", logout.Headers.Location.OriginalString);
            // Without a session, portal.html redirects instead of serving the page.
            Assert.Equal(302, (int)_server.Send("portal.html").StatusCode);
        }

        [Fact]
        public void FeedbackIsKeptAndCheckedForAName()
        {
            _server.NewUser();
            Assert.True((bool)_server.Post("feedback", "XM=张三", "EMAIL=z@t.cn", "CONTENT=希望加个导出")["Success"]);
            Assert.Equal("请输入姓名！", (string)_server.Post("feedback", "XM=", "EMAIL=z@t.cn", "CONTENT=x")["ErrorString"]);
        }

        [Fact]
        public void MailedCodeChangesThePasswordAndAWrongCodeIsRefused()
        {
            string email = _server.NewUser();
            Assert.True((bool)_server.Post("send_checkemail", "EMAIL=" + email)["Success"]);
            Assert.Contains("注册邮箱", _server.Mail.LastBody());
            // Right after the check mail, this request is refused with a message starting "请".
            Assert.StartsWith("请", (string)_server.Post("send_updatepwd_checkemail", "EMAIL=" + email)["ErrorString"]);

            _server.Logout();
            // "long" + 32 hex digits + "@t.cn" is 41 characters, inside the 50 limit.
            string second = "long" + Guid.NewGuid().ToString("N") + "@t.cn";
            Assert.True((bool)_server.Post("register", "EMAIL=" + second, "PWD=abc123", "PWD2=abc123")["Success"]);
            _server.Logout();
            Assert.True((bool)_server.Post("send_updatepwd_checkemail", "EMAIL=" + second)["Success"]);
            string code = Regex.Match(_server.Mail.LastBody(), @"验证码:(\d{6})").Groups[1].Value;
            // Picks a six-digit code that always differs from the mailed one.
            string wrong = code == "000000" ? "111111" : "000000";
            Assert.Equal("验证码无效！", (string)_server.Post("changepwd", "EMAIL=" + second, "PWD=new123", "PWD2=new123", "CHECKCODE=" + wrong)["ErrorString"]);
            Assert.True((bool)_server.Post("changepwd", "EMAIL=" + second, "PWD=new123", "PWD2=new123", "CHECKCODE=" + code)["Success"]);
            _server.Login(second, "new123");

            Assert.True((bool)_server.Post("send_updatepwd_checkemail", "EMAIL=" + second)["Success"]);
            code = Regex.Match(_server.Mail.LastBody(), @"验证码:(\d{6})").Groups[1].Value;
            wrong = code == "000000" ? "111111" : "000000";
            // After five wrong tries, the correct code is refused too.
            for (int i = 0; i < 5; i++)
            {
                _server.Post("changepwd", "EMAIL=" + second, "PWD=abc123", "PWD2=abc123", "CHECKCODE=" + wrong);
            }
            Assert.Equal("验证码无效！", (string)_server.Post("changepwd", "EMAIL=" + second, "PWD=abc123", "PWD2=abc123", "CHECKCODE=" + code)["ErrorString"]);
        }

        [Fact]
        public void SearchFindsAKeywordAcrossModules()
        {
            _server.NewUser();
            _server.Post("diaryadd", "DATE=2026-03-01", "CONTENT=<p>蓝鲸日记</p>", "AUTHTYPE=1", "AFFIXGUID=");
            _server.Post("planadd", "JHMC=周末", "CONTENT=<p>看蓝鲸</p>", "ISLABEL=0");
            _server.Post("personadd", "XM=蓝鲸先生", "YHID=");
            JObject result = _server.Post("search", "KEYWORD=蓝鲸", "MODULETYPE=0");
            Assert.Equal(3, (int)result["Total"]);
            // Module order in the result is not fixed, so it is sorted into a known order first.
            Assert.Equal(new[] { "日志", "计划", "人际" }, result["Data"].Select(d => (string)d["Module"]).OrderBy(m => m == "日志" ? 0 : m == "计划" ? 1 : 2));
            _server.Post("accountadd", "JZDL=2", "JZXL=" + _server.Dic("accounts", "餐饮"), "FSSJ=2026-03-01 12:00", "FSJE=30.25", "CONTENT=鲸鱼餐", "AUTHTYPE=1", "BOOK=" + _server.Dic("account_book", "默认账本"), "AFFIXGUID=");
            // MODULETYPE=4 searches the accounts, and the amount text matches as a keyword.
            Assert.Equal("鲸鱼餐", (string)_server.Post("search", "KEYWORD=30.25", "MODULETYPE=4")["Data"].Single()["Content"]);
        }

        [Fact]
        public void HomePageFiguresMatchTheRowsAdded()
        {
            _server.NewUser();
            string book = _server.Dic("account_book", "默认账本");
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            _server.Post("accountadd", "JZDL=1", "JZXL=" + _server.Dic("accounts", "工资"), "FSSJ=" + now, "FSJE=100.25", "CONTENT=工资", "AUTHTYPE=1", "BOOK=" + book, "AFFIXGUID=");
            _server.Post("accountadd", "JZDL=2", "JZXL=" + _server.Dic("accounts", "餐饮"), "FSSJ=" + now, "FSJE=20", "CONTENT=饭", "AUTHTYPE=1", "BOOK=" + book, "AFFIXGUID=");
            _server.Post("diaryadd", "DATE=" + now, "CONTENT=<p>五个字的话</p>", "AUTHTYPE=1", "AFFIXGUID=");
            JToken portal = _server.Post("fetch_portalobj")["Data"][0];
            // 100.25 in and 20 out give a balance of 80.25. Amounts come as strings with two
            // decimals.
            Assert.Equal("100.25", (string)portal["TodayIn"]);
            Assert.Equal("20.00", (string)portal["ThisMonthPay"]);
            Assert.Equal("80.25", (string)portal["TotalBalance"]);
            // Tags are not counted: 五个字的话 is 5 characters.
            Assert.Equal(5, (int)portal["DiaryCharNum"]);
            Assert.Equal(0, (int)portal["MsgCount"]);
        }
    }
}
