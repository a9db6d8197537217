using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class DiaryTests
    {
        readonly Server _server;

        public DiaryTests(Server server)
        {
            _server = server;
            _server.NewUser();
        }

        string Add(string date, string content, params string[] more)
        {
            // Defaults whose key also appears in more are dropped, so callers can override
            // AUTHTYPE or AFFIXGUID.
            var fields = new[] { "DATE=" + date, "CONTENT=" + content, "AUTHTYPE=1", "AFFIXGUID=" }.Where(f => !more.Any(m => m.Split('=')[0] == f.Split('=')[0]));
            JObject result = _server.Post("diaryadd", fields.Concat(more).ToArray());
            // ErrorString becomes the assertion message, so a failure shows the server's reason.
            Assert.True((bool)result["Success"], (string)result["ErrorString"]);
            return (string)result["Data2"][0];
        }

        [Fact]
        public void AddViewEditAndDelete()
        {
            string guid = Add("2026-12-01", "<p>初雪</p>", "WEATHER=3", "MOOD=1");
            JToken diary = _server.Post("diaryview", "GUID=" + guid)["Data"][0];
            Assert.Equal("星期二", (string)diary["WEEK"]);
            Assert.Equal("丙午年十月廿三", (string)diary["LUNARDATE"]);
            // CONTENT2 is the text without HTML tags; CONTENT keeps the markup.
            Assert.Equal("初雪", (string)diary["CONTENT2"]);
            Assert.Equal(3, (int)diary["WEATHER"]);

            // Posting with an existing GUID edits the diary in place.
            Add("2026-12-02", "<p>雪停了</p>", "GUID=" + guid);
            Assert.Equal("雪停了", (string)_server.Post("diaryview", "GUID=" + guid)["Data"][0]["CONTENT2"]);
            Assert.Equal("无此GUID!", (string)_server.Post("diaryadd", "GUID=nosuch", "DATE=2026-12-02", "CONTENT=x", "AUTHTYPE=1")["ErrorString"]);

            Assert.True((bool)_server.Post("diarydel", "GUID=" + guid)["Success"]);
            Assert.Equal("未找到！", (string)_server.Post("diaryview", "GUID=" + guid)["ErrorString"]);
        }

        [Fact]
        public void LongContentGoesThroughTheRequestStoreWhole()
        {
            string content = "<p>" + new string('长', 3000) + "</p>";
            string guid = Add("2026-11-11", content);
            // 3000 characters must come back unchanged, with markup, in CONTENT.
            Assert.Equal(content, (string)_server.Post("diaryview", "GUID=" + guid)["Data"][0]["CONTENT"]);
        }

        [Fact]
        public void SearchCalendarAndYears()
        {
            Add("2025-06-15", "<p>去年夏天</p>");
            Add("2026-02-03", "<p>二月的雨</p>");
            Add("2026-02-20", "<p>二月的风</p>");
            JObject list = _server.Post("search_diary", "YEAR=2026", "MONTH=2", "KEYWORD=雨", "FW=1");
            Assert.Equal(1, (int)list["Total"]);
            Assert.Equal("二月的雨", (string)list["Data"][0]["CONTENT2"]);
            // With ORDERBY=1 and ORDERTYPE=0, the later date comes first.
            Assert.Equal(new[] { "二月的风", "二月的雨" }, _server.Post("search_diary", "YEAR=2026", "FW=1", "ORDERBY=1", "ORDERTYPE=0")["Data"].Select(d => (string)d["CONTENT2"]));
            Assert.Equal(2, _server.Post("cld_search_diary", "YEAR=2026", "MONTH=2")["Data"].Count());
            // Years are listed newest first.
            Assert.Equal(new[] { 2026, 2025 }, _server.Post("fetch_diary_year")["Data"].Select(y => (int)y["value"]));
        }

        [Fact]
        public void ImportMakesDiariesAndReportsBadDates()
        {
            Assert.True((bool)_server.Import("diaryimport", "日期|内容", "2026-10-01|国庆", "2026-10-02|第二天")["Success"]);
            Assert.Equal(2, (int)_server.Post("search_diary", "YEAR=2026", "MONTH=10", "FW=1")["Total"]);
            Assert.True((bool)_server.ImportInPieces("diaryimport_ok", "日期|内容", "2026-07-01|分片导入")["Success"]);
            Assert.Equal("分片导入", (string)_server.Post("search_diary", "YEAR=2026", "MONTH=7", "FW=1")["Data"].Single()["CONTENT2"]);
            // Row numbers count data rows from 1, so the empty date in the second row is reported
            // as row 2.
            Assert.Equal("第2行日期为空！", (string)_server.Import("diaryimport", "日期|内容", "2026-10-01|好", "|坏")["ErrorString"]);
            Assert.Equal("第1行日期格式不对！", (string)_server.Import("diaryimport", "日期|内容", "昨天|坏")["ErrorString"]);
        }

        [Fact]
        public void ExportIsAWordFileWithDatesAndText()
        {
            Add("2026-09-09", "<p>重阳登高</p>");
            var response = _server.Send("handler.ashx?optype=diaryexport", new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("YEAR", "2026") }));
            Assert.EndsWith(".docx\"", response.Content.Headers.ContentDisposition.ToString());
            using (var zip = new ZipArchive(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
            {
                // The diary HTML sits inside the Word file as word/afchunk.htm. The date and a
                // <br/> come before each entry's markup.
                string html = new StreamReader(zip.GetEntry("word/afchunk.htm").Open()).ReadToEnd();
                Assert.Contains("2026-09-09<br/><p>重阳登高</p>", html);
            }
        }

        [Fact]
        public void DiarySharedWithAFriendReachesOnlyThem()
        {
            string friend = _server.NewUser();
            // Read while signed in as the friend, before the next NewUser switches users.
            string friendCode = (string)_server.Post("search_person")["Data"][0]["USERCODE"];
            string other = _server.NewUser();
            // The owner is created last, so the session stays signed in as the owner.
            string owner = _server.NewUser();
            Assert.True((bool)_server.Post("personadd", "XM=朋友", "YHID=" + friendCode)["Success"]);
            int personId = (int)_server.Post("search_person", "KEYWORD=朋友")["Data"][0]["ID"];
            _server.Post("join_friend", "FRIEND_ID=" + friendCode);
            _server.Login(friend);
            // The friend request reaches the friend as a message, and its BIZID is used to accept
            // it.
            int bizId = (int)_server.Post("search_message")["Data"][0]["BIZID"];
            Assert.True((bool)_server.Post("join_friend_ack", "BIZID=" + bizId, "STATUS=1")["Success"]);

            _server.Login(owner);
            // OPTYPE 1 shares the diary for viewing with the person linked to the friend.
            string guid = Add("2026-08-08", "<p>只给朋友看</p>", "AUTHTYPE=4", "AUTH=[{\"PERSONID\":" + personId + ",\"PERSONNAME\":\"朋友\",\"OPTYPE\":1}]");
            Add("2026-08-09", "<p>谁也不给看</p>");

            _server.Login(friend);
            Assert.Equal(new[] { "只给朋友看" }, _server.Post("search_diary", "FW=2")["Data"].Select(d => (string)d["CONTENT2"]));
            Assert.Equal("1", (string)_server.Post("diaryview", "GUID=" + guid)["Reserve"]);

            _server.Login(other);
            // A user the diary was not shared with sees nothing under FW=2.
            Assert.Empty(_server.Post("search_diary", "FW=2")["Data"]);
            Assert.Equal("无权访问！", (string)_server.Post("diaryview", "GUID=" + guid)["ErrorString"]);

            _server.Login(owner);
            string open = Add("2026-08-10", "<p>朋友可改</p>", "AUTHTYPE=4", "AUTH=[{\"PERSONID\":" + personId + ",\"PERSONNAME\":\"朋友\",\"OPTYPE\":2}]");
            _server.Login(friend);
            // A view-only grant does not allow editing.
            Assert.Equal("无权访问！", (string)_server.Post("diaryadd", "GUID=" + guid, "DATE=2026-08-08", "CONTENT=<p>改掉</p>", "AUTHTYPE=1", "AFFIXGUID=")["ErrorString"]);
            // OPTYPE 2 allows the friend to edit; Add asserts success.
            Add("2026-08-10", "<p>朋友改的</p>", "GUID=" + open);
            _server.Login(owner);
            // The refused edit left the first diary unchanged.
            Assert.Equal("只给朋友看", (string)_server.Post("diaryview", "GUID=" + guid)["Data"][0]["CONTENT2"]);
        }
    }
}
