using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class ApiTests
    {
        readonly Server _server;
        readonly string _email;

        public ApiTests(Server server)
        {
            _server = server;
            _email = _server.NewUser();
        }

        string Token()
        {
            // Relies on every NewUser account having the password "abc123".
            return (string)_server.PostJson("api_login", "{\"Name\":\"" + _email + "\",\"Password\":\"abc123\"}")["TOKEN"];
        }

        static JObject Json(string iisOutput)
        {
            // Iis output carries the response headers before the body, so parsing starts at the
            // first "{".
            return JObject.Parse(iisOutput.Substring(iisOutput.IndexOf('{')));
        }

        [Fact]
        public void ThroughTheConsoleServerPlansAndEventsSync()
        {
            Assert.Equal("邮箱或密码错误，请重新输入。", (string)_server.PostJson("api_login", "{\"Name\":\"" + _email + "\",\"Password\":\"bad\"}")["ErrorString"]);
            string token = Token();
            // Building the plan GUID from the token keeps it unique across runs.
            JObject added = _server.PostJson("api_add_plan", "{\"TOKEN\":\"" + token + "\",\"PlanList\":[{\"PLANGUID\":\"p-" + token + "\",\"PLANNAME\":\"手机上的计划\",\"PLANSTATUS\":\"1\"}]}");
            Assert.Equal(new[] { "p-" + token }, added["SuccGUIDList"].Select(g => (string)g));
            // The same PLANGUID updates the plan rather than adding another.
            _server.PostJson("api_add_plan", "{\"TOKEN\":\"" + token + "\",\"PlanList\":[{\"PLANGUID\":\"p-" + token + "\",\"PLANNAME\":\"改过的计划\"}]}");
            Assert.Equal(new[] { "改过的计划" }, _server.PostJson("api_fetch_plan", "{\"TOKEN\":\"" + token + "\",\"FromTime\":\"2000-01-01 00:00:00\"}")["PlanList"].Select(p => (string)p["PLANNAME"]));
            Assert.Equal("无效token!", (string)_server.PostJson("api_fetch_plan", "{\"TOKEN\":\"nosuch\"}")["ErrorString"]);
            Assert.Equal("TOKEN空！请检查应用程序版本。", (string)_server.PostJson("api_fetch_plan", "{}")["ErrorString"]);
            // NewUser switches the session to a new user; Login below switches it back.
            string otherEmail = _server.NewUser();
            string other = (string)_server.PostJson("api_login", "{\"Name\":\"" + otherEmail + "\",\"Password\":\"abc123\"}")["TOKEN"];
            // Another user's token cannot take over an existing GUID: nothing succeeds and the
            // name stays unchanged.
            Assert.Empty(_server.PostJson("api_add_plan", "{\"TOKEN\":\"" + other + "\",\"PlanList\":[{\"PLANGUID\":\"p-" + token + "\",\"PLANNAME\":\"别人的计划\"}]}")["SuccGUIDList"]);
            Assert.Equal(new[] { "改过的计划" }, _server.PostJson("api_fetch_plan", "{\"TOKEN\":\"" + token + "\",\"FromTime\":\"2000-01-01 00:00:00\"}")["PlanList"].Select(p => (string)p["PLANNAME"]));
            _server.Login(_email);

            _server.Post("eventadd", "SJDL=" + _server.Dic("events", "工作"), "FSSJ=2026-12-09 10:00", "CONTENT=<p>同步的事件</p>", "AUTHTYPE=1", "AFFIXGUID=");
            // FromTime is one hour back, so the event just added is included.
            string login = "{\"Name\":\"" + _email + "\",\"Password\":\"abc123\",\"FromTime\":\"" + DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
            Assert.Equal(new[] { "同步的事件" }, _server.PostJson("api_fetch_event&from=app", login)["EventList"].Select(e => (string)e["CONTENT2"]));
            // Moving FromTime to the year 2999 must return no events.
            Assert.Empty(_server.PostJson("api_fetch_event&from=app", login.Replace(DateTime.Now.AddHours(-1).ToString("yyyy"), "2999"))["EventList"]);
            string encrypted = _server.Text("handler.ashx?optype=api_fetch_event", new System.Net.Http.StringContent(login));
            // Without from=app the body is the encrypted form of the from=app body. This
            // comparison relies on Encrypt giving the same output for the same input.
            Assert.Equal(Dornelor.EncryptHelper.Encrypt(_server.Text("handler.ashx?optype=api_fetch_event&from=app", new System.Net.Http.StringContent(login))), encrypted);
            Assert.Equal("/login.html", _server.Send("handler.ashx?optype=api_sso&CODE=nosuch").Headers.Location.OriginalString);
        }

        [Fact]
        public void ThroughIisTheRestApiAndSso()
        {
            string token = (string)Json(Server.Iis("/api/login", "", "{\"Name\":\"" + _email + "\",\"Password\":\"abc123\"}"))["TOKEN"];
            Assert.True((bool)Json(Server.Iis("/api/addorupdate", "", "{\"TOKEN\":\"" + token + "\",\"PlanList\":[{\"PLANGUID\":\"iis-" + token + "\",\"PLANNAME\":\"IIS的计划\"}]}"))["Result"]);
            Assert.Equal(new[] { "IIS的计划" }, Json(Server.Iis("/api/fetchlist", "", "{\"TOKEN\":\"" + token + "\"}"))["PlanList"].Select(p => (string)p["PLANNAME"]));

            // A new user already has a "读书" habit. Its guid and pguid are needed to check in.
            JToken habit = Json(Server.Iis("/api/fetchhabbit", "", "{\"TOKEN\":\"" + token + "\",\"CheckInDate\":\"2026-12-10\"}"))["HabbitList"].Single(h => (string)h["name"] == "读书");
            string check = "{\"TOKEN\":\"" + token + "\",\"CheckInDate\":\"2026-12-10\",\"HabbitList\":[{\"guid\":\"" + habit["guid"] + "\",\"pguid\":\"" + habit["pguid"] + "\",\"name\":\"读书\",\"isOn\":true,\"note\":\"读了半小时\"}]}";
            Assert.True((bool)Json(Server.Iis("/api/addhabbit", "", check))["Result"]);
            JToken checkedIn = Json(Server.Iis("/api/fetchhabbit", "", "{\"TOKEN\":\"" + token + "\",\"CheckInDate\":\"2026-12-10\"}"))["HabbitList"].Single(h => (string)h["name"] == "读书");
            Assert.Equal("True|读了半小时", (string)checkedIn["isOn"] + "|" + (string)checkedIn["note"]);
            // The data map counts check-ins per day.
            Assert.Equal("2026-12-10#1", string.Join(",", Json(Server.Iis("/api/fetchdatamap", "", "{\"TOKEN\":\"" + token + "\",\"Year\":2026}"))["DataMapList"].Select(d => (string)d["MapDate"] + "#" + (int)d["MapCount"])));
            Server.Iis("/api/addhabbit", "", check.Replace("\"isOn\":true", "\"isOn\":false"));
            Assert.False((bool)Json(Server.Iis("/api/fetchhabbit", "", "{\"TOKEN\":\"" + token + "\",\"CheckInDate\":\"2026-12-10\"}"))["HabbitList"].Single(h => (string)h["name"] == "读书")["isOn"]);
            Assert.Equal("TOKEN空！", (string)Json(Server.Iis("/api/fetchhabbit", "", "{}"))["ErrorString"]);
            // A note filed under the habit (SJXL is the habit guid) on 12-11.
            _server.Post("eventadd", "SJDL=" + _server.Dic("events", "学习"), "SJXL=" + (string)habit["guid"], "FSSJ=2026-12-11 08:00", "CONTENT=<p>普通笔记</p>", "AUTHTYPE=1", "AFFIXGUID=");
            Server.Iis("/api/addhabbit", "", check.Replace("2026-12-10", "2026-12-11").Replace("\"isOn\":true", "\"isOn\":false"));
            // Unchecking the habit for 12-11 must leave the ordinary note in place.
            Assert.Equal(new[] { "普通笔记" }, _server.Post("search_event", "YEAR=2026", "MONTH=12", "DAY=11", "FW=1")["Data"].Select(e => (string)e["CONTENT2"]));

            JObject byToken = Json(Server.Iis("/api/loginbytoken", "", "{\"TOKEN\":\"" + token + "\"}"));
            // The password must not come back in the token login reply.
            Assert.Null((string)byToken["Password"]);
            string code = (string)byToken["CODE"];
            string sso = Server.Iis("/sso", "CODE=" + code);
            Assert.Contains("Location: /todolist.html", sso);
            Assert.Matches(new Regex("Set-Cookie: bralevan_cookie=[0-9a-f-]{36}"), sso);
            // The SSO code works only once: reusing it sends the browser to login.
            Assert.Contains("Location: /login.html", Server.Iis("/sso", "CODE=" + code));
            Assert.Contains("Location: /login.html", Server.Iis("/sso"));
        }
    }
}
