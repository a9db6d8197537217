using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class EventTests
    {
        readonly Server _server;

        public EventTests(Server server)
        {
            _server = server;
            _server.NewUser();
        }

        /// <summary>
        /// Categories are passed as dictionary ids; a null small category sends an empty SJXL.
        /// Extra "KEY=value" pairs are appended, and on failure the ErrorString becomes the assert
        /// message.
        /// </summary>
        string Add(string big, string small, string when, string content, params string[] more)
        {
            JObject result = _server.Post("eventadd", new[] { "SJDL=" + _server.Dic("events", big), "SJXL=" + (small == null ? "" : _server.Dic("events", small)), "FSSJ=" + when, "CONTENT=" + content, "AUTHTYPE=1", "AFFIXGUID=" }.Concat(more).ToArray());
            Assert.True((bool)result["Success"], (string)result["ErrorString"]);
            return (string)result["Data2"][0];
        }

        [Fact]
        public void AddViewEditAndDelete()
        {
            string guid = Add("健康", "运动", "2026-12-08 07:30", "<p>晨跑</p>", "STAR=true");
            JToken view = _server.Post("eventview", "GUID=" + guid)["Data"][0];
            Assert.Equal("健康|运动|晨跑", string.Join("|", view["BIGTYPETEXT"], view["SMALLTYPETEXT"], view["CONTENT2"]));
            Assert.True((bool)_server.Post("eventadd", "GUID=" + guid, "SJDL=" + _server.Dic("events", "健康"), "FSSJ=2026-12-08 07:30", "CONTENT=<p>夜跑</p>", "AUTHTYPE=1")["Success"]);
            Assert.Equal("夜跑", (string)_server.Post("eventview", "GUID=" + guid)["Data"][0]["CONTENT2"]);
            Assert.True((bool)_server.Post("eventsdel", "GUID=" + guid)["Success"]);
            Assert.Equal(0, (int)_server.Post("search_event", "FW=1")["Total"]);
            // eventsdel with no GUID reports a missing parameter.
            Assert.Equal("缺少参数！", (string)_server.Post("eventsdel")["ErrorString"]);

            string mine = Add("工作", null, "2026-12-08 09:00", "<p>别人改不了</p>");
            _server.NewUser();
            Assert.Equal("无权访问！", (string)_server.Post("eventadd", "GUID=" + mine, "SJDL=x", "FSSJ=2026-12-08 09:00", "CONTENT=<p>改掉</p>", "AUTHTYPE=1")["ErrorString"]);
        }

        [Fact]
        public void SearchByDayIncludesWeeklyReminders()
        {
            // Dec 2, 4, 9 … 30 of 2026, asserted below, are that month's Wednesdays and Fridays:
            // the days this weekly rule with CFSEL=3,5 produces.
            Add("工作", null, "2026-12-09 10:00", "<p>周会</p>", "SFTX=true", "CFLX=3", "CFSEL=3,5", "TXKSSJ=2026-12-01");
            Add("学习", "读书", "2026-12-16 21:00", "<p>读书</p>");
            Assert.Equal(2, (int)_server.Post("search_event", "YEAR=2026", "FW=1")["Total"]);
            // Dec 16 is a Wednesday, so the weekly event shows beside that day's own event; the
            // reading event is listed first.
            Assert.Equal(new[] { "读书", "周会" }, _server.Post("search_event", "YEAR=2026", "MONTH=12", "DAY=16", "FW=1")["Data"].Select(e => (string)e["CONTENT2"]));
            // Dec 17 is a Thursday: no own event and no repeat.
            Assert.Empty(_server.Post("search_event", "YEAR=2026", "MONTH=12", "DAY=17", "FW=1")["Data"]);
            Add("健康", "运动", "2026-12-15 21:00", "<p>拉伸</p>", "SFTX=true", "CFLX=2", "TXKSSJ=2026-12-15");
            // One cell per day of the month in order, so index + 1 is the day.
            var calendar = _server.Post("cld_search_event", "YEAR=2026", "MONTH=12")["Data"].Select((cell, i) => new { Day = i + 1, Titles = cell["eventCldCellDataList"].Select(e => (string)e["TITLE"]) }).ToList();
            Assert.Equal(new[] { 2, 4, 9, 11, 16, 18, 23, 25, 30 }, calendar.Where(c => c.Titles.Contains("周会")).Select(c => c.Day));
            Assert.Equal(new[] { 16 }, calendar.Where(c => c.Titles.Contains("读书")).Select(c => c.Day));
            // Range(15, 17) is days 15 to 31: this rule repeats every day from its start date to
            // month end.
            Assert.Equal(Enumerable.Range(15, 17), calendar.Where(c => c.Titles.Contains("拉伸")).Select(c => c.Day));
        }

        [Fact]
        public void QuadrantsYearsAndCategories()
        {
            Add("工作", null, "2026-12-09 10:00", "<p>开会</p>");
            Add("工作", null, "2025-12-09 10:00", "<p>去年开会</p>");
            Add("健康", "运动", "2026-12-10 07:00", "<p>跑步</p>");
            JObject quadrants = _server.Post("search_xiangxian_event", "YEAR=2026");
            // Each item is "name#count". Only the two 2026 events are counted; the 2025 one is
            // left out.
            Assert.Equal(new[] { "0", "1", "1", "0" }, ((string)quadrants["Reserve"]).Split(',').Select(q => q.Split('#')[1]));
            // Years are listed newest first.
            Assert.Equal(new[] { 2026, 2025 }, _server.Post("fetch_event_year")["Data"].Select(y => (int)y["value"]));
            var categories = _server.Post("fetch_event_dic")["Data"].Select(d => (string)d["DICNAME"]).ToList();
            Assert.Contains("运动", categories);
            // The list holds repeat options such as 每周 as well as categories.
            Assert.Contains("每周", categories);
        }

        [Fact]
        public void ImportAndExport()
        {
            Assert.True((bool)_server.Import("eventsimport", "发生时间|习惯大类|习惯小类|内容", "2026-12-03 08:00|学习|读书|读了三章")["Success"]);
            Assert.True((bool)_server.ImportInPieces("eventsimport_ok", "发生时间|习惯大类|习惯小类|内容", "2025-01-03 08:00|学习|英语|背单词")["Success"]);
            Assert.Equal(new[] { "背单词" }, _server.Post("search_event", "YEAR=2025", "FW=1")["Data"].Select(e => (string)e["CONTENT2"]));
            Assert.Equal("第1行未匹配到习惯大类文本！", (string)_server.Import("eventsimport", "发生时间|习惯大类|习惯小类|内容", "2026-12-03 08:00|没有|读书|x")["ErrorString"]);
            Assert.True((bool)_server.Post("eventsdel", "GUID=" + Add("工作", null, "2026-12-20 10:00", "<p>删掉的</p>"))["Success"]);
            HttpResponseMessage response = _server.Send("handler.ashx?optype=eventsexport", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { { "YEAR", "2026" } }));
            var table = Server.ReadExcel(response.Content.ReadAsByteArrayAsync().Result, ".xlsx");
            // Only the imported 2026 row is exported; the 2025 import and the deleted event are
            // not.
            Assert.Equal(new[] { "2026-12-03 08:00|学习|读书|读了三章" }, table.Rows.Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }
    }
}
