using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class PlanTests
    {
        readonly Server _server;
        /// <summary>
        /// xUnit makes a new instance for each test, so this date and the user from the constructor
        /// are fresh every time.
        /// </summary>
        readonly string _today = DateTime.Now.ToString("yyyy-MM-dd");

        public PlanTests(Server server)
        {
            _server = server;
            // Each test gets its own user, so the counts asserted below cover only that test's
            // plans.
            _server.NewUser();
        }

        string Add(params string[] fields)
        {
            // A call without any ISLABEL field is sent with ISLABEL=0. Labels are marked by
            // passing ISLABEL=1.
            JObject result = _server.Post("planadd", fields.Concat(new[] { "ISLABEL=0" }).Where(f => f != "ISLABEL=0" || !fields.Any(x => x.StartsWith("ISLABEL="))).ToArray());
            Assert.True((bool)result["Success"], (string)result["ErrorString"]);
            // Data2[0] is the plan's GUID. It serves as GUID for view and edit, and as ID for
            // plandel.
            return (string)result["Data2"][0];
        }

        [Fact]
        public void AddViewEditStatusAndDelete()
        {
            // A label plan acts as a plan type: its GUID goes into PLANTYPE, and planview returns
            // the label's name.
            string label = Add("JHMC=工作", "ISLABEL=1");
            string guid = Add("JHMC=写周报", "PLANTYPE=" + label, "JHKSSJ=2026-12-01 09:00", "JHJSSJ=2026-12-04 18:00", "YXJ=1", "JHZT=2", "CONTENT=<p>周五前</p>");
            JToken plan = _server.Post("planview", "GUID=" + guid)["Data"][0];
            Assert.Equal("工作", (string)plan["PLANTYPE"]);
            Assert.Equal("2026-12-04 18:00", (string)plan["ENDTIME"]);
            Assert.Equal("请输入计划名称!", (string)_server.Post("planadd", "JHMC=")["ErrorString"]);

            // Passing GUID edits the plan in place. The new name and dates are checked through the
            // calendar below.
            Add("GUID=" + guid, "JHMC=写月报", "YXJ=2", "JHKSSJ=2026-12-01 09:00", "JHJSSJ=2026-12-01 18:00");
            // setplanstatus and planview by ID take the numeric ID, which only the calendar cells
            // expose here.
            int id = (int)_server.Post("cld_search_plan", "YEAR=2026", "MONTH=12")["Data"].SelectMany(c => c["planCldCellDataList"]).First(p => (string)p["PLANNAME"] == "写月报")["ID"];
            Assert.True((bool)_server.Post("setplanstatus", "id=" + id, "status=3")["Success"]);
            // Status 9 is refused, and the plan keeps status 3.
            Assert.Equal("status不在枚举中", (string)_server.Post("setplanstatus", "id=" + id, "status=9")["ErrorString"]);
            Assert.Equal("3", (string)_server.Post("planview", "ID=" + id)["Data"][0]["PLANSTATUS"]);

            Assert.True((bool)_server.Post("plandel", "ID=" + guid)["Success"]);
            Assert.Equal(0, (int)_server.Post("search_plan", "KEYWORD=月报")["Total"]);
            Assert.Equal("未找到！", (string)_server.Post("plandel", "ID=nosuch")["ErrorString"]);

            // Another user can neither see nor edit the plan by its GUID.
            _server.NewUser();
            Assert.Equal("未找到！", (string)_server.Post("planview", "GUID=" + guid)["ErrorString"]);
            Assert.Equal("无此GUID!", (string)_server.Post("planadd", "GUID=" + guid, "JHMC=别人改的", "ISLABEL=0")["ErrorString"]);
        }

        [Fact]
        public void SearchCountsByStatusAndTodayTodo()
        {
            // Three plans, one per status. Only the first is in progress and spans today, so each
            // count below is 1 and RecordCount is 3.
            Add("JHMC=今天的事", "JHKSSJ=" + _today + " 08:00", "JHJSSJ=" + _today + " 20:00", "JHZT=2");
            Add("JHMC=还没开始", "JHKSSJ=2020-01-01 08:00", "JHJSSJ=2020-01-02 08:00");
            Add("JHMC=已经做完", "JHZT=3");
            JObject result = _server.Post("search_plan");
            Assert.Equal(3, (int)result["Total"]);
            Assert.Equal(3, (int)result["OBJ2"]["RecordCount"]);
            Assert.Equal(1, (int)result["OBJ2"]["NoStartCount"]);
            Assert.Equal(1, (int)result["OBJ2"]["GoingCount"]);
            Assert.Equal(1, (int)result["OBJ2"]["DoneCount"]);
            Assert.Equal(1, (int)result["OBJ2"]["TodayTodoCount"]);
            // JHZT=4 selects today's to-do plans rather than a stored status.
            Assert.Equal(new[] { "今天的事" }, _server.Post("search_plan", "JHZT=4")["Data"].Select(p => (string)p["PLANNAME"]));
            // Each to-do item is numbered from 1 and ends with a newline.
            Assert.Equal(new[] { "1.今天的事\n" }, _server.Post("fetch_today_todo", "DATE=" + _today)["Data"].Select(t => (string)t));
            // Years are deduplicated and sorted newest first before comparing.
            Assert.Equal(new[] { DateTime.Now.Year, 2020 }, _server.Post("fetch_plan_year")["Data"].Select(y => (int)y["value"]).Distinct().OrderByDescending(y => y));
        }

        [Fact]
        public void CalendarPutsAPlanOnEachOfItsDays()
        {
            Add("JHMC=出差", "JHKSSJ=2026-03-10 08:00", "JHJSSJ=2026-03-12 20:00");
            // Data holds one cell per day of the month, index 0 being day 1. A plan from the 10th
            // to the 12th appears in all three cells.
            var days = _server.Post("cld_search_plan", "YEAR=2026", "MONTH=3")["Data"].Select((cell, i) => new { Day = i + 1, Names = cell["planCldCellDataList"].Select(p => (string)p["PLANNAME"]) });
            Assert.Equal(new[] { 10, 11, 12 }, days.Where(d => d.Names.Contains("出差")).Select(d => d.Day));
        }

        [Fact]
        public void ImportMakesPlansAndReportsUnknownStatus()
        {
            Assert.True((bool)_server.Import("planimport", "计划名称|状态|优先级|开始时间|结束时间|内容", "导入甲|进行中|重要又紧急|2026-12-01 09:00|2026-12-20 18:00|甲")["Success"]);
            Assert.Equal("2", (string)_server.Post("search_plan", "KEYWORD=导入甲")["Data"][0]["PLANSTATUS"]);
            Assert.True((bool)_server.ImportInPieces("planimport_ok", "计划名称|状态|优先级|开始时间|结束时间|内容", "分片计划|已完成|紧急但不重要|2026-12-01|2026-12-02|丙")["Success"]);
            Assert.Equal("3", (string)_server.Post("search_plan", "KEYWORD=分片计划")["Data"][0]["PLANSTATUS"]);
            string groupGuid = Add("JHMC=计划组", "ISLABEL=1", "JHKSSJ=2026-04-01 09:00", "JHJSSJ=2026-04-01 10:00");
            // Data[0] is the cell for April 1, the group's only day.
            int group = (int)_server.Post("cld_search_plan", "YEAR=2026", "MONTH=4")["Data"][0]["planCldCellDataList"].Single(p => (string)p["GUID"] == groupGuid)["ID"];
            // The pid query attaches the imported plans to that group.
            Assert.True((bool)_server.Import("planimport&pid=" + group, "计划名称|状态|优先级|开始时间|结束时间|内容", "组内计划|进行中|重要又紧急|2026-12-01|2026-12-02|丁")["Success"]);
            Add("GUID=" + (string)_server.Post("search_plan", "PID=" + group)["Data"][0]["PLANGUID"], "JHMC=组内计划改");
            Assert.Equal(new[] { "组内计划改" }, _server.Post("search_plan", "PID=" + group)["Data"].Select(p => (string)p["PLANNAME"]));
            // An unknown status text fails the whole import and names the data row.
            Assert.Equal("第1行未匹配到计划状态文本！", (string)_server.Import("planimport", "计划名称|状态|优先级|开始时间|结束时间|内容", "导入乙|没有|重要又紧急|2026-12-01|2026-12-02|乙")["ErrorString"]);
        }

        [Fact]
        public void ExportIsAnExcelWithThePlans()
        {
            Add("JHMC=导出我", "JHZT=2", "YXJ=2", "JHKSSJ=2026-05-01 09:00", "JHJSSJ=2026-05-01 18:20", "CONTENT=<p>写好</p>");
            // Deleted plans must not be exported: one row is expected.
            Assert.True((bool)_server.Post("plandel", "ID=" + Add("JHMC=删掉的"))["Success"]);
            HttpResponseMessage response = _server.Send("handler.ashx?optype=planexport", new FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string> { { "YEAR", DateTime.Now.Year.ToString() } }));
            var table = Server.ReadExcel(response.Content.ReadAsByteArrayAsync().Result, ".xlsx");
            // HTML tags are stripped from the content. YXJ and JHZT are exported as their texts.
            Assert.Equal("导出我|进行中|重要但不紧急|2026-05-01 18:20|写好", string.Join("|", table.Rows[0]["计划名称"], table.Rows[0]["状态"], table.Rows[0]["优先级"], table.Rows[0]["结束时间"], table.Rows[0]["内容"]));
            Assert.Equal(1, table.Rows.Count);
        }
    }
}
