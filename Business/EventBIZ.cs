/*
 * Serves the JSON endpoints for event records: years in use, a single event with access checks,
 * paged and per-category lists, dictionary items, add or edit, soft delete, spreadsheet import and
 * export, and a monthly calendar. Each handler reads its parameters from the request, queries
 * through the shared `_Callano_DbContext`, turns type codes into names through `_DicBIZ`, and
 * writes a serialized `Result` with `HttpHelper.ResponseJsonWrite`. Handlers ending in `HND` only
 * serialize what a `Result`-returning sibling method builds, so that method can also be called
 * directly. Deletion only blanks the row and sets its types to "-100", so the year, list, export
 * and calendar queries filter that value out. Access depends on the session user's ID, the event's
 * `AUTHTYPE` (1 to 4) and the auth records kept by `_SettingBIZ`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Model;
using Fdb.Common;
using Dornelor;
using System.Data;

namespace Business
{
    /// <summary>
    /// All helpers and the page size are instance fields, so calls on the same instance share them.
    /// `FetchXiangXianEventList` sets `_PageSize` to 10, so any later `FetchEventList` call on that
    /// instance pages by 10 instead of 20.
    /// </summary>
    public class EventBIZ
    {
        /// <summary>
        /// Every instance opens its own context from the named connection, and every method below
        /// reads and writes through it.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        public DocBIZ _DocBIZ = new DocBIZ();
        public SettingBIZ _SettingBIZ = new SettingBIZ();

        /// <summary>
        /// Starts at 20 rows per page. `FetchEventList` uses it both for the query and for the
        /// `PageSize` it reports.
        /// </summary>
        public int _PageSize = 20;

        #region 按年份获取习惯

        /// <summary>
        ///  按年份获取习惯
        /// </summary>
        /// <param name="context"></param>
        public void FetchEventYear(HttpContext context)
        {
            // The `IKey` rows carry the year in `value`. `name` is the constant '0' from the SQL.
            Result<IKey> result = new Result<IKey>();
            try
            {
                // Returns the distinct years in which the session user has events that are not
                // soft-deleted, newest first. The user ID is put straight into the SQL text.
                List<IKey> list = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Events.FetchDataTable("select distinct '0' name,year(whentime) value from events where (bigtype <> '-100' or bigtype is null) and userid=" + SessionBIZ.FetchCurrUser().ID + " order by value desc")).ToList();
                result.Data = list;
                result.Success = true;
            }
            catch (Exception ee)
            {
                result.Success = false;
                // On failure the full exception text, stack included, is what the client receives.
                result.ErrorString = ee.ToString();
            }
            // Runs on both the success and the failure path, so the caller always gets a JSON
            // body.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        #endregion

        /// <summary>
        /// 面向接口
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public Events FetchEventByGUID(string guid)
        {
            // Looks the event up by its GUID alone. Unlike `FetchEvents`, it checks no owner or
            // auth and does not skip soft-deleted rows.
            return _Callano_DbContext.Events.Fetch(new Events {EVEGUID = guid });
        }

        #region 面向API的方法
        /// <summary>
        /// 查看习惯详情
        /// 
        /// 
        /// 通过GUID（必填）和用户（隐性传递）查找习惯
        ///     找到：用户名=自己，并且AUTHTYPE不为空
        ///     返回：查看习惯详情
        ///     找不到：
        ///     1）用户名=自己，并且AUTHTYPE不为空
        ///     返回：查看习惯详情
        ///     Reserve=0，删除，编辑按钮显示
        /// 
        ///     2）授权给我的
        ///     返回：查看习惯详情，标记_Reserve=1，finish时可见，删除时不可见，编辑时拿不到点击权
        /// 
        ///     3）走授权单元模式查看（授权管理中处理）
        ///         可见授权
        ///         返回：查看习惯详情，标记_Reserve=0，finish时可见，删除时不可见，编辑时拿不到点击权
        ///         无权访问
        ///         系统提示：无权访问！
        ///     找不到习惯：
        ///     系统提示：未找到！
        /// </summary>
        /// <param name="context"></param>
        public void ViewEventsHND(HttpContext context)
        {
            // Dates in the event are serialized as "yyyy-MM-dd HH:mm".
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchEvents(context),"yyyy-MM-dd HH:mm"));
        }
        /// <summary>
        /// Builds a two-element `Data` list. Index 0 is the requested event with its names filled
        /// in. Index 1 is `newEvents`, which carries the default category names only in the
        /// default-auth branch and is otherwise empty. `Reserve` reports the caller's access: "0"
        /// for their own event, "1" for `AUTHTYPE` 2, "2" for `AUTHTYPE` 3, or the `OPTYPE` of a
        /// matching auth record. `MSG` holds the event's auth entries as JSON.
        /// </summary>
        public Result<EventsEX> FetchEvents(HttpContext context)
        {
            Result<EventsEX> result = new Result<EventsEX>();
            EventsEX newEvents = new EventsEX();
            Events events=new Events();

            string GUID = context.Request["GUID"];

        

            // The request key is read exactly as spelled in the string, so callers must send that
            // key to reach the default-auth branch.
            string READ_DEFAULTAUTH = context.Request["RAED_DEFAULT_AUTH"];
           
            // `TYPE` "1" marks a completion request. On someone else's event it succeeds only when
            // `Reserve` ends up as "2".
            string TYPE = context.Request["TYPE"];

            try
            {
                // "0" stands until an access branch below replaces it. The owner and the
                // default-auth branch both keep it.
                result.Reserve = "0";

                #region 是否读授权的默认授权
                // Any value other than "1", including a missing parameter, takes the
                // lookup-by-GUID path.
                if (READ_DEFAULTAUTH != "1")
                {
                    #region 判断传入参数
                    if (string.IsNullOrEmpty(GUID))
                    {
                        result.Success = false;
                        result.ErrorString = "缺少参数！";
                        return result;
                    }
                    #endregion
                    #region 查找习惯
                    events = _Callano_DbContext.Events.Fetch(new Events { EVEGUID = GUID });
                    if (events == null)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                    #endregion

                    #region 判断访问权限
                    // The owner skips every check in this block. All other users go through the
                    // `AUTHTYPE` chain below.
                    if (events.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        // `AUTHTYPE` 1 refuses all non-owners before any auth record is looked at.
                        if (events.AUTHTYPE == 1)
                        {
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }
                        if (events.AUTHTYPE == 2)
                        {
                            result.Reserve = "1";
                        }
                        else if (events.AUTHTYPE == 3)
                        {
                            result.Reserve = "2";
                        }
                        else if (_SettingBIZ.IS_Data_Viewable((int)MODULE.EVENT, ConvertExt.ToInt(events.ID)))
                        {
                            Auth auth = _SettingBIZ.FetchAuth((int)MODULE.EVENT, ConvertExt.ToInt(events.ID));
                            if (auth!=null)
                            {
                                result.Reserve = ConvertExt.ToInt(auth.OPTYPE).ToString();
                            }
                            
                        }
                        else
                        {
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }

                        //不是用户自己的，只有授权的时候，才可以确认完成
                        if (TYPE == "1" && result.Reserve != "2")
                        {
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }

                    }
                    #endregion
                }
                else
                {
                    #region 读授权的默认授权
                    // Prefills `newEvents` with the "SJ" entries found by their fixed names. The
                    // small type is only looked up when the big one exists, so a missing big entry
                    // leaves all six fields empty.
                    Dic dicBig = _DicBIZ.FetchDic("SJ", "待定");
                    if (dicBig != null)
                    {
                        newEvents.BIGTYPEGUID = dicBig.DICGUID;
                        newEvents.BIGTYPETEXT = dicBig.DICNAME;
                        newEvents.BIGTYPE = dicBig.DICCODE;
                        Dic dicSmall = _DicBIZ.FetchDic("SJ", "默认");
                        if (dicSmall != null)
                        {
                            newEvents.SMALLTYPEGUID = dicSmall.DICGUID;
                            newEvents.SMALLTYPETEXT = dicSmall.DICNAME;
                            newEvents.SMALLTYPE = dicSmall.DICCODE;
                        }
                    }


                    // Looks for the user's event flagged `ISDEFAULTAUTH` = 1. `AddEvent` clears
                    // the flag on the user's other events before setting it on one.
                    events = _Callano_DbContext.Events.Fetch(new Events { ISDEFAULTAUTH = 1, USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) });
                    if (events == null)
                    {
                        // The call counts as a success even with no default: `ErrorString` carries
                        // the notice, `MSG` is an empty JSON array, and `Data` keeps the two-slot
                        // shape with an empty event at index 0 and the defaults at index 1.
                        result.Success = true;
                        result.ErrorString = "未设置默认授权！";
                        result.MSG = "[]";
                        result.Data = new List<EventsEX>();
                        result.Data.Add(new EventsEX());
                        result.Data.Add(newEvents); 
                        return result;
                    }
                    #endregion
                }
                #endregion
                // From here `events` is always a real row: either the one found by GUID or the
                // user's default-auth event.
                EventsEX newEvent = new EventsEX(events);
                // Only `Reserve` "0" looks the dictionary up without a user. Shared access passes
                // the owner's `USERID`, so the names come from the owner's dictionary entries.
                if (result.Reserve == "0")
                {
                    Dic dicBig = _DicBIZ.FetchDic("SJ", 0, events.BIGTYPE);
                    if (dicBig != null)
                    {
                        newEvent.BIGTYPEGUID = dicBig.DICGUID;
                        newEvent.BIGTYPETEXT = dicBig.DICNAME;
                        // The small type is matched inside the big type found, using its `ID` as
                        // the parent.
                        Dic dicSmall = _DicBIZ.FetchDic("SJ", ConvertExt.ToInt(dicBig.ID), events.SMALLTYPE);
                        if (dicSmall != null)
                        {
                            newEvent.SMALLTYPEGUID = dicSmall.DICGUID;
                            newEvent.SMALLTYPETEXT = dicSmall.DICNAME;
                        }
                    }
                }
                else
                {
                    Dic dicBig = _DicBIZ.FetchDic(ConvertExt.ToInt(events.USERID), "SJ", 0, events.BIGTYPE);
                    if (dicBig != null)
                    {
                        newEvent.BIGTYPEGUID = dicBig.DICGUID;
                        newEvent.BIGTYPETEXT = dicBig.DICNAME;
                        Dic dicSmall = _DicBIZ.FetchDic(ConvertExt.ToInt(events.USERID), "SJ", ConvertExt.ToInt(dicBig.ID), events.SMALLTYPE);
                        if (dicSmall != null)
                        {
                            newEvent.SMALLTYPEGUID = dicSmall.DICGUID;
                            newEvent.SMALLTYPETEXT = dicSmall.DICNAME;
                        }
                    }
                }

                //重复类型
                Dic dicTxType = _DicBIZ.FetchDicByCode("CFLX", events.TXTYPE);
                // The `CFLX` entry is matched by the event's `TXTYPE` code. If it is not found,
                // `TXTYPEID` and `TXTYPETEXT` are left unset.
                if (dicTxType != null)
                {
                    newEvent.TXTYPEID = dicTxType.ID;
                    newEvent.TXTYPETEXT = dicTxType.DICNAME;
                }
                //当事人
                if (!string.IsNullOrEmpty(events.PERSONIDS))
                {
                    // `PERSONIDS` is a comma list of person IDs. A non-numeric piece throws and
                    // fails the whole request through the outer catch. IDs with no person are
                    // skipped, so for "3,7" where 7 is gone, `PERSONNAMES` is the name of 3 alone.
                    string str = "";
                    string[] ids = events.PERSONIDS.Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        int id = Convert.ToInt32(ids[i]);
                        Person person = _Callano_DbContext.Person.Fetch(id);
                        if (person != null)
                        {
                            if (string.IsNullOrEmpty(str))
                            {
                                str = person.PERSONNAME;
                            }
                            else
                            {
                                str += "," + person.PERSONNAME;
                            }
                        }
                    }
                    newEvent.PERSONNAMES = str;
                }
                if (events.PLANID != null)
                {
                    // `PLANNAME` is only filled when a plan with that ID exists. Otherwise it
                    // stays unset.
                    Plan plan = _Callano_DbContext.Plan.Fetch(Convert.ToInt32(events.PLANID));
                    if (plan != null)
                    {
                        newEvent.PLANNAME = plan.PLANNAME;
                    }

                }
                #region 授权
                // The event's auth entries reach the client as JSON in `MSG`, apart from `Data`.
                List<AUTH_JS_JSON> list = _SettingBIZ.Fetch_Auth_List((int)MODULE.EVENT, ConvertExt.ToInt(events.ID));
                result.Success = true;
                result.MSG = JsonHelper.SerializeObject(list);

                // The order matters: the client reads index 0 as the event and index 1 as the
                // defaults.
                result.Data = new List<EventsEX>();
                result.Data.Add(newEvent);
                result.Data.Add(newEvents);
                #endregion
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            return result;
        }
    
        /// <summary>
        /// 查看习惯列表
        /// 
        /// KEYWORD：关键字
        /// SJDL：事件大类，参数用“，”分隔
        /// SJXL：事件小类，参数用“，”分隔
        /// YEAR：年限，参数用“，”分隔
        /// MONTH：月份，参数用“，”分隔
        /// DAY：日期，参数用“，”分隔
        /// PAGEINDEX：当前页
        /// PERSONGUID：当事人
        /// PLANGUID：关联计划
        /// MEMID：成员
        /// GLRYID：关联人员
        ///     如果该参数为空，范围查询时取当前现有人员列表。
            /// FW：习惯范围
        /// ORDERBY：排序，值为：
        /// 
		/// 1为发生时间排序，
		/// 2为事件大类排序，
		/// 3是小类排序，
		/// 4是事件内容排序，
		/// 5是创建人排序
        /// 
        /// ORDERTYPE：排序方式，
        /// 0为降序，
        /// 其他为升序
        /// 
        /// 返回：GUID,事件大类GUID,事件小类GUID,事件大类文本，事件小类文本，发生时间，内容，是否星标，关联计划名称，关联人名称，是否已提醒，提醒开始时间，提醒结束时间
       /// 
       /// OPTYPE
       ///-1 无视图权限，在授权单元中的授权情况，1，2，3，4：授权方式
        /// </summary>
        /// <param name="context"></param>
        public void FetchEventList(HttpContext context)
        {
            // Builds one `PagedQuery` from the filters in the request. It combines a raw SQL
            // `WhereClause` with an `Events` example object for the fields the data layer matches
            // itself, then adds owner names, dictionary names and an `OPTYPE` to each row. `Data`
            // is created before the try block, so even a failed call returns an empty list.
            Result<EventsEX> result = new Result<EventsEX>();

            result.Data = new List<EventsEX>();
            try
            {
                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                string DAY = context.Request["DAY"];
                string PAGEINDEX = context.Request["PAGEINDEX"];
                string KEYWORD = context.Request["KEYWORD"];
                string SJDL = context.Request["SJDL"];
                string SJXL = context.Request["SJXL"];
                string PERSONGUID = context.Request["PERSONGUID"];
                string PLANGUID = context.Request["PLANGUID"];
                string MEMID = context.Request["MEMID"];
                string GLRYID = context.Request["GLRYID"];
                string FW = context.Request["FW"];
                string ORDERBY = context.Request["ORDERBY"];
                string ORDERTYPE = context.Request["ORDERTYPE"];
                // With no `FW`, only the user's own events are listed. Any other value widens the
                // list to shared events.
                if (string.IsNullOrEmpty(FW))
                {
                    FW = "1";
                }

                // A non-empty `GLRYID` replaces `PERSONGUID` and goes through the same person-GUID
                // filter.
                if (!string.IsNullOrEmpty(GLRYID))
                {
                    PERSONGUID = GLRYID;
                }
                PagedQuery query = new PagedQuery();
                query.IdField = "ID";
                query.PageSize = _PageSize;

                // Page numbers start at 1. A non-numeric `PAGEINDEX` throws and ends in the outer
                // catch.
                query.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX);
                #region 排序
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    // Each known code picks one column, and the direction is appended after it.
                    // For example, `ORDERBY` "2" with `ORDERTYPE` "0" gives "BIGTYPE desc", and
                    // any other `ORDERTYPE` gives "asc".
                    switch (ORDERBY)
                    {
                        case "1":
                            query.SortClause = "WHENTIME ";
                            break;
                        case "2":
                            query.SortClause = "BIGTYPE ";
                            break;
                        case "3":
                            query.SortClause = "SMALLTYPE ";
                            break;
                        case "4":
                            query.SortClause = "CONTENT2  ";
                            break;
                        case "5":
                            query.SortClause = "USERID  ";
                            break;
                    }
                    query.SortClause += ORDERTYPE == "0" ? "desc" : "asc"; 
                }
                else
                {
                    // Without `ORDERBY`, rows come newest first, and rows with equal times are
                    // ordered by user.
                    query.SortClause = "WHENTIME desc,USERID asc";
                } 
                #endregion

                // Used as a query-by-example. `KEYWORD` is wrapped in % wildcards on the
                // plain-text `CONTENT2`, and `BIGTYPE` and `SMALLTYPE` are set even when the
                // request left them null.
                Events _event = new Events();
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    _event.CONTENT2 = "%" + KEYWORD + "%";
                }
                _event.BIGTYPE = SJDL;
                _event.SMALLTYPE = SJXL;
                // This base condition keeps soft-deleted rows out. Since the clause is never empty
                // after this, each filter below starts with " and ".
                query.WhereClause = "(bigtype <> '-100' or bigtype is null)";
                #region 年月日
                // A `DAY` filter needs `YEAR` and `MONTH` too, because all three build a
                // `DateTime`. A missing or invalid part throws and goes to the outer catch.
                if (!string.IsNullOrEmpty(DAY))
                {
                    if (!string.IsNullOrEmpty(query.WhereClause))
                    {
                        query.WhereClause += " and ";
                    }
                    DateTime dt = new DateTime(Convert.ToInt32(YEAR), Convert.ToInt32(MONTH), Convert.ToInt32(DAY));
                    int day = dt.Day;
                    int w = BaseHelper.CaculateWeekDayINT(dt);
                    // `istxwithday` gets the reminder fields, the target date, its day of month
                    // and its weekday number from `BaseHelper`. This branch matches repeating
                    // events that fall on that day.
                    query.WhereClause += "(istxwithday(ISTX,TXTYPE,TXREP,STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d'),STR_TO_DATE(DATE_FORMAT(TXENDTIME,'%Y-%m-%d'),'%Y-%m-%d'),WHENTIME,STR_TO_DATE('" + dt.ToString("yyyy-MM-dd") + "', '%Y-%m-%d')," + day + "," + w + ") OR ";

                    string dateTime = new DateTime(Convert.ToInt32(YEAR), Convert.ToInt32(MONTH), Convert.ToInt32(DAY)).ToDateString("yyyy-MM-dd");

                    // Closes the OR group with the non-reminder events whose `WHENTIME` falls on
                    // the same calendar day, compared as "yyyy-MM-dd" text.
                    query.WhereClause += "(ISTX=0 or ISTX is null) and DATE_FORMAT(WHENTIME,'%Y-%m-%d')='" + dateTime + "')";

                }
                else
                {
                    // Without `DAY`, `YEAR` and `MONTH` filter on their own. `MONTH` alone matches
                    // that month in every year.
                    if (!string.IsNullOrEmpty(YEAR))
                    {
                        if (!string.IsNullOrEmpty(query.WhereClause))
                        {
                            query.WhereClause += " and ";
                        }
                        query.WhereClause = query.WhereClause + "year(WHENTIME)=" + Convert.ToInt32(YEAR);
                    }
                    if (!string.IsNullOrEmpty(MONTH))
                    {
                        if (!string.IsNullOrEmpty(query.WhereClause))
                        {
                            query.WhereClause += " and ";
                        }
                        query.WhereClause = query.WhereClause + "month(WHENTIME)=" + Convert.ToInt32(MONTH);
                    }
                }
                #endregion
                if (!string.IsNullOrEmpty(PERSONGUID))
                {
                    try
                    {
                        // An unknown GUID or a lookup error only drops the person filter. The
                        // empty catch stops it from failing the list.
                        Person person = _Callano_DbContext.Person.Fetch(new Person { PERGUID = PERSONGUID });
                        if (person != null)
                        {
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            // `find_in_set` matches the person's ID as one element of the
                            // comma-separated `PERSONIDS`.
                            query.WhereClause += " find_in_set('" + ConvertExt.ToInt(person.ID) + "',PERSONIDS)";
                        }
                    }
                    catch
                    {
                    }
                }

                if (!string.IsNullOrEmpty(PLANGUID))
                {
                    try
                    {
                        // Same pattern as the person filter: a plan found by GUID limits the list
                        // to its `PLANID`, and an error skips the filter.
                        Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { PLANGUID = PLANGUID });
                        if (plan != null)
                        {
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            query.WhereClause += " PLANID=" + ConvertExt.ToInt(plan.ID);
                        }
                    }
                    catch
                    {
                    }
                }

                //查自己的
                if (FW == "1")
                {
                    // Own events only: the owner is matched through the example object, not the
                    // SQL clause.
                    _event.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                }
                else
                {                 
                    //判断是否查成员

                    if (!string.IsNullOrEmpty(query.WhereClause))
                    {
                        // Shared scope: the user's own rows, rows with `AUTHTYPE` 2 or 3 from
                        // anyone, and rows with `AUTHTYPE` 4 that pass the auth-unit condition
                        // from `BuildAuthWhere`. Other users' `AUTHTYPE` 1 rows are never
                        // included.
                        query.WhereClause += " AND ";
                    }
                    query.WhereClause += " (userid=" + SessionBIZ.FetchCurrUser().ID + " OR";
                    query.WhereClause += " authtype=2 OR";
                    query.WhereClause += " authtype=3 OR";
                    query.WhereClause += " (authtype=4 AND";
                    query.WhereClause = query.WhereClause + _SettingBIZ.BuildAuthWhere((int)MODULE.EVENT) + "))";
                    if (!string.IsNullOrEmpty(MEMID))
                    {
                        // `MEMID` is a person ID. It is mapped to a user through the shared
                        // usercode, and the list is then limited to that user's events. If no such
                        // user exists, the filter is skipped.
                        Users users = _Callano_DbContext.Users.Fetch("select * from users where usercode=(select usercode from person where id=" + Convert.ToInt32(MEMID) + ")");
                        if (users != null)
                        {
                            query.WhereClause += " and userid=" + ConvertExt.ToInt(users.ID);
                        }
                    }

                }

                // Loaded once per request and searched in memory for each row, instead of one
                // query per event.
                List<Auth> authList = _SettingBIZ.FetchAuthList((int)MODULE.EVENT);
                foreach (Events _e in _Callano_DbContext.Events.FetchPageList(_event, query))
                {
                    EventsEX _new = new EventsEX(_e);

                    // Names come from the owner's dictionary. Missing entries become empty `Dic`
                    // objects, so the name and GUID fields end up null instead of throwing.
                    Dic dicBig = _DicBIZ.FetchDic(ConvertExt.ToInt(_e.USERID), "SJ", 0, _e.BIGTYPE);
                    if (dicBig == null)
                    {
                        dicBig = new Dic();
                    }
                    Dic dicSmall = _DicBIZ.FetchDic(ConvertExt.ToInt(_e.USERID), "SJ", ConvertExt.ToInt(dicBig.ID), _e.SMALLTYPE);
                    if (dicSmall == null)
                    {
                        dicSmall = new Dic();
                    }

                    _new.BIGTYPETEXT = dicBig.DICNAME;
                    _new.BIGTYPEGUID = dicBig.DICGUID;
                    _new.SMALLTYPETEXT = dicSmall.DICNAME;
                    _new.SMALLTYPEGUID = dicSmall.DICGUID;

                    // One user lookup per row fills `USERNAME`. It stays unset if the user is
                    // gone.
                    Users users = _Callano_DbContext.Users.Fetch(ConvertExt.ToInt(_e.USERID));

                    if (users != null)
                    {
                        _new.USERNAME = users.USERNAME;
                    }
                    //自己创建的
                    if (_new.USERID == ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID))
                    {
                        // `OPTYPE` is 0 for your own event, -1 for `AUTHTYPE` 1, 1 for `AUTHTYPE`
                        // 2, 2 for `AUTHTYPE` 3, and otherwise the `OPTYPE` of the auth record for
                        // this event. With no such record it keeps the `EventsEX` default.
                        _new.OPTYPE = 0;
                    }
                    else if (_new.AUTHTYPE == 1)
                    {
                        _new.OPTYPE = -1;
                    }
                    else if (_new.AUTHTYPE == 2)
                    {
                        _new.OPTYPE = 1;
                    }
                    else if (_new.AUTHTYPE == 3)
                    {
                        _new.OPTYPE = 2;
                    }
                    else
                    {
                        Auth auth = authList.FirstOrDefault(p => p.DATAID == ConvertExt.ToInt(_e.ID));
                        if (auth != null)
                        {
                            _new.OPTYPE = ConvertExt.ToInt(auth.OPTYPE);
                        }
                    }
                    result.Data.Add(_new);

                }
                result.Success = true;
                // `Total` comes from a separate count query on the same `PagedQuery`, so the
                // client can work out the page count with `PageSize`.
                result.Total = _Callano_DbContext.Events.FetchCount(query);
                result.PageSize = _PageSize;
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Runs the user's own-event query once for each top-level "SJ" category, with the big type
        /// forced to that category's code and pages of 10. All rows go into one `Data` list.
        /// `Reserve` collects "code#total" pairs joined by commas, so two categories A and B with 3
        /// and 5 events give "A#3,B#5". `Total` and `PageSize` keep the last category's values.
        /// </summary>
        public void FetchXiangXianEventList(HttpContext context)
        {
            Result<EventsEX> result = new Result<EventsEX>();

            result.Data = new List<EventsEX>();
            try
            {
                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                string DAY = context.Request["DAY"];
                string PAGEINDEX = context.Request["PAGEINDEX"];
                string KEYWORD = context.Request["KEYWORD"];
                string XIANGXIAN = context.Request["XIANGXIAN"];
                string SJDL = context.Request["SJDL"];
                string SJXL = context.Request["SJXL"];
                string PERSONID = context.Request["PERSONID"];
                string PLANID = context.Request["PLANID"];
                string MEMID = context.Request["MEMID"];
                string FW = context.Request["FW"];
                string ORDERBY = context.Request["ORDERBY"];
                string ORDERTYPE = context.Request["ORDERTYPE"];

                // Only entries with `PID` 0, the top-level categories, drive the loop.
                List<Dic> xianQinList = _DicBIZ.FetchDicList("SJ").Where(p => p.PID == 0).ToList();

                // The loop counts from 1, so every list access uses `i - 1`.
                for (int i = 1; i <= xianQinList.Count; i++)
                {
                    // A new query per category keeps one category's clauses from piling onto the
                    // next.
                    PagedQuery query = new PagedQuery();
                    query.IdField = "ID";
                    query.PageSize = _PageSize;

                    query.PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX);
                    #region 排序
                    if (!string.IsNullOrEmpty(ORDERBY))
                    {
                        switch (ORDERBY)
                        {
                            case "1":
                                query.SortClause = "WHENTIME ";
                                break;
                            case "2":
                                query.SortClause = "BIGTYPE ";
                                break;
                            case "3":
                                query.SortClause = "SMALLTYPE ";
                                break;
                            case "4":
                                query.SortClause = "CONTENT2  ";
                                break;
                            case "5":
                                query.SortClause = "USERID  ";
                                break;
                        }
                        query.SortClause += ORDERTYPE == "0" ? "desc" : "asc";
                    }
                    else
                    {
                        query.SortClause = "WHENTIME desc,USERID asc";
                    }
                    #endregion

                    Events _event = new Events();
                    if (!string.IsNullOrEmpty(KEYWORD))
                    {
                        _event.CONTENT2 = "%" + KEYWORD + "%";
                    }
                    _event.BIGTYPE = SJDL;
                    _event.SMALLTYPE = SJXL;
                    // The same base condition as `FetchEventList` keeps soft-deleted rows out of
                    // every category.
                    query.WhereClause = "(bigtype <> '-100' or bigtype is null)";
                    #region 年月日
                    if (!string.IsNullOrEmpty(DAY))
                    {
                        if (!string.IsNullOrEmpty(query.WhereClause))
                        {
                            query.WhereClause += " and ";
                        }
                        DateTime dt = new DateTime(Convert.ToInt32(YEAR), Convert.ToInt32(MONTH), Convert.ToInt32(DAY));
                        int day = dt.Day;
                        int w = BaseHelper.CaculateWeekDayINT(dt);
                        // Same day-matching condition as `FetchEventList`: repeating events that
                        // `istxwithday` places on the date, or plain events on that date.
                        query.WhereClause += "(istxwithday(ISTX,TXTYPE,TXREP,STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d'),STR_TO_DATE(DATE_FORMAT(TXENDTIME,'%Y-%m-%d'),'%Y-%m-%d'),WHENTIME,STR_TO_DATE('" + dt.ToString("yyyy-MM-dd") + "', '%Y-%m-%d')," + day + "," + w + ") OR ";

                        string dateTime = new DateTime(Convert.ToInt32(YEAR), Convert.ToInt32(MONTH), Convert.ToInt32(DAY)).ToDateString("yyyy-MM-dd");

                        query.WhereClause += "(ISTX=0 or ISTX is null) and DATE_FORMAT(WHENTIME,'%Y-%m-%d')='" + dateTime + "')";

                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(YEAR))
                        {
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            query.WhereClause = query.WhereClause + "year(WHENTIME)=" + Convert.ToInt32(YEAR);
                        }
                        if (!string.IsNullOrEmpty(MONTH))
                        {
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            query.WhereClause = query.WhereClause + "month(WHENTIME)=" + Convert.ToInt32(MONTH);
                        }
                    }
                    #endregion
                    if (!string.IsNullOrEmpty(PERSONID))
                    {
                        try
                        {
                            // The parse runs before " and " is appended, so a non-numeric
                            // `PERSONID` is skipped without leaving a dangling " and ".
                            int personId = Convert.ToInt32(PERSONID);
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            query.WhereClause += " find_in_set('" + personId + "',PERSONIDS)";
                        }
                        catch
                        {
                        }
                    }

                    if (!string.IsNullOrEmpty(PLANID))
                    {
                        try
                        {
                            // The parse only validates. The raw `PLANID` text is what goes into
                            // the clause.
                            int planId = Convert.ToInt32(PLANID);
                            if (!string.IsNullOrEmpty(query.WhereClause))
                            {
                                query.WhereClause += " and ";
                            }
                            query.WhereClause = query.WhereClause + " PLANID=" + PLANID;
                        }
                        catch
                        {
                        }
                    }

                    //把大类加进来
                    _event.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                    // The category of the current pass. With the user ID set just before it, each
                    // pass covers only the caller's events in that category.
                    _event.BIGTYPE = xianQinList[i - 1].DICCODE;
                    // This changes the instance field, not just this call. See the note on the
                    // class.
                    _PageSize = 10;
                    query.PageSize = _PageSize;

                    foreach (Events _e in _Callano_DbContext.Events.FetchPageList(_event, query))
                    {
                        EventsEX _new = new EventsEX(_e);

                        Dic dicBig = _DicBIZ.FetchDic(ConvertExt.ToInt(_e.USERID), "SJ", 0, _e.BIGTYPE);
                        if (dicBig == null)
                        {
                            dicBig = new Dic();
                        }
                        Dic dicSmall = _DicBIZ.FetchDic(ConvertExt.ToInt(_e.USERID), "SJ", ConvertExt.ToInt(dicBig.ID), _e.SMALLTYPE);
                        if (dicSmall == null)
                        {
                            dicSmall = new Dic();
                        }
                        // Events with no plain-text content show their small-type name in
                        // `CONTENT2` instead.
                        if (string.IsNullOrEmpty(_new.CONTENT2))
                        {
                            _new.CONTENT2 = dicSmall.DICNAME;
                        }
                        result.Data.Add(_new);

                    }
                    result.Success = true;
                    result.Total = _Callano_DbContext.Events.FetchCount(query);
                    // Adds a comma before every pair except the first.
                    if (!string.IsNullOrEmpty(result.Reserve))
                    {
                        result.Reserve += ",";

                    }
                    result.Reserve += xianQinList[i - 1].DICCODE + "#" + result.Total;
                    result.PageSize = _PageSize;
                }
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }


        #endregion

        #region 查看习惯的字典项
        /// <summary>
        /// 查看习惯的字典项
        /// 
        ///  SJ：事件大类
        ///  CFLX：重复类型
        /// </summary>
        /// <param name="context"></param>
        public void FetchEventDic(HttpContext context)
        {
            // Returns the "SJ" entries followed by the `CFLX` entries in one list, and the client
            // separates them itself.
            Result<DicEX> result = new Result<DicEX>();

            result.Data = new List<DicEX>();
            try
            {
                foreach (DicEX dic in _DicBIZ.FetchDicEXList("SJ"))
                {
                    result.Data.Add(dic);
                }
                foreach (DicEX dic in _DicBIZ.FetchDicEXList("CFLX"))
                {
                    result.Data.Add(dic);
                }
                result.Success = true;
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }
        #endregion

        #region 添加习惯

        /// <summary>
        /// 添加习惯
        /// GUID：GUID，如果为空，或者拿不到习惯，用新GUID添加习惯，如果GUID存在，则为修改操作
        /// SJDL：事件大类
        /// SJXL：事件小类
        /// FSSJ：发生时间
        /// STAR：是否星标
        ///
        ///AUTHTYPE：授权类型
        ///AUTH:授权信息

        /// GLRY：关联人员，参数用“，”分隔
        /// GLJH：关联计划GUID
        ///
        /// SFTX：是否提醒
        /// CFLX：重复类型
        /// CFSEL：重复具体   is_change_rep 是否开放了重复设置 （0：未开放；1：已开放） rep 1-7代表周几重复 -1：代表年重复
        /// TXKSSJ：提醒开始时间
        /// TXJSSJ：提醒结束时间
        /// CONTENT：内容
        /// READLOCAL:是否读取本地库,“TRUE”代表读取
        ///
        /// </summary>
        /// <param name="context"></param>
        public void AddEventHND(HttpContext context)
        {
            // The returned `Result<int>` is serialized with default date formatting.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddEvent(context)));
        }
        /// <summary>
        /// Creates or updates one event. An empty `GUID` means insert with a new GUID. A known GUID
        /// means update, if the caller owns the event or `IS_Data_Editable` allows it. An unknown
        /// GUID is refused unless `READLOCAL` is set, in which case a new event is inserted under
        /// that GUID. After a successful save, the owner can also set the default-auth flag and the
        /// auth records. `Data2` returns the event's GUID.
        /// </summary>
        public Result<int> AddEvent(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string GUID = context.Request["GUID"];
                string SJDL = context.Request["SJDL"];
                string SJXL = context.Request["SJXL"];
                string FSSJ = context.Request["FSSJ"];
                string STAR = context.Request["STAR"];

                string AUTHTYPE = context.Request["AUTHTYPE"];
                string AUTH = context.Request["AUTH"];

                string ISDEFAULTAUTH = context.Request["ISDEFAULTAUTH"];

                string GLRY = context.Request["GLRY"];
                string GLJH = context.Request["GLJH"];
                string SFTX = context.Request["SFTX"];
                string CFLX = context.Request["CFLX"];
                string CFSEL = context.Request["CFSEL"];
                string TXKSSJ = context.Request["TXKSSJ"];
                string TXJSSJ = context.Request["TXJSSJ"];
                string CONTENT = context.Request["CONTENT"];
                string AFFIXGUID = context.Request["AFFIXGUID"];
                string READLOCAL = context.Request["READLOCAL"];
                #region 
                // `SJDL`, `FSSJ` and `CONTENT` are required in that order, and the first missing
                // one is reported.
                if (string.IsNullOrEmpty(SJDL))
                {
                    result.Success = false;
                    result.ErrorString = "请选择事件大类!";
                    return result;
                }
                if (string.IsNullOrEmpty(FSSJ))
                {
                    result.Success = false;
                    result.ErrorString = "请输入发生时间!";
                    return result;
                }
                if (string.IsNullOrEmpty(CONTENT))
                {
                    result.Success = false;
                    result.ErrorString = "请输入事件内容!";
                    return result;
                }

                #endregion
                Events _event = new Events();
                if (string.IsNullOrEmpty(GUID))
                {
                    GUID = Guid.NewGuid().ToString();
                }
                else //是修改
                {
                    // The fetched entity is edited in place, so fields the request leaves alone
                    // keep their stored values.
                    _event = _Callano_DbContext.Events.Fetch(new Events { EVEGUID = GUID });
                    if (_event == null)
                    {
                        if (string.IsNullOrEmpty(READLOCAL))//确定不是读默认来添加
                        {
                            result.Success = false;
                            result.ErrorString = "无此GUID!";
                            return result;
                        }
                        else
                        {
                            _event = new Events();
                        }
                    }
                    else if (_event.USERID != SessionBIZ.FetchCurrUser().ID && !_SettingBIZ.IS_Data_Editable((int)MODULE.EVENT, ConvertExt.ToInt(_event.ID), _event.AUTHTYPE))
                    {
                        result.Success = false;
                        result.ErrorString = "无权访问！";
                        return result;
                    }
                }
                #region 

                _event.BIGTYPE = SJDL;
                _event.SMALLTYPE = SJXL;
                _event.WHENTIME = ConvertHelper.stringToDateTime(FSSJ);
                // Only the exact lowercase text "true" counts. Any other value stores 0.
                _event.STAR = STAR == "true" ? 1 : 0;
                _event.PERSONIDS = GLRY;
                if (!string.IsNullOrEmpty(GLJH))
                {
                    Plan plan = _Callano_DbContext.Plan.Fetch(new Plan { PLANGUID = GLJH });
                    if (plan != null)
                    {
                        _event.PLANID = ConvertExt.ToInt(plan.ID);
                    }
                }
                else
                {
                    // No `GLJH` stores `int.MinValue` as `PLANID`. A `GLJH` naming an unknown plan
                    // leaves `PLANID` as it was.
                    _event.PLANID = int.MinValue;
                }
                _event.ISTX = SFTX == "true" ? 1 : 0;
                _event.TXTYPE = CFLX;
                _event.TXREP = CFSEL;
                // An empty start or end time leaves the stored reminder time unchanged on edit.
                if (!string.IsNullOrEmpty(TXKSSJ))
                {
                    _event.TXTIME = ConvertHelper.stringToDateTime(TXKSSJ);
                }
                if (!string.IsNullOrEmpty(TXJSSJ))
                {
                    _event.TXENDTIME = ConvertHelper.stringToDateTime(TXJSSJ);
                }

                // With `READLOCAL` exactly "TRUE", the content is taken from the `RequestData` row
                // keyed by this GUID. The required-content check above already ran on the request
                // value, so a placeholder must still be sent.
                if (!string.IsNullOrEmpty(READLOCAL) && "TRUE".Equals(READLOCAL))
                {
                    RequestData requestData = _Callano_DbContext.RequestData.Fetch(new RequestData { RequestId=GUID});
                    if (requestData != null)
                    {
                        CONTENT = requestData.RequestContent;
                    }

                }
                // URL decoding applies to both sources, request and `RequestData`.
                CONTENT = System.Web.HttpUtility.UrlDecode(CONTENT);

                _event.CONTENT = CONTENT;
                // `CONTENT2` holds the HTML-stripped text that keyword search and calendar titles
                // use.
                _event.CONTENT2 = BaseHelper.GetHtmlText(_event.CONTENT);
                _event.EDITTIME = DateTime.Now;
                ExecuteResult er = new ExecuteResult();

                #endregion

                // A row fetched from the database has a positive `ID` and is updated. A newly
                // built entity goes to insert.
                if (_event.ID > 0)//修改逻辑
                {
                    #region 3月26日修订[代表人，建立人忽略代表状态][单位userid和当前login的一致性]
                    // Only the owner may change `AUTHTYPE`. A missing `AUTHTYPE` converts to 0,
                    // and non-numeric text throws into the catch.
                    if (SessionBIZ.FetchCurrUser().ID == _event.USERID) //是创建自己，或代表本人创建的，才能修改代表状态
                    {
                        //修改授权类型
                        _event.AUTHTYPE = Convert.ToInt32(AUTHTYPE);
                    }
                    #endregion

                    #region 增加修改附件字符串操作
                    // On edit the attachment string changes only when it contains "_", and all
                    // underscores are removed. For example, "_abc" is stored as "abc".
                    if (!string.IsNullOrEmpty(AFFIXGUID) && AFFIXGUID.Contains("_"))
                    {
                        _event.AFFIXGUID = AFFIXGUID.Replace("_", string.Empty);
                    } 
                    #endregion

                    er = _Callano_DbContext.Events.Update(_event);

                }
                else
                {
                    #region 增加

                    #region 增加修改附件字符串操作
                    // On insert the attachment string is stored exactly as sent.
                    _event.AFFIXGUID = AFFIXGUID;
                    #endregion

                    _event.AUTHTYPE = Convert.ToInt32(AUTHTYPE);
                    _event.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                    _event.EVEGUID = GUID;
                    _event.ADDTIME = DateTime.Now;
                    
                    er = _Callano_DbContext.Events.Insert(_event);
                    if (er.Success)
                    {
                        // The new ID is copied back so the auth calls below can key on it.
                        _event.ID = er.ID;
                    }
                    #endregion
                }
                result.Success = er.Success;
                // The save's outcome becomes the response. The default-auth block below can still
                // override it on failure.
                result.ErrorString = er.ResultString;

                #region 授权
                if (er.Success)
                {
                    result.Data2 = new List<string>();
                    result.Data2.Add(_event.EVEGUID);
                    // Non-owners editing through auth skip this block, so they change neither the
                    // default flag nor the auth records.
                    if (SessionBIZ.FetchCurrUser().ID == _event.USERID) //是创建自己/或代表本人创建的，才能修改默认授权
                    {
                        if (ISDEFAULTAUTH == "1")
                        {
                            // Clears the flag on all the user's events before setting it on this
                            // one, keeping at most one default per user. If the clear succeeds and
                            // the update below fails, the user is left with no default.
                            er = _Callano_DbContext.Events.ExecuteSQLWithResult("update events set isdefaultauth=0 where userid=" + _event.USERID);

                            if (!er.Success)
                            {
                                result.Success = er.Success;
                                result.ErrorString = er.ResultString;
                                return result;
                            }
                            _event.ISDEFAULTAUTH = 1;
                            er = _Callano_DbContext.Events.Update(_event);
                            if (!er.Success)
                            {
                                result.Success = er.Success;
                                result.ErrorString = er.ResultString;
                                return result;
                            }
                            
                        }
                        // Only runs when `AUTH` is sent. `AUTHTYPE` "4" saves the auth detail for
                        // this event, and any other type deletes its auth records.
                        if (!string.IsNullOrEmpty(AUTH))
                        {
                            if (AUTHTYPE == "4")//局部授权才需要保存授权数据
                            {
                                //是创建自己/或代表本人创建的，才能修改授权数据
                                if (SessionBIZ.FetchCurrUser().ID == _event.USERID)
                                {
                                    er = _SettingBIZ.SaveAuth(AUTH, (int)MODULE.EVENT, ConvertExt.ToInt(_event.ID));
                                }
                            }
                            else
                            {
                                er = _SettingBIZ.DelAuth((int)MODULE.EVENT, ConvertExt.ToInt(_event.ID));
                            }
                        }
                    }

                    
                }
                #endregion

            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            return result;
        }

        #endregion

        /// <summary>
        /// 删除习惯
        /// </summary>
        /// <param name="context"></param>
        public void DelEventsHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelEvents(context)));
        }
        /// <summary>
        /// Soft delete: only the owner may delete, and anyone else gets the same "not found" answer
        /// as for a missing GUID.
        /// </summary>
        public Result DelEvents(HttpContext context)
        {
            Result result = new Result();
            try
            {
                #region 判断传入参数
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                #endregion

                #region 查找习惯
                Events events = _Callano_DbContext.Events.Fetch(new Events { EVEGUID = GUID });
                if (events == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                #endregion

                #region 判断是否自己创建，其他人创建的，返回没找到，增强安全性
                if (events.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                #endregion
                #region 删除

                ExecuteResult er = new ExecuteResult();
                // Blanking the content and setting both types to "-100" is what every list, year,
                // export and calendar query filters out. A direct GUID lookup still finds the row.
                events.CONTENT = "";
                events.CONTENT2 = "";
                events.BIGTYPE = "-100";
                events.SMALLTYPE = "-100";
                events.EDITTIME = DateTime.Now;
                er = _Callano_DbContext.Events.Update(events);

                result.Success = er.Success;
                result.ErrorString = er.ResultString;

                #endregion
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            return result;
        }
        public void ImportEventsHND(HttpContext context)
        {
            // Passing null makes `ImportEvents` upload the file from the request itself.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportEvents(context,null)));
        }

        public void UploadEventsOKHND(HttpContext context)
        {
            // If the upload yields no URL, nothing is written to the response.
            FileURL fileURL = _DocBIZ.UploadOK(context);
            if (!string.IsNullOrEmpty(fileURL.url))
            {
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportEvents(context, fileURL)));
            }
        }
       
        /// <summary>
        /// 导入电子表格
        /// </summary>
        /// <param name="context"></param>
        public Result ImportEvents(HttpContext context,FileURL fileURL)
        {
            // Imports spreadsheet rows in two passes. First every row is read, checked and
            // converted, and the first bad row aborts before anything is stored. Then the rows are
            // inserted one by one, and a failed insert returns its error with the earlier rows
            // already saved. The columns are read by their header names, which match the headers
            // the export writes.
            Result result = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = _DocBIZ.Upload(context);                
                }
                // The stored file path is resolved to a server path. The `using` block disposes
                // the reader when the method leaves.
                using (ExcelHelper excelHelper = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    List<Events> eventsList = new List<Events>();
                    DataTable dataTable = excelHelper.ExcelToDataTable(string.Empty, true);
                    // Counts data rows from 1, so error messages name the row as the user sees it
                    // in the data.
                    int i = 1;

                    #region 逐行转换
                    foreach (DataRow row in dataTable.Rows)
                    {
                        Events _event = new Events();
                        _event.EVEGUID = Guid.NewGuid().ToString();
                        //发生时间
                        string when = row["发生时间"].ToString();
                        //习惯大类
                        string dl = row["习惯大类"].ToString();
                        //习惯小类
                        string xl = row["习惯小类"].ToString();
                        //内容
                        _event.CONTENT = row["内容"].ToString();
                        // `CONTENT2` gets the raw cell text. Unlike `AddEvent`, no HTML stripping
                        // is done.
                        _event.CONTENT2 = row["内容"].ToString();

                        //校验发生时间
                        if (string.IsNullOrEmpty(when))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行发生时间为空！";
                            return result;
                        }
                        try
                        {
                            // `Convert.ToDateTime` parses with the server culture. Unparsable text
                            // returns a row error instead of reaching the outer catch.
                            _event.WHENTIME = Convert.ToDateTime(when);
                        }
                        catch
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行发生时间格式不对！";
                            return result;
                        }


                        //查习惯大类
                        _event.BIGTYPE = _DicBIZ.FetchDicVal("SJ", dl);
                        // Both type texts are looked up in "SJ" with no parent check. A null
                        // result rejects the row.
                        if (_event.BIGTYPE == null)
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行未匹配到习惯大类文本！";
                            return result;
                        }

                        //查习惯小类
                        _event.SMALLTYPE = _DicBIZ.FetchDicVal("SJ", xl);
                        if (_event.SMALLTYPE == null)
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行未匹配到习惯小类文本！";
                            return result;
                        }



                        //校验内容
                        if (string.IsNullOrEmpty(_event.CONTENT))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + i + "行内容为空！";
                            return result;
                        }

                        eventsList.Add(_event);
                        i++;


                    }
                    #endregion

                    #region 入库
                    // Setting `i` back to 0 has no effect, since the insert loop never reads it.
                    i = 0;
                    foreach (Events _event in eventsList)
                    {
                        // Every row is stamped with the current time and owned by the session
                        // user.
                        _event.ADDTIME = DateTime.Now;
                        _event.EDITTIME = DateTime.Now;
                        _event.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                        //入库
                        ExecuteResult er = _Callano_DbContext.Events.Insert(_event);
                        if (!er.Success)
                        {
                            result.Success = false;
                            result.ErrorString = er.ResultString;
                            return result;
                        }
                    }
                    result.Success = true;
                    // Returns only after all inserts succeed. The outer catch reports any
                    // exception, including failures to read the workbook.
                    return result;
                    #endregion

                }
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
                return result;
            }
        }
        #region 导出习惯

        /// <summary>
        /// 导出习惯
        /// </summary>
        /// <param name="context"></param>
        public void EventsExportHND(HttpContext context)
        {
            // Writes the caller's events, not soft-deleted, to an .xlsx file under ~/Affix/file/
            // and sends it as a download. The file name carries a second-level timestamp. Errors
            // are written as plain text, not JSON.
            try
            {

                #region 拼2013版，xlsx文件路径
                string file = "习惯导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                string filePath = context.Server.MapPath("~/Affix/file/") + file;
                #endregion

                ExcelHelper excelHelper = new ExcelHelper(filePath);

                #region 查询习惯

                // Always limited to the session user's own non-deleted events.
                string WhereClause = "userid=" + SessionBIZ.FetchCurrUser().ID + " and (bigtype <> '-100' or bigtype is null)";

                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];

                if (!string.IsNullOrEmpty(YEAR))
                {
                    WhereClause += " and year(whentime)=" + Convert.ToInt32(YEAR);
                    // `MONTH` only applies together with `YEAR`. A month with no year is ignored.
                    if (!string.IsNullOrEmpty(MONTH))
                    {
                        WhereClause += " and ";
                        WhereClause = WhereClause + "month(whentime)=" + Convert.ToInt32(MONTH);
                    }
                }

                //查习惯
                string sql = "select date_format(whentime, '%Y-%m-%d %H:%i') as 发生时间,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",bigtype,'SJ') as 习惯大类,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",smalltype,'SJ') as 习惯小类 ,content2 as 内容 from events where " + WhereClause + " order by whentime desc";
                //查导出数据
                DataTable dataTable = _Callano_DbContext.Events.FetchDataTable(sql);
                #endregion
                // The download is sent only when rows were written. Otherwise the response stays
                // empty.
                if (excelHelper.DataTableToExcel(dataTable, "习惯", true)>0)
                {
                    HttpHelper.DownLoadFile(file, filePath);
                }     

            }
            catch (Exception ee)
            {
                context.Response.Write("对不起，导出异常："+ ee.ToString());
            }
        }

        #endregion

        #region 查看日历
        /// <summary>
        /// 查看日历
        /// </summary>
        /// <param name="context"></param>
        public void FetchEventCld(HttpContext context)
        {
            // Builds one cell per day of the requested month with the session user's events for
            // that day. A cell lists the repeating reminders that fall on the day first, then the
            // plain events dated that day, in time order. `CLDTYPE` "2" keeps only non-reminder
            // events and skips repeats, "3" keeps only reminders, and any other value keeps both.
            Result<EventCldCell> result = new Result<EventCldCell>();
            result.Data = new List<EventCldCell>();
            try
            {
                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                string CLDTYPE = context.Request["CLDTYPE"];

                string WhereClause = string.Empty;
                #region 参数判断
                if (string.IsNullOrEmpty(YEAR))
                {
                    // A missing `YEAR` or `MONTH` returns before the final write, so the response
                    // body is empty, not JSON.
                    return;
                }
                if (string.IsNullOrEmpty(MONTH))
                {
                    return;
                }
                #endregion

                List<Events> eventBeginList = new List<Events>();
                List<Events> eventWeekList = new List<Events>();
                List<Events> eventMonthList = new List<Events>();
                List<Events> eventYearList = new List<Events>();


                int year = Convert.ToInt32(YEAR);
                int month = Convert.ToInt32(MONTH);

                #region 拼WHERE
                WhereClause += "year(WHENTIME)=" + year;
                WhereClause += " and ";
                WhereClause += "month(WHENTIME)=" + month;

                if ("2".Equals(CLDTYPE))
                {
                    WhereClause += " and ";
                    WhereClause += " (ISTX is null or ISTX=0)";
                }
                else if ("3".Equals(CLDTYPE))
                {
                    WhereClause += " and ";
                    WhereClause += " ISTX=1";
                }
                WhereClause += " and (bigtype <> '-100' or bigtype is null)";
                #endregion
                #region 自己月度
                // Events whose `WHENTIME` falls in the month. Repeating reminders stored here are
                // dropped again by the day filter further down.
                List<Events> eventList = _Callano_DbContext.Events.FetchList("select * from Events where " + WhereClause + " and userid=" + SessionBIZ.FetchCurrUser().ID);
                #endregion

                #region 重复提醒

                // `endTime` is the last day of the month. Each repeat query takes the reminders
                // that start on or before it, and the day loop applies the end date.
                int days = DateTime.DaysInMonth(year, month);
                DateTime endTime = new DateTime(year, month, days);

                if (!"2".Equals(CLDTYPE))
                {
                    string repeatSql =
                         "select * from Events where ISTX=1 and TXTYPE=2 and (bigtype <> '-100' or bigtype is null) "
                         + "and STR_TO_DATE('" +
                         endTime.ToString("yyyy-MM-dd") +
                        "','%Y-%m-%d')>=STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d') and userid=" + SessionBIZ.FetchCurrUser().ID;
                    // `TXTYPE` 2 reminders appear on every day between their start and end dates.
                    eventBeginList = _Callano_DbContext.Events.FetchList(repeatSql);

                    repeatSql =
                    "select * from Events where ISTX=1 and TXTYPE=3 and (bigtype <> '-100' or bigtype is null) "
                    + "and STR_TO_DATE('" +
                    endTime.ToString("yyyy-MM-dd") +
                   "','%Y-%m-%d')>=STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d') and userid=" + SessionBIZ.FetchCurrUser().ID;
                    // `TXTYPE` 3 reminders appear on the weekdays listed in `TXREP`.
                    eventWeekList = _Callano_DbContext.Events.FetchList(repeatSql);

                    repeatSql =
                    "select * from Events where ISTX=1 and TXTYPE=4 and (bigtype <> '-100' or bigtype is null) "
                    + "and STR_TO_DATE('" +
                    endTime.ToString("yyyy-MM-dd") +
                   "','%Y-%m-%d')>=STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d') and userid=" + SessionBIZ.FetchCurrUser().ID;
                    // `TXTYPE` 4 reminders appear on the days of the month listed in `TXREP`.
                    eventMonthList = _Callano_DbContext.Events.FetchList(repeatSql);

                    repeatSql =
                         "select * from Events where ISTX=1 and TXTYPE=5 and (bigtype <> '-100' or bigtype is null) "
                         + "and STR_TO_DATE('" +
                         endTime.ToString("yyyy-MM-dd") +
                        "','%Y-%m-%d')>=STR_TO_DATE(DATE_FORMAT(TXTIME,'%Y-%m-%d'),'%Y-%m-%d') and userid=" + SessionBIZ.FetchCurrUser().ID;
                    // `TXTYPE` 5 reminders appear once a year, on the month and day of their
                    // `WHENTIME`.
                    eventYearList = _Callano_DbContext.Events.FetchList(repeatSql);

                }
                #endregion
                // One cell per calendar day, so `Data` has 28 to 31 entries, and the cell for day
                // d sits at index d - 1.
                for (int day = 1; day <= days; day++)
                {
                    EventCldCell eventCldCell = new EventCldCell();
                    DateTime today = new DateTime(year, month, day);


                    #region 当天的重复提醒
                    List<Events> eventListEX = new List<Events>();

                    if (!"2".Equals(CLDTYPE))
                    {
                        #region 提醒开始时间小于或等于当前日期，并且提醒结束时间大于或等于当前日期
                        foreach (Events _event in eventBeginList)
                        {
                            // Dates are compared at day precision through a "yyyy-MM-dd" round
                            // trip. A null `TXENDTIME` means the reminder never ends.
                            if (System.DateTime.Compare(Convert.ToDateTime(_event.TXTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && (!_event.TXENDTIME.HasValue ||
                                System.DateTime.Compare(Convert.ToDateTime(_event.TXENDTIME.ToDateString("yyyy-MM-dd")), today) >= 0))
                            {
                                eventListEX.Add(_event);
                            }
                        }
                        #endregion
                       

                        #region 查询周重复
                        int week = BaseHelper.CaculateWeekDayINT(today);
                        foreach (Events _event in eventWeekList)
                        {
                            if (System.DateTime.Compare(Convert.ToDateTime(_event.TXTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && (!_event.TXENDTIME.HasValue ||
                                System.DateTime.Compare(Convert.ToDateTime(_event.TXENDTIME.ToDateString("yyyy-MM-dd")), today) >= 0))
                            {
                                // Wrapping both sides in commas matches whole list items. For
                                // `TXREP` "1,3,5", weekday 3 matches ",3,", and in the month case
                                // day 1 cannot match a "11".
                                if (("," + _event.TXREP + ",").IndexOf("," + week.ToString() + ",") > -1)
                                {
                                    eventListEX.Add(_event);
                                }
                            }
                        }
                        #endregion

                        #region 查询月重复
                        foreach (Events _event in eventMonthList)
                        {
                            if (System.DateTime.Compare(Convert.ToDateTime(_event.TXTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && (!_event.TXENDTIME.HasValue ||
                                System.DateTime.Compare(Convert.ToDateTime(_event.TXENDTIME.ToDateString("yyyy-MM-dd")), today) >= 0))
                            {
                                if (("," + _event.TXREP + ",").IndexOf("," + day.ToString() + ",") > -1)
                                {
                                    eventListEX.Add(_event);
                                }
                            }
                        }
                        #endregion

                        #region 查询年重复

                        foreach (Events _event in eventYearList)
                        {
                            if (System.DateTime.Compare(Convert.ToDateTime(_event.TXTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && (!_event.TXENDTIME.HasValue ||
                                System.DateTime.Compare(Convert.ToDateTime(_event.TXENDTIME.ToDateString("yyyy-MM-dd")), today) >= 0))
                            {
                                // Compares month and day only, so the reminder repeats on the same
                                // date each year within its active range.
                                if (today.ToString("MM-dd") == ConvertExt.ToDateTime(_event.WHENTIME).ToString("MM-dd"))
                                {
                                    eventListEX.Add(_event);
                                }
                            }                            
                        }
                        #endregion
                    }
                    #endregion

                    // Plain events of the day: no reminder, or a reminder of `TXTYPE` "1". This
                    // keeps the repeating reminders found above from being listed twice.
                    foreach (Events _event in eventList.Where(
                       p => Convert.ToDateTime(p.WHENTIME.ToDateString("yyyy-MM-dd")) == today && ((p.ISTX == 0 || p.ISTX == null) || (p.ISTX == 1 && p.TXTYPE == "1"))
                       ).OrderBy(p => p.WHENTIME).ToList())
                    {
                        eventListEX.Add(_event);
                    }

                    // A global "SJ" list, not the owner's, used only as a fallback for titles.
                    List<Dic> dicList = _DicBIZ.FetchDicList("SJ");

                    int rowIndex = 0;
                    foreach (Events _event in eventListEX)
                    {

                        EventCldCellData eventCldCellData = new EventCldCellData();
                        eventCldCellData.GUID = _event.EVEGUID;
                        eventCldCellData.TITLE = _event.CONTENT2;
                        // The title falls back in turn from `CONTENT2` to the small-type name and
                        // then to the big-type name, matched by `DICCODE` alone.
                        if (string.IsNullOrEmpty(eventCldCellData.TITLE))
                        {
                            Dic dic = dicList.FirstOrDefault(p => p.DICCODE == _event.SMALLTYPE);
                            if (dic != null)
                            {
                                eventCldCellData.TITLE = dic.DICNAME;
                            }
                        }
                        if (string.IsNullOrEmpty(eventCldCellData.TITLE))
                        {
                            Dic dic = dicList.FirstOrDefault(p => p.DICCODE == _event.BIGTYPE);
                            if (dic != null)
                            {
                                eventCldCellData.TITLE = dic.DICNAME;
                            }
                        }
                        eventCldCellData.STAR = ConvertExt.ToInt(_event.STAR);
                        eventCldCellData.ISTX = ConvertExt.ToInt(_event.ISTX);
                        eventCldCellData.ISSHOW = true;
                        // Row numbers start at 1 and follow the cell's order: repeats first, then
                        // plain events.
                        eventCldCellData.ROWINDEX = rowIndex + 1;
                        eventCldCell.eventCldCellDataList.Add(eventCldCellData);
                        rowIndex++;

                    }

                    result.Data.Add(eventCldCell);

                }
                result.Success = true;
            }
            catch (Exception ee)
            {
                result.Success = false;
                result.ErrorString = ee.ToString();
            }
            // Calendar data uses a date-only format, "yyyy-MM-dd".
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd"));
        }
        #endregion
    }
}
