using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class DicTests
    {
        readonly Server _server;

        public DicTests(Server server)
        {
            _server = server;
            _server.NewUser();
        }

        string[] Names(string dictype)
        {
            return _server.Post("search_dic", "DICTYPE=" + dictype)["Data"].Select(d => (string)d["DICNAME"]).ToArray();
        }

        [Fact]
        public void ANewUserSeesTheDictionariesTheModulesPickFrom()
        {
            // Sort key: a parent gets ID*100 and a child gets PID*100+DICORDER. For example,
            // parent 5 -> 500 and its child with order 2 -> 502. Each child follows its parent as
            // long as DICORDER stays between 1 and 99.
            Assert.Equal(new[] { "收入", "工资", "奖金", "其他收入", "支出", "餐饮", "交通", "购物", "其他支出" }, _server.Post("search_dic", "DICTYPE=accounts")["Data"].OrderBy(d => (int)d["PID"] == 0 ? (int)d["ID"] * 100 : (int)d["PID"] * 100 + (int)d["DICORDER"]).Select(d => (string)d["DICNAME"]));
            Assert.Equal(new[] { "默认账本" }, Names("account_book"));
            Assert.Equal(new[] { "工作文档", "学习笔记", "生活记录" }, Names("doc"));
            Assert.Equal(new[] { "word", "excel", "图像", "pdf", "其他" }, Names("affix"));
            Assert.Equal(new[] { "家人", "朋友", "同事", "同学" }, Names("person"));
            Assert.Contains("设置", Names("log"));
            Assert.Empty(Names("team"));
        }

        [Fact]
        public void AddEditAndTheStarredBook()
        {
            // Starring a new book takes the star from "默认账本".
            JObject added = _server.Post("dicadd", "DICTYPE=account_book", "FLMC=旅行账本", "STAR=1");
            Assert.True((bool)added["Success"]);
            string guid = (string)_server.Post("search_dic", "DICTYPE=account_book")["Data"].Single(d => (string)d["DICNAME"] == "旅行账本")["DICGUID"];
            Assert.Equal("旅行账本|1", Star(guid));
            Assert.Equal(0, (int)_server.Post("search_dic", "DICTYPE=account_book")["Data"].Single(d => (string)d["DICNAME"] == "默认账本")["ISSTAR"]);
            Assert.True((bool)_server.Post("dicadd", "GUID=" + guid, "DICTYPE=account_book", "FLMC=出游账本", "STAR=0")["Success"]);
            Assert.Equal("出游账本|0", Star(guid));
            // Unstarring the only starred book gives the star back to "默认账本".
            Assert.Equal(1, (int)_server.Post("search_dic", "DICTYPE=account_book")["Data"].Single(d => (string)d["DICNAME"] == "默认账本")["ISSTAR"]);
            Assert.Equal("请输入分类名称!", (string)_server.Post("dicadd", "DICTYPE=doc", "FLMC=")["ErrorString"]);
            Assert.Equal("排序号格式不对!", (string)_server.Post("dicadd", "DICTYPE=doc", "FLMC=x", "SORT=a")["ErrorString"]);
        }

        string Star(string guid)
        {
            JToken dic = _server.Post("dicview", "GUID=" + guid)["Data"][0];
            return (string)dic["DICNAME"] + "|" + (int)dic["ISSTAR"];
        }

        [Fact]
        public void DeleteOnlyOwnEntries()
        {
            _server.Post("dicadd", "DICTYPE=doc", "FLMC=临时分类");
            string guid = (string)_server.Post("search_dic", "DICTYPE=doc")["Data"].Single(d => (string)d["DICNAME"] == "临时分类")["DICGUID"];
            Assert.Equal("缺少参数！", (string)_server.Post("dicdel")["ErrorString"]);
            Assert.Equal("未找到！", (string)_server.Post("dicdel", "GUID=nosuch")["ErrorString"]);
            string system = (string)_server.Post("search_dic", "DICTYPE=affix")["Data"][0]["DICGUID"];
            // A system entry, here from the affix dictionary, cannot be deleted and is reported as
            // not found.
            Assert.Equal("未找到！", (string)_server.Post("dicdel", "GUID=" + system)["ErrorString"]);
            Assert.True((bool)_server.Post("dicdel", "GUID=" + guid)["Success"]);
            Assert.DoesNotContain("临时分类", Names("doc"));
        }
    }
}
