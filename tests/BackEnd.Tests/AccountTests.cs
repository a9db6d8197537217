using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel with each other, so each can switch the
    /// shared server session with NewUser or Login.
    /// </summary>
    [Collection("server")]
    public class AccountTests
    {
        readonly Server _server;
        readonly string _book;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed in as a fresh
        /// user with no entries.
        /// </summary>
        public AccountTests(Server server)
        {
            _server = server;
            _server.NewUser();
            // The book is looked up by name for this user, because each user gets their own "默认账本"
            // entry.
            _book = _server.Dic("account_book", "默认账本");
        }

        /// <summary>
        /// Fills the required accountadd fields. The small category is resolved by name to this
        /// user's id. Extra "KEY=value" fields are appended after the defaults.
        /// </summary>
        JObject Add(string big, string small, string when, string money, string content, params string[] more)
        {
            return _server.Post("accountadd", new[] { "JZDL=" + big, "JZXL=" + _server.Dic("accounts", small), "FSSJ=" + when, "FSJE=" + money, "CONTENT=" + content, "AUTHTYPE=1", "BOOK=" + _book, "AFFIXGUID=" }.Concat(more).ToArray());
        }

        [Fact]
        public void EntriesKeepCentsAndARunningBalance()
        {
            Assert.True((bool)Add("1", "工资", "2026-12-01 09:00", "1000.50", "工资")["Success"]);
            string guid = (string)Add("2", "餐饮", "2026-12-02 12:00", "30", "午饭")["Data2"][0];
            // The rejected amount must not create an entry: after one delete, only the salary
            // entry is left.
            Assert.Equal("发生金额格式不对!", (string)Add("2", "餐饮", "2026-12-02 12:00", "abc", "错")["ErrorString"]);
            // Posting with an existing GUID replaces the 30 lunch instead of adding a second one.
            Assert.True((bool)_server.Post("accountadd", "GUID=" + guid, "JZDL=2", "JZXL=" + _server.Dic("accounts", "餐饮"), "FSSJ=2026-12-02 12:00", "FSJE=35.2", "CONTENT=午饭", "AUTHTYPE=1", "BOOK=" + _book, "AFFIXGUID=_fj1")["Success"]);
            // AFFIXGUID is omitted here, and the view below still shows the attachment set by the
            // previous post.
            Assert.True((bool)_server.Post("accountadd", "GUID=" + guid, "JZDL=2", "JZXL=" + _server.Dic("accounts", "餐饮"), "FSSJ=2026-12-02 12:00", "FSJE=35.2", "CONTENT=午饭", "AUTHTYPE=1", "BOOK=" + _book)["Success"]);
            JToken entry = _server.Post("accountview", "GUID=" + guid)["Data"][0];
            // Money is held in cents: 1000.50 -> 100050 and 35.2 -> 3520, so the balance is 100050
            // - 3520 = 96530.
            Assert.Equal("支出|餐饮|默认账本|3520|96530|fj1", string.Join("|", entry["BIGTYPETEXT"], entry["SMALLTYPETEXT"], entry["BOOKTEXT"], entry["MONEY"], entry["BALANCE"], entry["AFFIXGUID"]));
            JToken page = _server.Post("search_account", "FW=1", "YEAR=2026")["Data"][0];
            Assert.Equal("100050|3520|96530", string.Join("|", page["INCOME"], page["EXPENSE"], page["NETINCOME"]));
            Assert.Equal(1, (int)_server.Post("search_account", "FW=1", "JZDL=1")["Total"]);
            // Several small categories are passed as ids joined by "|".
            Assert.Equal(2, (int)_server.Post("search_account", "FW=1", "JZXL=" + _server.Dic("accounts", "工资") + "|" + _server.Dic("accounts", "餐饮"))["Total"]);
            // KEYWORD also matches the amount, here 35.2.
            Assert.Equal(3520, (int)_server.Post("search_account", "FW=1", "KEYWORD=35.2")["Data"][0]["EXPENSE"]);
            // A quote inside a category filter must still give Success rather than an error.
            Assert.True((bool)_server.Post("search_account", "FW=1", "JZXL=餐'饮|工资")["Success"]);
            Assert.True((bool)_server.Post("accountdel", "GUID=" + guid)["Success"]);
            Assert.Equal("缺少参数！", (string)_server.Post("accountdel")["ErrorString"]);
            Assert.Equal(1, (int)_server.Post("search_account", "FW=1")["Total"]);

            string mine = (string)Add("2", "餐饮", "2026-12-03 12:00", "10", "晚饭")["Data2"][0];
            _server.NewUser();
            // The permission error wins even though JZXL=x is not a valid category.
            Assert.Equal("无权访问！", (string)_server.Post("accountadd", "GUID=" + mine, "JZDL=2", "JZXL=x", "FSSJ=2026-12-03 12:00", "FSJE=1", "CONTENT=改掉", "AUTHTYPE=1", "BOOK=" + _book)["ErrorString"]);
        }

        [Fact]
        public void BooksCategoriesAndYears()
        {
            Add("1", "奖金", "2025-06-01 09:00", "10", "奖金");
            var names = _server.Post("fetch_account_dic")["Data"].Select(d => (string)d["DICNAME"]).ToList();
            Assert.Contains("收入", names);
            Assert.Contains("餐饮", names);
            Assert.Contains("默认账本", names);
            // Only years that hold entries are listed, so a fresh user with one 2025 entry gets
            // just 2025.
            Assert.Equal(new[] { 2025 }, _server.Post("fetch_account_year")["Data"].Select(y => (int)y["value"]));
        }

        [Fact]
        public void ReportChartAndReportExport()
        {
            Add("1", "工资", "2026-03-01 09:00", "200", "工资");
            Add("2", "交通", "2026-03-05 09:00", "12.5", "地铁");
            JObject report = _server.Post("accountreport", "COUNTTYPE=1", "STARTYEAR=2026", "ENDYEAR=2026");
            JToken march = report["Data"].Single(r => (string)r["YearORMonth"] == "3月");
            // March net income is 200 - 12.5 = 187.50, or 18750 in cents.
            Assert.Equal(18750, (int)march["NetIncome"]);
            // Each list starts with the subtotal: index 0 is the income total of 20000.
            Assert.Equal(20000, (int)march["IncomeList"][0]);
            // Index 2 is 交通, after the expense subtotal and 餐饮.
            Assert.Equal(1250, (int)march["ExpenseList"][2]);
            Assert.StartsWith("月份#净收入#收入 收入小计,工资", (string)report["MSG"]);

            string[] chart = _server.Post("fetch_account_chart", "YEAR=2026")["Data"].Select(c => (string)c).ToArray();
            Assert.Contains("{\"name\":\"工资\",\"value\":\"200.00\"", chart[0]);
            Assert.Contains("{\"name\":\"交通\",\"value\":\"12.50\"", chart[1]);
            // The keyword filters out the income entries, so the first chart part is empty and the
            // expense part matches the unfiltered one.
            Assert.Equal(new[] { "[]#[]#[]", chart[1] }, _server.Post("fetch_account_chart", "YEAR=2026", "KEYWORD=12.5")["Data"].Select(c => (string)c));

            HttpResponseMessage response = _server.Send("handler.ashx?optype=accountreportexport", new FormUrlEncodedContent(new Dictionary<string, string> { { "COUNTTYPE", "1" }, { "STARTYEAR", "2026" }, { "ENDYEAR", "2026" } }));
            var table = Server.ReadExcel(response.Content.ReadAsByteArrayAsync().Result, ".xls");
            Assert.Equal("|收入小计|工资", string.Join("|", table.Rows[0][1], table.Rows[0][2], table.Rows[0][3]));
            // Row 3 is March after the header and two earlier months. The export shows yuan with
            // two decimals, not cents.
            Assert.Equal("3月|187.50|200.00", string.Join("|", table.Rows[3][0], table.Rows[3][1], table.Rows[3][2]));
        }

        [Fact]
        public void ImportAndExport()
        {
            Assert.True((bool)_server.Import("accountimport", "发生时间|记账大类|记账小类|发生金额|备注", "2026-12-05 18:20|支出|交通|12.5|地铁", "2026-12-04 09:00|收入|工资|100|工资")["Success"]);
            // Balances run in row order, not by time. The 12-05 expense comes first: -1250, then
            // +10000 gives 8750.
            Assert.Equal(new[] { -1250, 8750 }, _server.Post("search_account", "FW=1", "YEAR=2026")["Data"][0]["LIST"].Select(a => (int)a["BALANCE"]));
            Assert.True((bool)_server.ImportInPieces("accountimport_ok", "发生时间|记账大类|记账小类|发生金额|备注", "2025-12-05 12:00|收入|奖金|8|红包")["Success"]);
            Assert.Equal(800, (int)_server.Post("search_account", "FW=1", "YEAR=2025")["Data"][0]["INCOME"]);
            // Row numbers count data rows from 1. This message ends in a full-width "！", unlike
            // the half-width "!" from accountadd.
            Assert.Equal("第1行发生金额格式不对！", (string)_server.Import("accountimport", "发生时间|记账大类|记账小类|发生金额|备注", "2026-12-05|支出|交通|十二|x")["ErrorString"]);
            HttpResponseMessage response = _server.Send("handler.ashx?optype=accountexport", new FormUrlEncodedContent(new Dictionary<string, string> { { "YEAR", "2026" } }));
            var table = Server.ReadExcel(response.Content.ReadAsByteArrayAsync().Result, ".xlsx");
            // The export drops seconds from the time and writes the amount with two decimals.
            Assert.Equal("2026-12-05 18:20|支出|交通|12.50|地铁", string.Join("|", table.Rows[0]["发生时间"], table.Rows[0]["记账大类"], table.Rows[0]["记账小类"], table.Rows[0]["发生金额"], table.Rows[0]["备注"]));
        }
    }
}
