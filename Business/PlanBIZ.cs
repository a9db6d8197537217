/*
 * Serves plan records over HTTP for the signed-in user: handler methods read request parameters
 * from HttpContext, query or change the Plan table through the shared _Callano_DbContext, and
 * write a Result object back as JSON through HttpHelper.ResponseJsonWrite. Most single-plan
 * operations compare the plan's USERID with SessionBIZ.FetchCurrUser().ID, and the list, calendar,
 * export and label queries append a userid condition, so these calls need a current user in the
 * session. Deleting is a status change to "-100" rather than a row removal, and the list,
 * calendar, export and label queries leave that status out. A plan can belong to a group through
 * PID and to a label plan through PPLANGUID; the detail and list views replace PLANTYPE with the
 * label's PLANNAME. Excel export writes columns under Chinese header names, and the import reads
 * the same header names back, except for the label column.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Dornelor;
using Fdb.Common;
using System.Linq;
using Model;

namespace Business
{
    /// <summary>
    /// 计划业务逻辑
    /// </summary>
    public class PlanBIZ
    {
        /// <summary>
        /// 数据库上下文
        /// </summary>
        public Model.Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        /// <summary>
        /// 字典
        /// </summary>
        public DicBIZ _DicBIZ = new DicBIZ();
        /// <summary>
        /// 文档
        /// </summary>
        public DocBIZ _DocBIZ = new DocBIZ();
        /// <summary>
        /// 系统参数
        /// </summary>
        public SettingBIZ SettingBIZ = new SettingBIZ();
        /// <summary>
        /// 分页条数
        /// </summary>
        public int _PageSize = 20;

        /// <summary>
        /// Finds a plan by PLANGUID through an example entity passed to Fetch; unlike
        /// FetchPlan(int) and FetchPlan(HttpContext) it does not compare USERID with the current
        /// user, so the plan is returned whoever owns it.
        /// </summary>
        public Model.Plan FetchPlanByGUID(string guid)
        {
            return _Callano_DbContext.Plan.Fetch(new Plan()
            {
                PLANGUID=guid
            });
        }

        /// <summary>
        /// Thin handler: runs FetchPlan(HttpContext) and writes its Result as JSON, formatting
        /// dates as "yyyy-MM-dd HH:mm".
        /// </summary>
        public void ViewPlanHND(HttpContext context)
        {
             HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchPlan(context), "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// 取得计划详细
        /// </summary>
        public Result<PlanEx> FetchPlan(HttpContext context)
        {
            // Every path returns this one Result; validation failures return early, and exceptions
            // are caught below and reported through ErrorString with Success false.
            Result<PlanEx> _Result = new Result<PlanEx>();

            // When both ID and GUID are sent, the numeric ID wins and GUID is ignored; the GUID
            // lookup only runs when ID is empty.
            string id = context.Request["ID"];
            string guid = context.Request["GUID"];

            try
            {
                // Reserve is set before any validation, so it is "0" in failure responses as well
                // as in successful ones.
                _Result.Reserve = "0";

                // Both keys missing or empty ends the call with Success false and a
                // missing-parameter message, before any database access.
                if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(guid))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "缺少参数！";
                    return _Result;
                }

                Model.Plan _Plan = new Plan();
                if (!string.IsNullOrEmpty(id))
                {
                    int planId = ConvertHelper.stringToInt(id);
                    _Plan = _Callano_DbContext.Plan.Fetch(planId);

                }
                else
                {
                    _Plan = _Callano_DbContext.Plan.Fetch(new Plan()
                    {
                        PLANGUID = guid
                    });
                }

                // A plan that exists but belongs to another user gets the same not-found message
                // as a missing plan, so the response does not reveal which case occurred.
                if (_Plan == null || _Plan.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "未找到！";
                    return _Result;
                }

                PlanEx planEx = new PlanEx(_Plan);
                // For a plan that is not itself a label (ISLABEL 0) and points to one through
                // PPLANGUID, the response's PLANTYPE becomes the label plan's PLANNAME; if the
                // label row cannot be found, PLANTYPE keeps its stored value. FetchPlanList
                // repeats this for each row.
                if (planEx.ISLABEL == 0 && !string.IsNullOrEmpty(planEx.PPLANGUID))
                {
                    Plan plan2 = _Callano_DbContext.Plan.Fetch(new Model.Plan() { PLANGUID = planEx.PPLANGUID });
                    if (plan2 != null)
                    {
                        planEx.PLANTYPE = plan2.PLANNAME;
                    }
                }
                _Result.Success = true;
                // Data is a list even though at most one plan is returned, so this endpoint shares
                // the Result<T> shape of the list endpoints.
                _Result.Data = new List<PlanEx>();
                _Result.Data.Add(planEx);
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                // The whole exception text is placed in ErrorString and sent in the JSON response.
                _Result.ErrorString = ex.ToString();

            }
            return _Result;
        }

        /// <summary>
        /// Returns null in two cases, no row with this ID and a row owned by another user, so a
        /// caller cannot tell them apart and must treat both as not found.
        /// </summary>
        public Model.Plan FetchPlan(int id)
        {
            Model.Plan plan = _Callano_DbContext.Plan.Fetch(id);
            if (plan == null)
            {
                return null;
            }
            if (plan.USERID != SessionBIZ.FetchCurrUser().ID)
            {
                return null;
            }
            return plan;
        }

        /// <summary>
        /// Lists the distinct years of the current user's plans, newest first, taking each plan's
        /// year from STARTTIME when set and from ADDTIME otherwise (ifnull); each row maps into
        /// IKey with a constant name of '0' and the year as value.
        /// </summary>
        public void FetchPlanYear(HttpContext context)
        {
            Result<IKey> _Result = new Result<IKey>();
            try
            {

                // The user ID is placed straight into the SQL text; the list is written to the
                // response as JSON by the line after the catch block, on success and failure
                // alike.
                List<IKey> list = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Plan.FetchDataTable("select distinct '0' name,year(ifnull(starttime,addtime)) value from plan where userid=" + SessionBIZ.FetchCurrUser().ID + " order by value desc")).ToList<IKey>();
                _Result.Data = list;
                _Result.Success = true;
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(_Result));
        }

        /// <summary>
        /// Builds the paged plan list for the current user from many optional request filters. In
        /// the usual single pass it also computes status counts into OBJ2. When XIANGXIAN is "true"
        /// it runs the query four times, once per PRIORIRY_CODE 1 to 4 with ten rows each,
        /// appending all rows to one Data list and recording each pass's total in Reserve.
        /// </summary>
        public void FetchPlanList(HttpContext context)
        {

            // Data carries the PlanEx rows, OBJ2 the PlanCount totals, Data3 the label list, MSG
            // the current group name and OBJ the user's DIYCODE.
            Result<PlanEx, PlanCount> _Result = new Result<PlanEx, PlanCount>();
            _Result.Data = new List<PlanEx>();
            try
            {
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string day = context.Request["DAY"];
                string fromcld = context.Request["FROMCLD"];
                string pageindex = context.Request["PAGEINDEX"];
                string pid = context.Request["PID"];
                string xiangxian = context.Request["XIANGXIAN"];
                string showinbox = context.Request["SHOWINBOX"];
                string keyword = context.Request["KEYWORD"];
                string jhfl = context.Request["JHFL"];
                string jhzt = context.Request["JHZT"];
                string orderBy = context.Request["ORDERBY"];
                string orderType = context.Request["ORDERTYPE"];
                string memId = context.Request["MEMID"];

                // _PageSize is an instance field, so the 5 set here for SHOWINBOX, and the 10 set
                // in the four-pass mode below, stay on this PlanBIZ object after the call returns.
                _PageSize = showinbox == "true" ? 5 : _PageSize;//首页计划条数控制

                // XIANGXIAN "true" selects four passes, one per priority code; any other value,
                // including a specific code such as "2", keeps a single pass.
                int forCount = xiangxian == "true" ? 4 : 1;

                // Each pass builds a new parameter table, PagedQuery and filter entity, so
                // conditions do not carry over between priorities; only _Result and _PageSize
                // accumulate across passes.
                for (int i = 1; i <= forCount; i++)
                {
                    NHashtable p_ht = new NHashtable();


                    #region ================分页查询的对象================
                    // PAGEINDEX is parsed with Convert.ToInt32, so a non-numeric value throws, and
                    // the catch block turns it into Success false; an empty value means page 1.
                    PagedQuery _pagedQuery = new PagedQuery()
                    {
                        IdField = "ID",
                        PageSize = _PageSize,
                        PageIndex = string.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex)
                    };
                    //====================================
                    if (!string.IsNullOrEmpty(orderBy))
                    {
                        // ORDERBY codes "1" to "8" pick a column; each name ends in a space so
                        // that the direction can be appended directly.
                        switch (orderBy)
                        {
                            case "1":
                                _pagedQuery.SortClause = "PLANNAME ";
                                break;
                            case "2":
                                _pagedQuery.SortClause = "PLANSTATUS ";
                                break;
                            case "3":
                                _pagedQuery.SortClause = "STARTTIME ";
                                break;
                            case "4":
                                _pagedQuery.SortClause = "ENDTIME  ";
                                break;
                            case "5":
                                _pagedQuery.SortClause = "REALSTARTTIME  ";
                                break;
                            case "6":
                                _pagedQuery.SortClause = "REALENDTIME  ";
                                break;
                            case "7":
                                _pagedQuery.SortClause = "PLANTYPE ";
                                break;
                            case "8":
                                _pagedQuery.SortClause = "PRIORIRY_CODE ";
                                break;

                        }
                        // ORDERTYPE "0" gives descending and any other value, including none,
                        // gives ascending, and ADDTIME desc breaks ties; for example ORDERBY "3"
                        // with ORDERTYPE "0" yields "STARTTIME desc,ADDTIME desc".
                        _pagedQuery.SortClause += (orderType == "0" ? "desc" : "asc");
                        _pagedQuery.SortClause += ",ADDTIME desc";
                    }
                    else
                    {
                        // With no ORDERBY, rows sort by status ascending and then newest first.
                        _pagedQuery.SortClause = "PLANSTATUS asc,ADDTIME desc";
                    }
                    //====================================
                    _pagedQuery.WhereClause = "(PLANSTATUS<>'-100' or PLANSTATUS is null)";
                    //====================================

                    Plan entity = new Plan();
                    //====================================
                    if (!string.IsNullOrEmpty(pid))
                    {
                        // PID "-1" removes the group condition so plans of every group are listed;
                        // any other PID limits rows to that group. These values go on entity,
                        // which FetchPageList receives together with the query.
                        if (pid != "-1")
                        {
                            entity.PID = ConvertHelper.ConvertToIntWithMinValue(pid);
                        }
                    }
                    else
                    {
                        // With no PID, only top-level plans (PID 0) are listed unless FROMCLD is
                        // "1", in which case no group condition is set at all.
                        if (fromcld != "1")
                        {
                            entity.PID = 0;
                        }
                    }
                    //====================================
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // Each filter appends " and " only when the clause already holds text, so
                        // the conditions join correctly in any combination.
                        if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                        {
                            _pagedQuery.WhereClause += " and ";
                        }
                        // The keyword goes in through named parameters, wrapped in % for a
                        // substring match; for example KEYWORD "report" binds "%report%" to both
                        // @PLANNAME and @CONTENT.
                        _pagedQuery.WhereClause += "(PLANNAME like @PLANNAME or CONTENT like @CONTENT)";
                        p_ht.Add("PLANNAME", "%" + keyword + "%");
                        p_ht.Add("CONTENT", "%" + keyword + "%");
                    }
                    //====================================
                    if (!string.IsNullOrEmpty(jhfl))
                    {
                        if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                        {
                            _pagedQuery.WhereClause += " and ";
                        }
                        // JHFL limits rows to plans linked to one label by its GUID, the same
                        // value FetchLabelCategoryList returns as Code.
                        _pagedQuery.WhereClause += "PPLANGUID = @PPLANGUID";
                        p_ht.Add("PPLANGUID", jhfl);
                    }
                    //====================================
                    if (!string.IsNullOrEmpty(jhzt) && !"0".Equals(jhzt))
                    {
                        // JHZT "4" sets no status condition; it replaces YEAR, MONTH and DAY with
                        // today's date so the to-do date window below applies to today. Empty or
                        // "0" means any status, and other values require an exact PLANSTATUS
                        // match.
                        if ("4" == jhzt)
                        {
                            year = DateTime.Now.Year + "";
                            month = DateTime.Now.Month + "";
                            day = DateTime.Now.Day + "";
                        }
                        else
                        {
                            entity.PLANSTATUS = jhzt;
                        }
                    }

                    string todoWhere = string.Empty;
                    // With DAY set, the day filter is the to-do window from BuildTodoWhere; YEAR
                    // and MONTH must then also be numeric, because Convert.ToInt32 turns a missing
                    // value into 0 and the DateTime constructor throws for year or month 0.
                    if (!string.IsNullOrEmpty(day))
                    {
                        string dateStr = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day)).ToDateString("yyyy-MM-dd");
                        todoWhere = BuildTodoWhere(dateStr);
                    }
                    else
                    {
                        // Without DAY, YEAR and MONTH filter on ADDTIME, not on the plan dates,
                        // and each applies alone, so MONTH without YEAR matches that month in
                        // every year.
                        if (!string.IsNullOrEmpty(year))
                        {
                            if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                            {
                                _pagedQuery.WhereClause += " and ";
                            }
                            _pagedQuery.WhereClause += "year(ADDTIME)=" + Convert.ToInt32(year);
                        }
                        if (!string.IsNullOrEmpty(month))
                        {
                            if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                            {
                                _pagedQuery.WhereClause += " and ";
                            }
                            _pagedQuery.WhereClause += "month(ADDTIME)=" + Convert.ToInt32(month);
                        }
                    }
                    // In a single pass a non-empty XIANGXIAN other than "true" becomes an exact
                    // priority filter; in the four-pass mode the pass number i is the priority and
                    // the page size becomes 10.
                    if (forCount != 4)
                    {
                        if (!string.IsNullOrEmpty(xiangxian))
                        {
                            entity.PRIORIRY_CODE = xiangxian;//1 2 3 4 
                        }
                    }
                    else
                    {
                        entity.PRIORIRY_CODE = i.ToString();
                        _PageSize = 10;
                        _pagedQuery.PageSize = _PageSize;
                    }
                    //====================================
                    if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                    {
                        _pagedQuery.WhereClause += " and ";
                    }
                    // The ownership condition is always added, so whatever else the request sends,
                    // only the current user's plans can match.
                    _pagedQuery.WhereClause += " userid=" + SessionBIZ.FetchCurrUser().ID.ToInt();

                    // The snapshot is taken before the to-do date window is appended, so the
                    // counts below ignore DAY and JHZT "4" but keep the keyword, label, year,
                    // month, status-exclusion and user conditions; filters held on entity (PID,
                    // PLANSTATUS, PRIORIRY_CODE) are not in this string and do not affect the
                    // counts either.
                    string currentWhereClause = _pagedQuery.WhereClause;
                    if (!string.IsNullOrEmpty(todoWhere))
                    {
                        if (!string.IsNullOrEmpty(_pagedQuery.WhereClause))
                        {
                            _pagedQuery.WhereClause += " and ";
                        }
                        _pagedQuery.WhereClause += todoWhere;
                    }

                    // Counts are computed only in the single-pass mode; the four-pass mode leaves
                    // OBJ2 unset.
                    if (forCount == 1)
                    {
                        PlanCount plancount = FetchCount(currentWhereClause, p_ht);
                        _Result.OBJ2 = plancount;
                    }

                    // The same parameter table serves FetchCount above and the paged query, so
                    // both bind @PLANNAME, @CONTENT and @PPLANGUID from it.
                    _pagedQuery.ParamList = p_ht;

                    #endregion
                    // Every row becomes a PlanEx with the label-name substitution described in
                    // FetchPlan, which costs one extra query per row that has a label.
                    foreach (Plan plan in _Callano_DbContext.Plan.FetchPageList(entity, _pagedQuery))
                    {

                        PlanEx planEx = new PlanEx(plan);
                        if (planEx.ISLABEL == 0 && !string.IsNullOrEmpty(planEx.PPLANGUID))
                        {
                            Plan plan2 = _Callano_DbContext.Plan.Fetch(new Model.Plan() { PLANGUID = planEx.PPLANGUID });
                            if (plan2 != null)
                            {
                                planEx.PLANTYPE = plan2.PLANNAME;
                            }
                        }
                        _Result.Data.Add(planEx);

                    }
                    _Result.Success = true;
                    // Total is overwritten on every pass while Reserve keeps each pass's total in
                    // order; for example passes counting 3, 0, 7 and 2 rows give Reserve "3,0,7,2"
                    // and Total 2.
                    _Result.Total = _Callano_DbContext.Plan.FetchCount(_pagedQuery);

                    if (!string.IsNullOrEmpty(_Result.Reserve))
                    {
                        _Result.Reserve += ",";
                    }
                    _Result.Reserve += _Result.Total;
                    // PageSize reports the size that the last pass used: 20 by default, 5 for
                    // SHOWINBOX, or 10 in the four-pass mode.
                    _Result.PageSize = _PageSize;
                    _Result.OBJ = SessionBIZ.FetchCurrUser().DIYCODE;

                    // The label list does not depend on the pass, so each pass loads the same list
                    // again and overwrites Data3.
                    _Result.Data3 = FetchLabelCategoryList();
                    // Only a positive PID filter reaches this branch, and the group's name goes
                    // into MSG; a null PID compares as false. entity is replaced here, and the
                    // next pass creates a fresh one.
                    if (entity.PID > 0)
                    {

                        entity = _Callano_DbContext.Plan.Fetch(entity.PID.ToInt());
                        if (entity != null)
                        {

                            _Result.MSG = entity.PLANNAME;//当前计划组名称
                        }


                    }

                }
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(_Result, "yyyy-MM-dd HH:mm"));

        }

        /// <summary>
        /// Counts the plans matching the where clause grouped by PLANSTATUS, then sums the groups
        /// into totals; for example groups of status 1: 4, 2: 2, 3: 5 and "0": 1 give RecordCount
        /// 12, NoStartCount 4, GoingCount 2 and DoneCount 5. TodayTodoCount is selected as 0 and
        /// then replaced by a second count.
        /// </summary>
        private PlanCount FetchCount(string where, NHashtable hashtable)
        {
            // An empty clause becomes a condition that matches no row, so the grouped query still
            // has a valid where clause.
            if (string.IsNullOrEmpty(where))
            {
                where = " 1<>1 ";
            }
            string sql = " select 0 as TodayTodoCount,sum(t.plan_count) as RecordCount,";
            sql += "sum(case when t.planstatus=1 then t.plan_count else 0 end) as NoStartCount,";
            sql += "sum(case when t.planstatus=2 then t.plan_count else 0 end) as GoingCount,";
            sql += "sum(case when t.planstatus=3 then t.plan_count else 0 end) as DoneCount";
            sql += " from ";
            sql += "(SELECT PLANSTATUS as planstatus, COUNT(1) AS plan_count FROM Plan where " + where + " GROUP BY planstatus) t";

            #region 计算出个数
            // The same parameter table is passed so any @PLANNAME, @CONTENT or @PPLANGUID in the
            // where clause are bound.
            PlanCount count = this._Callano_DbContext.FetchDbLogic<PlanCount>().Fetch(sql, hashtable);
            #endregion

            #region 今日待办个数
            string todayTodoWhere = where;
            // Today's count reuses the where clause and adds BuildTodoWhere for the current date
            // with " and "; BuildTodoWhere wraps its condition in parentheses, so its ORs cannot
            // escape into the rest of the clause.
            todayTodoWhere += " and " + BuildTodoWhere(DateTime.Now.ToString("yyyy-MM-dd"));

            count.TodayTodoCount = this._Callano_DbContext.FetchBaseDbLogic().FetchCount("select count(1) from plan where " + todayTodoWhere, hashtable);
            #endregion

            return count;
        }

        /// <summary>
        /// Returns a parenthesised SQL condition that is true when dateStr, in "yyyy-MM-dd" form,
        /// falls inside a plan's date window. With start and end both set, start ≤ date ≤ end; with
        /// only a start, start ≤ date; with only an end, end ≥ date; with neither, the plan never
        /// matches. DATE_FORMAT followed by STR_TO_DATE drops the time of day, so a plan starting
        /// at 15:00 on day 3 and ending at 09:00 on day 5 still matches day 5.
        /// </summary>
        private string BuildTodoWhere(string dateStr)
        {
            string todoWhere = "(";
            todoWhere += "STARTTIME is not null and ENDTIME is not null";
            todoWhere += " and ";
            // Because AND binds tighter than OR in SQL, each of the three branches is one complete
            // case; the outer parentheses added later keep the whole condition together when a
            // caller joins it with " and ".
            todoWhere += "STR_TO_DATE(DATE_FORMAT(STARTTIME,'%Y-%m-%d'),'%Y-%m-%d')<=STR_TO_DATE('" + dateStr + "','%Y-%m-%d')";
            todoWhere += " and ";
            todoWhere += "STR_TO_DATE(DATE_FORMAT(ENDTIME,'%Y-%m-%d'),'%Y-%m-%d')>=STR_TO_DATE('" + dateStr + "','%Y-%m-%d')";

            todoWhere += " or ";

            todoWhere += "STARTTIME is not null and ENDTIME is null and STR_TO_DATE(DATE_FORMAT(STARTTIME,'%Y-%m-%d'),'%Y-%m-%d')<=STR_TO_DATE('" + dateStr + "','%Y-%m-%d')";

            todoWhere += " or ";

            todoWhere += "STARTTIME is null and ENDTIME is not null and STR_TO_DATE(DATE_FORMAT(ENDTIME,'%Y-%m-%d'),'%Y-%m-%d')>=STR_TO_DATE('" + dateStr + "','%Y-%m-%d')";

            todoWhere += ")";

            return todoWhere;
        }

        /// <summary>
        /// Thin handler: runs AddPlan and writes its Result as JSON.
        /// </summary>
        public void AddPlanHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddPlan(context)));
        }

        /// <summary>
        /// 增加计划;
        /// </summary>
        public Result<int> AddPlan(HttpContext context)
        {
            // Insert or update keyed by GUID: with no GUID a new one is generated and the plan is
            // inserted; an existing GUID owned by the current user updates that plan; an unknown
            // GUID is rejected unless READLOCAL is sent, in which case a new plan is inserted
            // under the supplied GUID.
            Result<int> _Result = new Result<int>();

            try
            {
                string guid = context.Request["GUID"];
                string jhmc = context.Request["JHMC"];
                string sftx = context.Request["SFTX"];
                string star = context.Request["STAR"];
                string islabel = context.Request["ISLABEL"];
                string jhkssj = context.Request["JHKSSJ"];
                string jhjssj = context.Request["JHJSSJ"];
                string sjkssj = context.Request["SJKSSJ"];
                string sjjssj = context.Request["SJJSSJ"];
                string plantype = context.Request["PLANTYPE"];
                string yxj = context.Request["YXJ"];
                string jhzt = context.Request["JHZT"];
                string sjgs = context.Request["SJGS"];
                string zxr = context.Request["ZXR"];
                string cyr = context.Request["CYR"];
                string content = context.Request["CONTENT"];
                string bclocal = context.Request["READLOCAL"];
                string affixguid = context.Request["AFFIXGUID"];

                // A plan name (JHMC) is the only required field; it is checked before any database
                // access.
                if (string.IsNullOrEmpty(jhmc))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "请输入计划名称!";
                    return _Result;
                }

                Model.Plan entity = new Plan();

                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                }
                else
                {
                    entity = _Callano_DbContext.Plan.Fetch(new Plan()
                    {
                        PLANGUID = guid
                    });

                    if (entity == null)
                    {
                        // Any non-empty READLOCAL allows creating a plan under an unknown GUID,
                        // while the content replacement further down needs READLOCAL to be exactly
                        // "TRUE".
                        if (string.IsNullOrEmpty(bclocal))
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "无此GUID!";
                            return _Result;
                        }
                        else
                        {
                            entity = new Plan();
                        }
                    }
                    else if (entity.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        _Result.Success = false;
                        _Result.ErrorString = "无此GUID!";
                        return _Result;
                    }
                }

                // A newly created Plan has no PID, so new plans land at top level with PID 0.
                entity.PID = entity.PID ?? 0; //修改时保留所属计划组
                entity.PLANNAME = jhmc;
                // Only the exact lowercase "true" sets the flag; any other value, including a
                // missing one, stores 0, on updates too.
                entity.ISTX = sftx == "true" ? 1 : 0;
                entity.STAR = star == "true" ? 1 : 0;
                entity.ISLABEL = islabel.ToInt();
                entity.PRIORIRY_CODE = yxj;
                // The label link is only rewritten for non-label plans, where an empty PLANTYPE
                // clears it; a label plan keeps whatever PPLANGUID it had.
                if (entity.ISLABEL == 0)
                {
                    if (!string.IsNullOrEmpty(plantype))
                    {
                        entity.PPLANGUID = plantype;
                    }
                    else
                    {
                        entity.PPLANGUID = string.Empty;
                    }
                }
                // The status is rewritten on every save, so an update sent without JHZT resets the
                // plan to "1".
                if (!string.IsNullOrEmpty(jhzt))
                {
                    entity.PLANSTATUS = jhzt;
                }
                else
                {
                    entity.PLANSTATUS = "1";//未开始
                }
                // Each of the four dates is replaced on every save: a value is parsed by
                // ConvertHelper.stringToDateTime, and an empty one stores DateTime.MinValue, so an
                // update without a date overwrites the stored value.
                if (!string.IsNullOrEmpty(jhkssj))
                {
                    entity.STARTTIME = ConvertHelper.stringToDateTime(jhkssj);
                }
                else
                {
                    entity.STARTTIME = DateTime.MinValue;
                }
                if (!string.IsNullOrEmpty(jhjssj))
                {
                    entity.ENDTIME = ConvertHelper.stringToDateTime(jhjssj);
                }
                else
                {
                    entity.ENDTIME = DateTime.MinValue;
                }
                if (!string.IsNullOrEmpty(sjkssj))
                {
                    entity.REALSTARTTIME = ConvertHelper.stringToDateTime(sjkssj);
                }
                else
                {
                    entity.REALSTARTTIME = DateTime.MinValue;
                }
                if (!string.IsNullOrEmpty(sjjssj))
                {
                    entity.REALENDTIME = ConvertHelper.stringToDateTime(sjjssj);
                }
                else
                {
                    entity.REALENDTIME = DateTime.MinValue;
                }
                // WORKTIME is the one field left as it was when its parameter (SJGS) is missing.
                if (!string.IsNullOrEmpty(sjgs))
                {
                    entity.WORKTIME = ConvertHelper.stringToInt(sjgs);
                }

                // PLANTYPE stores the raw PLANTYPE parameter, which for non-label plans is the
                // same label GUID as PPLANGUID; the views then show the label's name instead.
                entity.PLANTYPE = plantype;

                #region 本地保存
                // With READLOCAL exactly "TRUE", the content comes from the RequestData row whose
                // RequestId equals the plan GUID; if there is no such row, the CONTENT parameter
                // is used.
                if (!string.IsNullOrEmpty(bclocal) && "TRUE".Equals(bclocal))
                {
                    RequestData rData = this._Callano_DbContext.RequestData.Fetch(new RequestData()
                    {
                        RequestId = guid
                    });
                    if (null != rData)
                    {
                        content = rData.RequestContent;
                    }
                }
                #endregion
                // Both content sources are URL-decoded, and CONTENT2 holds the plain text from
                // BaseHelper.GetHtmlText, which the Excel export reads as its content column.
                content = HttpUtility.UrlDecode(content);//解码
                entity.CONTENT = content;
                entity.CONTENT2 = content == null ? null : BaseHelper.GetHtmlText(content);
                entity.EDITTIME = DateTime.Now;
                Fdb.Common.ExecuteResult executeResult = new Fdb.Common.ExecuteResult();
                // A plan fetched above has a positive ID and is updated; the new entity created
                // for a missing or unknown GUID has none and is inserted.
                if (entity.ID > 0)
                {

                    executeResult = _Callano_DbContext.Plan.Update(entity);
                }
                else
                {
                    // GUID, owner, attachment GUID and ADDTIME are set only on insert, so an
                    // update never changes who owns a plan or its GUID.
                    entity.AFFIXGUID = affixguid;
                    entity.PLANGUID = guid;
                    entity.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    entity.ADDTIME = DateTime.Now;
                    executeResult = _Callano_DbContext.Plan.Insert(entity);
                    if (executeResult.Success)
                    {
                        // The generated key is copied back so entity reflects the stored row.
                        entity.ID = executeResult.ID;
                    }
                }

                if (executeResult.Success)
                {
                    // On success Data2 carries the plan GUID, including one generated in this
                    // call, so the caller learns which record was written.
                    _Result.Data2 = new List<string>();
                    _Result.Data2.Add(entity.PLANGUID);
                }
                _Result.Success = executeResult.Success;
                // ResultString is copied on success and on failure alike.
                _Result.ErrorString = executeResult.ResultString;
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            return _Result;
        }

        /// <summary>
        /// Thin handler: runs DelPlan and writes its Result as JSON.
        /// </summary>
        public void DelPlanHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelPlan(context)));
        }

        /// <summary>
        /// Marks a plan deleted: the ID parameter is matched against PLANGUID, not the numeric ID,
        /// ownership is checked, and the row stays in the table with PLANSTATUS "-100".
        /// </summary>
        public Result DelPlan(HttpContext context)
        {
            Result _Result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (string.IsNullOrEmpty(id))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "缺少参数！";
                    return _Result;
                }

                Model.Plan entity = _Callano_DbContext.Plan.Fetch(new Plan()
                {
                    PLANGUID = id
                });

                if (entity == null)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "未找到！";
                    return _Result;
                }

                if (entity.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "未找到！";
                    return _Result;
                }

                Fdb.Common.ExecuteResult executeResult = new Fdb.Common.ExecuteResult();

                // "-100" is the status that the list, count, calendar, to-do, export and label
                // queries in this class leave out.
                entity.PLANSTATUS = "-100";
                entity.EDITTIME = DateTime.Now;
                executeResult = _Callano_DbContext.Plan.Update(entity);

                _Result.Success = executeResult.Success;
                _Result.ErrorString = executeResult.ResultString;
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            return _Result;
        }

        /// <summary>
        /// Thin handler: runs SetPlanStatus and writes its Result as JSON.
        /// </summary>
        public void SetPlanStatusHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(SetPlanStatus(context)));
        }

        /// <summary>
        /// Changes only the status of a plan found by numeric ID; the request keys are lowercase
        /// "id" and "status", unlike the uppercase keys used elsewhere.
        /// </summary>
        public Result SetPlanStatus(HttpContext context)
        {
            Result _Result = new Result();

            try
            {
                string id = context.Request["id"];
                string status = context.Request["status"];

                if (string.IsNullOrEmpty(id))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "无id";
                    return _Result;
                }
                if (string.IsNullOrEmpty(status))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "无status";
                    return _Result;
                }
                // Only "0" to "3" are accepted, so this call cannot apply the deleted status
                // "-100" or other codes.
                if (!status.Equals("0") && !status.Equals("1") && !status.Equals("2") && !status.Equals("3"))
                {
                    _Result.Success = false;
                    _Result.ErrorString = "status不在枚举中";
                    return _Result;
                }

                int planId = ConvertHelper.ConvertToIntWithMinValue(id);

                Model.Plan entity = _Callano_DbContext.Plan.Fetch(planId);
                if (entity == null)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "无该计划。ID=" + id;
                    return _Result;
                }

                // Another user's plan gets a not-found message.
                if (entity.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "未找到！";
                    return _Result;
                }

                entity.PLANSTATUS = status;
                entity.EDITTIME = DateTime.Now;

                Fdb.Common.ExecuteResult executeResult = _Callano_DbContext.Plan.Update(entity);
                _Result.Success = executeResult.Success;
                _Result.ErrorString = executeResult.ResultString;
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            return _Result;
        }

        /// <summary>
        /// Import where the file arrives with this request: passing null makes ImportPlan upload it
        /// through _DocBIZ.Upload first.
        /// </summary>
        public void ImportPlanHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportPlan(context, null)));
        }

        /// <summary>
        /// Import for a file already received by _DocBIZ.UploadOK; when no URL comes back, nothing
        /// is written to the response.
        /// </summary>
        public void UploadPlanOKHND(HttpContext context)
        {
            FileURL fileURL = _DocBIZ.UploadOK(context);
            if (!string.IsNullOrEmpty(fileURL.url))
            {
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportPlan(context, fileURL)));
            }
        }

        /// <summary>
        /// Imports plans from an Excel sheet in two phases: every data row is first checked and
        /// converted into a list, stopping at the first bad row with its number; only when all rows
        /// pass are they inserted. The insert loop returns on the first failing insert without
        /// undoing the rows inserted before it.
        /// </summary>
        public Result ImportPlan(HttpContext context, FileURL fileURL)
        {
            Result _Result = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = _DocBIZ.Upload(context);
                }

                // Every imported plan goes into the group given by "pid", or top level when it is
                // empty; a non-numeric value throws and is reported through the outer catch.
                string pid = context.Request["pid"]; //所属计划组

                int pid2 = 0;
                if (!string.IsNullOrEmpty(pid))
                {
                    pid2 = Convert.ToInt32(pid);
                }

                // The file URL is site-relative and mapped to a physical path with "~"; the using
                // block disposes the ExcelHelper on every return path.
                using (ExcelHelper excelHelper = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    List<Plan> list = new List<Plan>();
                    System.Data.DataTable taskTable = excelHelper.ExcelToDataTable(string.Empty, true);

                    // num counts data rows from 1 and is quoted in each error message, so the
                    // third data row reports row 3.
                    int num = 1;
                    foreach (System.Data.DataRow dataRow in taskTable.Rows)
                    {
                        Plan task = new Plan();

                        task.PLANGUID = Guid.NewGuid().ToString();
                        // Columns are read by header name; a sheet without one of these columns
                        // makes the DataRow indexer throw ArgumentException, which the outer catch
                        // reports.
                        task.PLANNAME = dataRow["计划名称"].ToString();
                        string jhzt = dataRow["状态"].ToString();
                        string youxianji = dataRow["优先级"].ToString();
                        string jhkssj = dataRow["开始时间"].ToString();
                        string jhjssj = dataRow["结束时间"].ToString();
                        task.CONTENT = dataRow["内容"].ToString();
                        task.CONTENT2 = BaseHelper.GetHtmlText(task.CONTENT);
                        if (string.IsNullOrEmpty(task.PLANNAME))
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行计划名称为空！";
                            return _Result;
                        }
                        // Status text is translated through the "JHZT" dictionary; text with no
                        // entry yields null and rejects the whole file.
                        task.PLANSTATUS = this._DicBIZ.FetchDicVal("JHZT", jhzt);
                        if (task.PLANSTATUS == null)
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行未匹配到计划状态文本！";
                            return _Result;
                        }
                        // Priority text must match one of four exact phrases, which map to codes 1
                        // to 4; any other text rejects the file.
                        switch (youxianji)
                        {
                            case "重要又紧急":
                                task.PRIORIRY_CODE = "1";
                                break;
                            case "重要但不紧急":
                                task.PRIORIRY_CODE = "2";
                                break;
                            case "不紧急也不重要":
                                task.PRIORIRY_CODE = "3";
                                break;
                            case "紧急但不重要":
                                task.PRIORIRY_CODE = "4";
                                break;
                            default:
                                _Result.Success = false;
                                _Result.ErrorString = "第" + num + "行未匹配到优先级文本！";
                                return _Result;
                        }
                        // Both times are required; each is parsed with Convert.ToDateTime under
                        // the server's current culture, and any parse failure becomes a per-row
                        // format error.
                        if (string.IsNullOrEmpty(jhkssj))
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行开始时间为空！";
                            return _Result;
                        }
                        if (string.IsNullOrEmpty(jhjssj))
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行结束时间为空！";
                            return _Result;
                        }
                        try
                        {
                            task.STARTTIME = Convert.ToDateTime(jhkssj);
                        }
                        catch
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行开始时间格式不对！";
                            return _Result;
                        }
                        try
                        {
                            task.ENDTIME = Convert.ToDateTime(jhjssj);
                        }
                        catch
                        {
                            _Result.Success = false;
                            _Result.ErrorString = "第" + num + "行结束时间格式不对！";
                            return _Result;
                        }

                        list.Add(task);

                        num++;
                    }

                    num = 0;
                    foreach (Model.Plan plan in list)
                    {
                        // Group, timestamps and owner are set only at insert time, after every row
                        // has passed validation.
                        plan.PID = pid2;
                        plan.ADDTIME = DateTime.Now;
                        plan.EDITTIME = DateTime.Now;
                        plan.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();

                        Fdb.Common.ExecuteResult executeResult = _Callano_DbContext.Plan.Insert(plan);
                        if (!executeResult.Success)
                        {
                            _Result.Success = false;
                            _Result.ErrorString = executeResult.ResultString;
                            return _Result;
                        }
                    }
                    _Result.Success = true;
                    return _Result;
                }
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
                return _Result;
            }

        }

        /// <summary>
        /// Exports the current user's plans that are not deleted to an .xlsx file under
        /// ~/Affix/file/ and sends it with HttpHelper.DownLoadFile; any exception is written to the
        /// response as plain text instead.
        /// </summary>
        public void PlanExportHND(HttpContext context)
        {
            try
            {
                // The name carries a timestamp to the second, so two exports in the same second
                // use the same file name.
                string fileName = "计划导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                string fullFileName = context.Server.MapPath("~/Affix/file/") + fileName;

                ExcelHelper _ExcelHelper = new ExcelHelper(fullFileName);

                string where = string.Empty;

                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string pid = context.Request["pid"]; //所属计划组

                int pid2 = 0;
                if (!string.IsNullOrEmpty(pid))
                {
                    pid2 = Convert.ToInt32(pid);
                }

                // Filters use ADDTIME; MONTH applies only together with YEAR, and pid applies only
                // when positive.
                if (!string.IsNullOrEmpty(year))
                {
                    where = "year(t1.addtime)=" + Convert.ToInt32(year);
                    if (!string.IsNullOrEmpty(month))
                    {
                        where += " and ";
                        where += "month(t1.addtime)=" + Convert.ToInt32(month);
                    }
                }
                if (pid2 > 0)
                {
                    if (!string.IsNullOrEmpty(where))
                    {
                        where += " and ";
                    }
                    where += "t1.pid=" + pid2;
                }
                if (!string.IsNullOrEmpty(where))
                {
                    where += " and ";
                }
                where += "t1.userid=" + SessionBIZ.FetchCurrUser().ID + " and (t1.PLANSTATUS<>'-100' or t1.PLANSTATUS is null)";

                // The status and priority columns come from the SQL function fetchdic, called with
                // the user ID, the stored code and a dictionary key; the label column is the
                // linked label plan's name, dates drop seconds, and the content is the plain-text
                // CONTENT2. The Chinese aliases become the sheet's headers, which ImportPlan reads
                // back by name.
                string cmdText = "select t1.planname as 计划名称,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",t1.PLANSTATUS,'JHZT') as 状态,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",t1.PRIORIRY_CODE,'JHYXJ') as 优先级,(select t2.planname from plan t2 where t2.PLANGUID = t1.PPLANGUID and t1.PPLANGUID is not null and t1.PPLANGUID <> '') as 标签,date_format(t1.starttime, '%Y-%m-%d %H:%i') as 开始时间,date_format(t1.endtime, '%Y-%m-%d %H:%i') as 结束时间,t1.content2 as 内容 from plan t1 where " + where + " order by t1.id desc";
                System.Data.DataTable dataTable = this._Callano_DbContext.Plan.FetchDataTable(cmdText);
                // The download is sent only when DataTableToExcel returns a positive value;
                // otherwise the response gets no content.
                if (_ExcelHelper.DataTableToExcel(dataTable, "计划", true) > 0)
                {
                    HttpHelper.DownLoadFile(fileName, fullFileName);
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("对不起，导出异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a month calendar: it loads the current user's plans whose start or end date falls
        /// in the month, then produces one cell per day listing the plans whose window covers that
        /// day, and gives each plan a ROWINDEX so that a plan spanning several days stays on the
        /// same row from one day to the next.
        /// </summary>
        public void FetchPlanCld(HttpContext context)
        {
            Result<PlanCldCell> _Result = new Result<PlanCldCell>();
            _Result.Data = new List<PlanCldCell>();
            try
            {
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string pid = context.Request["PID"];
                string keyword = context.Request["KEYWORD"];

                string p_where = string.Empty;

                #region 准备数据
                int nowYear = DateTime.Now.Year;
                int nowMonth = DateTime.Now.Month;
                if (!string.IsNullOrEmpty(year))
                {
                    nowYear = Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    nowMonth = Convert.ToInt32(month);
                }

                // Missing YEAR or MONTH defaults to the current one; AddMonths moves December into
                // January of the next year, so the half-open range [firstDay, nextFirstDay) always
                // covers exactly one month.
                DateTime date = new DateTime(nowYear, nowMonth, 1);
                string firstDay = date.ToDateString("yyyy-MM-dd");
                string nextFirstDay = date.AddMonths(1).ToDateString("yyyy-MM-01");

                // A plan is loaded when its start date or its end date lies inside the month;
                // times are removed before comparing.
                p_where += "((STR_TO_DATE(DATE_FORMAT(STARTTIME,'%Y-%m-%d'),'%Y-%m-%d')>=STR_TO_DATE('" + firstDay + "','%Y-%m-%d') and STR_TO_DATE(DATE_FORMAT(STARTTIME,'%Y-%m-%d'),'%Y-%m-%d')<STR_TO_DATE('" + nextFirstDay + "','%Y-%m-%d'))";

                p_where += " or (STR_TO_DATE(DATE_FORMAT(ENDTIME,'%Y-%m-%d'),'%Y-%m-%d')>=STR_TO_DATE('" + firstDay + "','%Y-%m-%d') and STR_TO_DATE(DATE_FORMAT(ENDTIME,'%Y-%m-%d'),'%Y-%m-%d')<STR_TO_DATE('" + nextFirstDay + "','%Y-%m-%d')))";

                // With no PID only top-level plans (PID 0) appear; unlike FetchPlanList there is
                // no "-1" option for all groups.
                if (string.IsNullOrEmpty(pid))
                {
                    pid = "0";
                }
                p_where += " and PID=" + Convert.ToInt32(pid);
                p_where += " and (PLANSTATUS<>'-100' or PLANSTATUS is null) and PLANSTATUS<>4";

                NHashtable p_ht = new NHashtable();

                // The keyword binds through parameters, as in FetchPlanList.
                if (!string.IsNullOrEmpty(keyword))
                {
                    p_where += " and (PLANNAME like @PLANNAME or CONTENT like @CONTENT)";

                    p_ht.Add("PLANNAME", "%" + keyword + "%");
                    p_ht.Add("CONTENT", "%" + keyword + "%");
                }
                // 删除的数据不显示，状态为4的也不需要

                var list = this._Callano_DbContext.Plan.FetchList("select * from Plan p where " + p_where + " and userid=" + SessionBIZ.FetchCurrUser().ID, p_ht);

                // 处理 STARTTIME ENDTIME
                foreach (Plan plan in list)
                {
                    // For status "2" plans, a missing start or end, detected by ToDateString
                    // giving an empty string, is filled with the current time, but only in memory
                    // for this response; nothing is saved.
                    if (plan.PLANSTATUS == "2")
                    {
                        //已下发
                        if (string.IsNullOrEmpty(plan.STARTTIME.ToDateString("yyyy-MM-dd")))
                        {
                            plan.STARTTIME = DateTime.Now;
                        }
                        if (string.IsNullOrEmpty(plan.ENDTIME.ToDateString("yyyy-MM-dd")))
                        {
                            plan.ENDTIME = DateTime.Now;
                        }
                    }
                }
                #endregion

                #region 数据排列
                // 读取日历右侧日期控件，每次需要显示的行的个数
                int dayCount = DateTime.DaysInMonth(nowYear, nowMonth);
                // One cell is built per day, so Data[i - 1] always belongs to day i, and the row
                // lookup below depends on that.
                for (int i = 1; i <= dayCount; i++)
                {
                    // 计算每个cell里面包含的数据

                    #region 准备数据
                    DateTime today = new DateTime(nowYear, nowMonth, i);
                    PlanCldCell planCldCell = new PlanCldCell();
                    #endregion

                    #region 准备数据（同一天）
                    // A plan belongs to day i when its start date is on or before that day and its
                    // end date, or its start date when ENDTIME is null, is on or after it; entries
                    // are ordered by STARTTIME.
                    List<Plan> sameDayList = list
                        .Where(p =>
                        (!string.IsNullOrEmpty(p.STARTTIME.ToDateString("yyyy-MM-dd")) && (DateTime.Compare(DateTime.Parse(p.STARTTIME.ToDateString("yyyy-MM-dd")), today) <= 0) && !string.IsNullOrEmpty(p.ENDTIME.ToDateString("yyyy-MM-dd")) && (DateTime.Compare(DateTime.Parse((!p.ENDTIME.HasValue ? p.STARTTIME : p.ENDTIME).ToDateString("yyyy-MM-dd")), today) >= 0)))
                        .OrderBy(p => p.STARTTIME)
                        .ToList();
                    foreach (Plan plan in sameDayList)
                    {
                        PlanCldCellData planCldCellData = new PlanCldCellData();
                        planCldCellData.ID = plan.ID.ToInt();
                        planCldCellData.GUID = plan.PLANGUID;
                        planCldCellData.PLANNAME = plan.PLANNAME;
                        planCldCellData.STATUS = plan.PLANSTATUS.ToInt();
                        // ROWINDEX 0 marks an entry that has not been given a row yet.
                        planCldCellData.ISSHOW = false;
                        planCldCellData.ROWINDEX = 0;
                        planCldCell.planCldCellDataList.Add(planCldCellData);
                    }

                    #endregion

                    #region 数据排列
                    int num = 0;
                    // On the first day every entry gets rows 1, 2, 3 and so on in start-time order
                    // and is shown.
                    if (i == 1)
                    {
                        foreach (var item in planCldCell.planCldCellDataList)
                        {
                            item.ISSHOW = true;
                            item.ROWINDEX = num + 1;//匹配ul的ID
                            num++;
                        }
                    }
                    else
                    {
                        // On later days a plan that was also in the previous day's cell keeps that
                        // row, with ISSHOW false to mark a continuation, and num becomes the row
                        // of the last such plan in list order; the second loop then gives the
                        // remaining plans the rows after num. For example, if day 1 has A in row 1
                        // and B in row 2, and day 2 has B and a new C, then B keeps row 2 hidden
                        // and C gets row 3 shown.
                        PlanCldCell lastPlanCldCell = _Result.Data[i - 2];
                        foreach (var item in planCldCell.planCldCellDataList)
                        {
                            PlanCldCellData lastView = lastPlanCldCell.planCldCellDataList.FirstOrDefault(p => p.ID == item.ID);//判断上个对象内是否包含ID相同
                            // A plan whose previous row was above 5 does not keep it; it is
                            // treated as new for this day and gets a fresh, shown row.
                            if (lastView != null && lastView.ROWINDEX <= 5)//ROWINDEX不能超过五条
                            {
                                item.ROWINDEX = lastView.ROWINDEX;

                                item.ISSHOW = false;
                                num = item.ROWINDEX;
                            }
                        }
                        foreach (var item in planCldCell.planCldCellDataList)
                        {
                            if (item.ROWINDEX == 0)
                            {
                                item.ROWINDEX = num + 1;
                                item.ISSHOW = true;
                                num++;
                            }
                        }

                    }
                    #endregion

                    // The cell is added only after its rows are set, so on the next day
                    // _Result.Data[i - 2] is this finished cell.
                    _Result.Data.Add(planCldCell);
                }
                #endregion
                _Result.Success = true;

            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(_Result, "yyyy-MM-dd"));
        }

        /// <summary>
        /// Returns the current user's plans active on DATE as one numbered text block; a missing or
        /// invalid DATE returns without writing any response.
        /// </summary>
        public void FetchTodayTodoHND(HttpContext context)
        {
            Result<string> _Result = new Result<string>();
            string date = context.Request["DATE"];
            if (string.IsNullOrEmpty(date))
            {
                return;
            }
            if (!ValidateHelper.IsDate(date))
            {
                return;
            }
            try
            {
                DateTime today = Convert.ToDateTime(date);

                // The SQL pre-filter keeps plans with any of the four dates in DATE's year and
                // month, leaves out plans that have child plans, and leaves out deleted plans; the
                // exact day test runs in memory afterwards.
                string p_where = "((year(STARTTIME)=" + today.Year;
                p_where += " and ";
                p_where += "month(STARTTIME)=" + today.Month + ")";
                p_where += " or ";
                p_where += "(year(ENDTIME)=" + today.Year;
                p_where += " and ";
                p_where += "month(ENDTIME)=" + today.Month + ")";
                p_where += " or ";
                p_where += "(year(REALSTARTTIME)=" + today.Year;
                p_where += " and ";
                p_where += "month(REALSTARTTIME)=" + today.Month + ")";
                p_where += " or ";
                p_where += "(year(REALENDTIME)=" + today.Year;
                p_where += " and ";
                p_where += "month(REALENDTIME)=" + today.Month + "))";
                p_where += " and not exists(select * from plan p1 where p1.pid=p.id)";
                p_where += " and (PLANSTATUS<>'-100' or PLANSTATUS is null)";

                // A plan is kept when its planned window covers the day (end falling back to
                // start), when its actual window does the same, or when any of its four dates
                // equals the day; the list is ordered by EDITTIME.
                List<Plan> lst = this._Callano_DbContext.Plan.FetchList("select * from Plan p where " + p_where + " and userid=" + SessionBIZ.FetchCurrUser().ID)
                    .Where(p => ((p.STARTTIME != null && DateTime.Compare(DateTime.Parse(p.STARTTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && DateTime.Compare(DateTime.Parse((!p.ENDTIME.HasValue ? p.STARTTIME : p.ENDTIME).ToDateString("yyyy-MM-dd")), today) >= 0) || (p.REALSTARTTIME != null && DateTime.Compare(DateTime.Parse(p.REALSTARTTIME.ToDateString("yyyy-MM-dd")), today) <= 0 && DateTime.Compare(DateTime.Parse((!p.REALENDTIME.HasValue ? p.REALSTARTTIME : p.REALENDTIME).ToDateString("yyyy-MM-dd")), today) >= 0) || (p.STARTTIME != null && DateTime.Compare(DateTime.Parse(p.STARTTIME.ToDateString("yyyy-MM-dd")), today) == 0) || (p.ENDTIME != null && DateTime.Compare(DateTime.Parse(p.ENDTIME.ToDateString("yyyy-MM-dd")), today) == 0) || (p.REALSTARTTIME != null && DateTime.Compare(DateTime.Parse(p.REALSTARTTIME.ToDateString("yyyy-MM-dd")), today) == 0) || (p.REALENDTIME != null && DateTime.Compare(DateTime.Parse(p.REALENDTIME.ToDateString("yyyy-MM-dd")), today) == 0)))
                    .OrderBy(p => p.EDITTIME)
                    .ToList();

                string message = string.Empty;

                int num = 1;
                // Top-level plans are listed first as "1.", "2." and so on; then each parent is
                // listed once with its own children numbered "1)", "2)". For example, top-level A
                // plus children C1 and C2 of group G give "1.A", "2.G", "1)C1", "2)C2" on separate
                // lines.
                foreach (Plan plan in lst.Where(p => p.PID == 0).ToList())
                {
                    message += num + ".";
                    message += plan.PLANNAME + "\n";
                    num++;
                }
                //获取计划的父
                List<Plan> parentlist = new List<Plan>();
                foreach (Plan task in lst)
                {
                    // The ID check keeps each parent from being fetched and listed more than once
                    // when several of its children are due.
                    if (task.PID > 0 && parentlist.Where(p => p.ID == task.PID.ToInt()).Count() == 0)
                    {
                        Plan parent = _Callano_DbContext.Plan.Fetch(task.PID.ToInt());
                        if (parent != null)
                        {
                            parentlist.Add(parent);
                        }
                    }
                }

                //拼接字符串:父字段+子字段
                foreach (Plan moreplann in parentlist)
                {
                    message += num + ".";
                    message += moreplann.PLANNAME + "\n";
                    num++;
                    int childnum = 1;
                    foreach (Plan task in lst.Where(p => p.PID == moreplann.ID.ToInt()).ToList())
                    {
                        message += childnum + ")";
                        message += task.PLANNAME + "\n";
                        childnum++;
                    }
                }


                // An empty list is reported as Success false with a no-to-do message instead of an
                // empty text.
                if (lst.Count == 0)
                {
                    _Result.Success = false;
                    _Result.ErrorString = "没有找到今日待办的计划任务！";
                }
                else
                {
                    _Result.Success = true;
                    _Result.Data = new List<string>();
                    _Result.Data.Add(message);
                }
            }
            catch (Exception ex)
            {
                _Result.Success = false;
                _Result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(_Result, "yyyy-MM-dd"));

        }


        /// <summary>
        /// Returns the current user's label plans (ISLABEL 1) that are not deleted, as Key pairs of
        /// PLANNAME and PLANGUID; the Code is the value that non-label plans store in PPLANGUID and
        /// that clients send back as PLANTYPE or JHFL.
        /// </summary>
        public List<Key> FetchLabelCategoryList()
        {
            List<Key> list = new List<Key>();
            foreach (Plan plan in this._Callano_DbContext.Plan.FetchList("select * from Plan where ISLABEL = 1 and (PLANSTATUS<>'-100' or PLANSTATUS is null) and userid=" + SessionBIZ.FetchCurrUser().ID))
            {
                Key key = new Key();
                key.Name = plan.PLANNAME;
                key.Code = plan.PLANGUID;
                list.Add(key);
            }
            return list;
        }

    }
}
