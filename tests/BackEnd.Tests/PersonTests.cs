using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Every class in the "server" collection shares one Server process and one cookie jar.
    /// Parallel runs are switched off, so tests run one after another against it.
    /// </summary>
    [Collection("server")]
    public class PersonTests
    {
        readonly Server _server;

        public PersonTests(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// Single() fails the test when the keyword matches no person or several, so each keyword
        /// must be unique among the signed-in user's contacts.
        /// </summary>
        JToken Find(string keyword)
        {
            return _server.Post("search_person", "KEYWORD=" + keyword)["Data"].Single();
        }

        [Fact]
        public void AddViewEditSearchAndDelete()
        {
            // A fresh user keeps the searches below to this test's rows plus that user's own
            // contact.
            _server.NewUser();
            Assert.True((bool)_server.Post("personadd", "XM=张伟", "XB=1", "SJH=13900000000", "YX=zw@t.cn", "RYFL=" + _server.Dic("person", "同学"), "SR=1990-05-01", "DESC=老同学", "YHID=")["Success"]);
            JToken person = Find("13900000000");
            JToken view = _server.Post("personview", "GUID=" + (string)person["PERGUID"])["Data"][0];
            // BIRTHDAY comes back with a midnight time part, though only a date was sent.
            Assert.Equal("张伟|同学|1990-05-01 00:00:00", string.Join("|", view["PERSONNAME"], view["PERSONTYPETEXT"], view["BIRTHDAY"]));
            Assert.True((bool)_server.Post("personadd", "GUID=" + (string)person["PERGUID"], "XM=张大伟", "YHID=")["Success"]);
            Assert.Equal("张大伟", (string)Find("13900000000")["PERSONNAME"]);
            // Exactly one year is expected, the current one, even though the added birthday is in
            // 1990.
            Assert.Equal(new[] { System.DateTime.Now.Year }, _server.Post("fetch_person_year")["Data"].Select(y => (int)y["value"]));
            Assert.Equal("用户ID不存在!", (string)_server.Post("personadd", "XM=谁", "YHID=nosuchuser")["ErrorString"]);
            Assert.True((bool)_server.Post("persondel", "GUID=" + (string)person["PERGUID"])["Success"]);
            // A second delete of the same GUID is refused rather than treated as done.
            Assert.Equal("未找到！", (string)_server.Post("persondel", "GUID=" + (string)person["PERGUID"])["ErrorString"]);
        }

        [Fact]
        public void FriendRequestIsAnsweredOnceByItsReceiver()
        {
            string friend = _server.NewUser();
            // Read while friend is still signed in: the first row is that user's own contact.
            // NewUser on the next line switches the session.
            string code = (string)_server.Post("search_person")["Data"][0]["USERCODE"];
            string me = _server.NewUser();
            // join_friend is refused until the requester holds a contact carrying that user code,
            // which the next line adds.
            Assert.Equal("未找到人员！", (string)_server.Post("join_friend", "FRIEND_ID=" + code)["ErrorString"]);
            _server.Post("personadd", "XM=朋友", "YHID=" + code);
            Assert.True((bool)_server.Post("join_friend", "FRIEND_ID=" + code)["Success"]);
            Assert.Equal("重复发送！", (string)_server.Post("join_friend", "FRIEND_ID=" + code)["ErrorString"]);

            // The request shows up as a message in the receiver's session, so the test signs in as
            // the receiver.
            _server.Login(friend);
            JToken message = _server.Post("search_message")["Data"].Single();
            Assert.Equal(0, (int)message["STATUS"]);
            Assert.True((bool)_server.Post("join_friend_ack", "BIZID=" + (int)message["BIZID"], "STATUS=1")["Success"]);
            // A request can be answered only once.
            Assert.Equal("重复处理！", (string)_server.Post("join_friend_ack", "BIZID=" + (int)message["BIZID"], "STATUS=1")["ErrorString"]);
            // Accepting adds a STATUS 1 contact to the receiver's list.
            string contact = (string)_server.Post("search_person")["Data"].Single(p => (int)p["STATUS"] == 1)["PERGUID"];
            Assert.Equal(contact, (string)_server.Post("personview", "GUID=" + contact)["Data"][0]["PERGUID"]);

            _server.Login(me);
            // The requester's contact turns to STATUS 1 as well.
            Assert.Equal(1, (int)Find("朋友")["STATUS"]);
            _server.Login(friend);
            Assert.True((bool)_server.Post("persondel", "GUID=" + contact)["Success"]);
        }

        [Fact]
        public void TeamsHoldFriendsAndTheirTreeListsThem()
        {
            _server.NewUser();
            int stranger = (int)_server.Post("search_person")["Data"][0]["ID"];
            _server.NewUser();
            int self = (int)_server.Post("search_person")["Data"][0]["ID"];
            Assert.True((bool)_server.Post("dicadd", "DICTYPE=team", "FLMC=项目组")["Success"]);
            string team = _server.Dic("team", "项目组");
            Assert.True((bool)_server.Post("add_team_member", "SELTEAM=" + team, "PERSONIDS=" + self)["Success"]);
            Assert.Equal("重复personid！", (string)_server.Post("add_team_member", "SELTEAM=" + team, "PERSONIDS=" + self)["ErrorString"]);
            _server.Post("personadd", "XM=路人", "YHID=");
            // A contact with no linked user is rejected, and so is another user's own contact
            // (next line). The user's own contact was accepted above.
            Assert.Equal("无效personid！", (string)_server.Post("add_team_member", "SELTEAM=" + team, "PERSONIDS=" + (int)Find("路人")["ID"])["ErrorString"]);
            Assert.Equal("无效personid！", (string)_server.Post("add_team_member", "SELTEAM=" + team, "PERSONIDS=" + stranger)["ErrorString"]);
            JObject tree = _server.Post("search_team_tree");
            // Nodes of TYPE 1 are teams, and BAK holds the team's dictionary code.
            Assert.Equal(new[] { team }, tree["Data"].Where(n => (int)n["TYPE"] == 1).Select(n => (string)n["BAK"]));
            Assert.True((bool)_server.Post("del_team_member", "SELTEAM=" + team, "PERSONID=" + self)["Success"]);
            // With its only member removed, the team no longer appears: the tree is empty.
            Assert.Equal(0, (int)_server.Post("search_team_tree")["Total"]);
        }

        [Fact]
        public void ImportAndExport()
        {
            _server.NewUser();
            Assert.True((bool)_server.Import("personimport", "姓名|性别|手机号|邮箱|个人简介|人际分类|生日", "李雷|男|13700000000|ll@t.cn|同桌|同学|1991-02-03")["Success"]);
            Assert.True((bool)_server.ImportInPieces("personimport_ok", "姓名|性别|手机号|邮箱|个人简介|人际分类|生日", "韩梅梅|女|13600000000|hmm@t.cn|同桌|同学|1991-03-04")["Success"]);
            Assert.Equal("韩梅梅", (string)Find("13600000000")["PERSONNAME"]);
            // The row number counts data rows after the header, starting at 1.
            Assert.Equal("第1行人员姓名为空！", (string)_server.Import("personimport", "姓名|性别|手机号|邮箱|个人简介|人际分类|生日", "|男|1||||")["ErrorString"]);
            _server.Post("personadd", "XM=王五", "RYFL=" + _server.Dic("person", "朋友"), "YHID=");
            // The export is filtered by RYFL, so 王五, in another class, is left out.
            var table = Server.ReadExcel(_server.Send("handler.ashx?optype=personexport", new FormUrlEncodedContent(new Dictionary<string, string> { { "RYFL", _server.Dic("person", "同学") } })).Content.ReadAsByteArrayAsync().Result, ".xlsx");
            // Export column order differs from import order: class and birthday come before the
            // profile text.
            DataRowText(table, "李雷|男|13700000000|ll@t.cn|同学|1991-02-03|同桌");
            Assert.Equal(new[] { "李雷", "韩梅梅" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["姓名"]));
            // A quote in the filter value must not make the export fail.
            Assert.DoesNotContain("导出异常", _server.Text("handler.ashx?optype=personexport", new FormUrlEncodedContent(new Dictionary<string, string> { { "RYFL", "同'学" } })));
        }

        static void DataRowText(System.Data.DataTable table, string expected)
        {
            Assert.Contains(expected, table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
