using System;
using System.IO;
using System.Linq;
using Fdb.Common;
using Model;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The data layer through Callano_DbContext on a real SQLite file made from template.db.
    /// </summary>
    public class FdbTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test works on its own copy of template.db.
        /// </summary>
        readonly Callano_DbContext _db;

        public FdbTests()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
            File.Copy(Path.Combine(Server.OutDir, "business", "bin", "template.db"), file);
            _db = new Callano_DbContext("Data Source=" + file);
        }

        object Scalar(string sql)
        {
            return _db.FetchBaseDbLogic().FetchDataObject(sql);
        }

        [Fact]
        public void QueryByExamplePagesAndCountsTheSameRows()
        {
            for (int i = 1; i <= 25; i++)
            {
                // 25 rows for user 1; WEATHER is 1 for odd i and 0 for even i.
                _db.Diary.Insert(new Diary { USERID = 1, CONTENT = "c" + i, CONTENT2 = "第" + i + "篇", WEATHER = i % 2 });
            }
            // Decoys: a row of another user, and a row whose CONTENT matches "%篇%" but whose
            // CONTENT2 does not.
            _db.Diary.Insert(new Diary { USERID = 2, CONTENT2 = "第26篇" });
            _db.Diary.Insert(new Diary { USERID = 1, CONTENT = "有篇字", CONTENT2 = "无" });
            var query = new PagedQuery { PageIndex = 2, PageSize = 5, SortClause = "ID asc", WhereClause = "WEATHER=@w" };
            query.ParamList.Add("w", 1);
            // Example fields containing % are matched with LIKE, and all of them must hold. The
            // odd rows 1..25 are 13; page 2 of size 5 is 11, 13, 15, 17, 19.
            var page = _db.Diary.FetchPageList(new Diary { USERID = 1, CONTENT = "%篇%", CONTENT2 = "%篇%" }, query);
            Assert.Equal(new[] { "第11篇", "第13篇", "第15篇", "第17篇", "第19篇" }, page.Select(d => d.CONTENT2));
            // The count uses only the query's WHERE: the 13 odd rows. Neither decoy sets WEATHER
            // to 1.
            Assert.Equal(13, _db.Diary.FetchCount(query));
            // CONTENT2 containing "1" among user 1's rows: 第1, 第10–第19 and 第21 make 12.
            Assert.Equal(12, _db.Diary.FetchList(new Diary { USERID = 1, CONTENT2 = "%1%" }, "ID>0").Count);
            Assert.Equal("第26篇", _db.Diary.Fetch(new Diary { USERID = 2 }).CONTENT2);
        }

        [Fact]
        public void InsertUpdateDeleteAndWriteToDb()
        {
            var plan = new Plan { PLANGUID = "g", PLANNAME = "原名", PLANSTATUS = "1", STARTTIME = new DateTime(2026, 1, 2, 3, 4, 5) };
            ExecuteResult inserted = _db.Plan.Insert(plan);
            Assert.True(inserted.Success);
            Assert.Equal(inserted.ID, (int)_db.Plan.Fetch(new Plan { PLANGUID = "g" }).ID);

            // Only the fields set are written, so PLANSTATUS stays "1"; DateTime.MinValue is
            // stored as null.
            Assert.True(_db.Plan.Update(new Plan { ID = inserted.ID, PLANNAME = "新名", STARTTIME = DateTime.MinValue }).Success);
            Plan updated = _db.Plan.Fetch(inserted.ID);
            Assert.Equal("新名|1", updated.PLANNAME + "|" + updated.PLANSTATUS);
            Assert.Null(updated.STARTTIME);
            // Updating an ID with no row is reported as a failure.
            Assert.False(_db.Plan.Update(new Plan { ID = 999, PLANNAME = "x" }).Success);

            var written = new Plan { PLANGUID = "w", PLANNAME = "写入" };
            // With no ID, WriteToDb inserts and fills ID; the second call updates that row.
            Assert.True(_db.Plan.WriteToDb(written).Success);
            Assert.True(written.ID > 0);
            written.PLANNAME = "再写";
            Assert.True(_db.Plan.WriteToDb(written).Success);
            Assert.Equal("再写", _db.Plan.Fetch(written.ID).PLANNAME);

            Assert.True(_db.Plan.Delete((int)written.ID).Success);
            Assert.Null(_db.Plan.Fetch(written.ID));
            Assert.True(_db.Plan.Delete(new Plan { PLANGUID = "g" }).Success);
            Assert.Empty(_db.Plan.FetchList("select * from plan"));
            // An example with no fields set deletes nothing and fails.
            Assert.False(_db.Plan.Delete(new Plan()).Success);
        }

        [Fact]
        public void DatesAreFoundByTheValueTheyWereWrittenWithAndSortAsDates()
        {
            DateTime now = DateTime.Now;
            _db.Diary.Insert(new Diary { DATE = now, CONTENT2 = "now" });
            _db.Diary.Insert(new Diary { DATE = new DateTime(2026, 10, 1), CONTENT2 = "oct" });
            _db.Diary.Insert(new Diary { DATE = new DateTime(2026, 9, 30, 23, 59, 0), CONTENT2 = "sep" });
            Assert.Equal("now", _db.Diary.Fetch(new Diary { DATE = now }).CONTENT2);
            // The value read back must equal the DateTime written, to the tick.
            Assert.Equal(now, _db.Diary.Fetch(new Diary { DATE = now }).DATE);
            Assert.Equal(new[] { "sep", "oct" }, _db.Diary.FetchList("select * from diary where DATE<@d order by DATE", new NHashtable { { "d", new DateTime(2026, 12, 1) } }).Select(d => d.CONTENT2));
        }

        [Fact]
        public void MySqlFunctionsGiveMySqlsAnswers()
        {
            _db.Diary.Insert(new Diary { DATE = new DateTime(2024, 3, 5, 14, 7, 9), CONTENT2 = "中文ab" });
            // MySQL-style functions must work on this SQLite connection.
            Assert.Equal(2024L, Convert.ToInt64(Scalar("select year(DATE) from diary")));
            Assert.Equal(3L, Convert.ToInt64(Scalar("select month(DATE) from diary")));
            Assert.Equal(5L, Convert.ToInt64(Scalar("select day(DATE) from diary")));
            Assert.Equal("2024-03-05 14:07:09", Scalar("select DATE_FORMAT(DATE,'%Y-%m-%d %H:%i:%s') from diary"));
            // %h is the 12-hour clock, so 14:07 shows as 02:07.
            Assert.Equal("2024-03-05 02:07", Scalar("select date_format(DATE, '%Y-%m-%d %h:%i') from diary"));
            Assert.Equal(1L, Convert.ToInt64(Scalar("select STR_TO_DATE(DATE_FORMAT(DATE,'%Y-%m-%d'),'%Y-%m-%d')<=STR_TO_DATE('2024-03-05','%Y-%m-%d') from diary")));
            Assert.Equal(1L, Convert.ToInt64(Scalar("select DATE>STR_TO_DATE('2024-03-05 14:07:08','%Y-%m-%d %H:%i:%s') from diary")));
            Assert.Equal("2024-03-05", Scalar("select DATE_FORMAT(date(DATE),'%Y-%m-%d') from diary"));
            // Counts characters, not bytes: 中文ab is 4.
            Assert.Equal(4L, Convert.ToInt64(Scalar("select char_length(CONTENT2) from diary")));
            // find_in_set gives a 1-based position, or 0 when absent.
            Assert.Equal(2L, Convert.ToInt64(Scalar("select find_in_set('5','3,5,7')")));
            Assert.Equal(0L, Convert.ToInt64(Scalar("select find_in_set('4','3,5,7')")));
            // 1234.5 / 100 = 12.345, rounded to 2 places as "12.35".
            Assert.Equal("12.35", Scalar("select convert(1234.5/100,decimal(15,2))"));
            Assert.Equal(2024L, Convert.ToInt64(Scalar("select year(ifnull(null, DATE)) from diary limit 1")));
        }

        [Fact]
        public void FetchdicNamesACodeAndIstxwithdayAppliesTheRepeatRules()
        {
            Assert.Equal("进行中", Scalar("select fetchdic(0,'2','JHZT')"));
            // An unknown code gives DBNull.
            Assert.Equal(DBNull.Value, Scalar("select fetchdic(0,'9','JHZT')"));
            // The last two arguments follow the tested date: 16 and 3 for Wed 2026-12-16, 17 and 4
            // for Thu 2026-12-17.
            string rule = "select istxwithday(1,'{0}','{1}','2026-12-01',{2},'2026-12-09 10:00:00','{3}',{4},{5})";
            Assert.Equal(1L, Convert.ToInt64(Scalar(string.Format(rule, 3, "3,5", "null", "2026-12-16", 16, 3))));
            Assert.Equal(0L, Convert.ToInt64(Scalar(string.Format(rule, 3, "3,5", "null", "2026-12-17", 17, 4))));
            // A bound of 2026-12-10 in this slot turns the 16th off.
            Assert.Equal(0L, Convert.ToInt64(Scalar(string.Format(rule, 3, "3,5", "'2026-12-10'", "2026-12-16", 16, 3))));
            Assert.Equal(1L, Convert.ToInt64(Scalar(string.Format(rule, 4, "16", "null", "2026-12-16", 16, 3))));
            // Type 5 matches the same month and day a year later; type 4 with "16" matches day 16
            // of the month.
            Assert.Equal(1L, Convert.ToInt64(Scalar(string.Format(rule, 5, "", "null", "2027-12-09", 9, 4))));
            Assert.Equal(1L, Convert.ToInt64(Scalar(string.Format(rule, 1, "", "null", "2026-12-09", 9, 3))));
            // Type 2 before the 2026-12-01 start gives 0.
            Assert.Equal(0L, Convert.ToInt64(Scalar(string.Format(rule, 2, "", "null", "2026-11-30", 30, 1))));
        }

        [Fact]
        public void AFailingInsertSaysWhy()
        {
            string empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
            // A new file: the context creates RequestData but not diary, so the insert fails and
            // returns SQLite's message instead of throwing.
            var db = new Callano_DbContext("Data Source=" + empty);
            Assert.True(db.FetchBaseDbLogic().IsTableExist("RequestData"));
            ExecuteResult result = db.Diary.Insert(new Diary { CONTENT = "x" });
            Assert.False(result.Success);
            Assert.Contains("no such table", result.ResultString);
        }
    }
}
