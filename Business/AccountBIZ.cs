/*
 * Handles the signed-in user's bookkeeping entries in the account table over HTTP. It covers
 * listing, single views, charts, saving, deleting, Excel import and export, and monthly or yearly
 * reports. Most *HND handlers read request values, call a worker method and write its Result as
 * JSON through HttpHelper; worker failures come back as Success=false carrying the exception text.
 * Amounts are stored as integers in hundredths. Each saved entry carries a BALANCE built from Sum
 * and CalcuBalance over the current book, which FetchCurrBook takes from the starred ZBFL
 * dictionary entry. Access to another user's entry follows its AUTHTYPE, and AUTHTYPE 4 defers to
 * per-entry auth records kept by SettingBIZ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Fdb.Common;
using Model;
using Dornelor;

namespace Business
{
    /// <summary>
    /// 账户业务类
    /// </summary>
    public class AccountBIZ
    {
        /// <summary>
        /// Each AccountBIZ builds its own database context on the connection named fyydbconn, plus
        /// its own helper BIZ objects, and every method of the instance shares them.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        public DocBIZ _DocBIZ = new DocBIZ();
        public ChartBIZ _ChartBIZ = new ChartBIZ();
        public SettingBIZ _SettingBIZ = new SettingBIZ();
        /// <summary>
        /// Page size for FetchAccountList; the same value is echoed back in result.PageSize
        /// alongside result.Total.
        /// </summary>
        public int _PageSize = 20;

        #region 年份
        /// <summary>
        /// 获取年份列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchAccountYear(HttpContext context)
        {
            Result<IKey> result = new Result<IKey>();
            try
            {
                // Lists the distinct years of the caller's entries, newest first, as IKey rows
                // whose name is the literal '0' and whose value is the year. There is no book or
                // NOJRSZ condition, so years from every book appear.
                var tempData = _Callano_DbContext.Diary.FetchDataTable("select distinct '0' name,year(whentime) value from account where userid=" + SessionBIZ.FetchCurrUser().ID + " order by value desc");
                List<IKey> modelList = ModelConvertHelper<IKey>.ConvertToModel(tempData).ToList();
                result.Data = modelList;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }
        #endregion

        #region 记账列表
        /// <summary>
        /// 查看记账
        /// </summary>
        /// <param name="context"></param>
        public void ViewAccountHND(HttpContext context)
        {
            // Thin wrapper: FetchAccount makes every check, and its Result, failures included, is
            // serialized with dates formatted to the minute.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchAccount(context), "yyyy-MM-dd HH:mm"));
        }
        /// <summary>
        /// 显示记账
        /// </summary>
        /// <param name="context"></param>
        public Result<AccountEX> FetchAccount(HttpContext context)
        {
            Result<AccountEX> result = new Result<AccountEX>();
            Account _account = new Account();
            // GUID selects the entry. RAED_DEFAULT_AUTH equal to '1' instead loads the caller's
            // entry flagged ISDEFAULTAUTH=1, a flag AddAccount clears for the user before setting
            // it on one entry. TYPE '1' demands the highest access level when the entry belongs to
            // someone else.
            string ACCGUID = context.Request["GUID"];
            string READ_DEFAULTAUTH = context.Request["RAED_DEFAULT_AUTH"];
            string TYPE = context.Request["TYPE"];
            try
            {
                // With no GUID, OBJ carries the first starred ZBFL entry as 'name|code'; for
                // example, DICNAME 'Home' and DICCODE 'H1' give 'Home|H1'. It can only reach the
                // client on the default-auth path, because the other path rejects a missing GUID
                // below.
                if (string.IsNullOrEmpty(ACCGUID))
                {
                    var c = _DicBIZ.FetchDicList("ZBFL").FirstOrDefault(p => p.ISSTAR == 1);
                    if (c != null)
                    {
                        result.OBJ = c.DICNAME + "|" + c.DICCODE;
                    }
                }
                // Reserve reports the caller's access level. It stays '0' for the owner and on the
                // default-auth path, becomes '1' or '2' for AUTHTYPE 2 or 3, or takes an auth
                // record's OPTYPE for other AUTHTYPE values. The dictionary lookup further down
                // branches on it.
                result.Reserve = "0";
                if (READ_DEFAULTAUTH == "1")
                {
                    // This fetch is filtered by the caller's own ID, so a default-auth entry is
                    // always the caller's and no ownership check follows. Finding none is not an
                    // error: Success is true with MSG '[]' and nothing added to Data.
                    _account = _Callano_DbContext.Account.Fetch(new Account() { ISDEFAULTAUTH = 1, USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) });
                    if (_account == null)
                    {
                        result.Success = true;
                        result.ErrorString = "未设置默认授权！";
                        result.MSG = "[]";
                        return result;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ACCGUID))
                    {
                        result.Success = false;
                        result.ErrorString = "缺少参数！";
                        return result;
                    }
                    _account = _Callano_DbContext.Account.Fetch(new Account() { ACCGUID = ACCGUID });
                    if (_account == null)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                    // For someone else's entry, AUTHTYPE 1 refuses access outright and 2 and 3
                    // grant fixed levels. Any other value, 4 included, asks
                    // SettingBIZ.IS_Data_Viewable about this entry and then copies the auth
                    // record's OPTYPE, leaving '0' when no record comes back.
                    if (_account.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        if (_account.AUTHTYPE == 1)
                        {
                            result.Success = false;
                            result.ErrorString = "无权访问！";
                            return result;
                        }
                        else if (_account.AUTHTYPE == 2)
                        {
                            result.Reserve = "1";
                        }
                        else if (_account.AUTHTYPE == 3)
                        {
                            result.Reserve = "2";
                        }
                        else
                        {
                            if (!_SettingBIZ.IS_Data_Viewable((int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID)))
                            {
                                result.Success = false;
                                result.ErrorString = "无权访问！";
                                return result;
                            }
                            else
                            {
                                var auth = _SettingBIZ.FetchAuth((int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID));
                                if (auth != null)
                                {
                                    result.Reserve = ConvertExt.ToInt(auth.OPTYPE).ToString();
                                }
                            }
                        }
                        // TYPE '1' passes only at level '2', which comes from AUTHTYPE 3 or an
                        // auth record with OPTYPE 2. Owners never reach this check.
                        if (TYPE == "1")
                        {
                            if (result.Reserve != "2")
                            {
                                result.Success = false;
                                result.ErrorString = "无权访问！";
                                return result;
                            }
                        }
                    }
                }
                // The owner's view resolves type and book codes with FetchDicByCode. Shared views
                // pass the entry owner's USERID to FetchDic instead, so the lookup is tied to the
                // owner's ID. A code with no dictionary entry leaves the matching GUID, text or
                // BOOKID unset.
                AccountEX ret = new AccountEX(_account);
                if (result.Reserve == "0")
                {
                    var tempBigTypeDic = _DicBIZ.FetchDicByCode("SZ", _account.BIGTYPE);
                    if (tempBigTypeDic != null)
                    {
                        ret.BIGTYPEGUID = tempBigTypeDic.DICGUID;
                        ret.BIGTYPETEXT = tempBigTypeDic.DICNAME;
                    }
                    var tempSmallTypeDic = _DicBIZ.FetchDicByCode("SZ", _account.SMALLTYPE);
                    if (tempSmallTypeDic != null)
                    {
                        ret.SMALLTYPEGUID = tempSmallTypeDic.DICGUID;
                        ret.SMALLTYPETEXT = tempSmallTypeDic.DICNAME;
                    }
                    var tempBookDic = _DicBIZ.FetchDicByCode("ZBFL", _account.BOOKCODE);
                    if (tempBookDic != null)
                    {
                        ret.BOOKID = ConvertExt.ToInt(tempBookDic.ID);
                        ret.BOOKTEXT = tempBookDic.DICNAME;
                    }
                }
                else
                {
                    var tempBigTypeDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "SZ", _account.BIGTYPE);
                    if (tempBigTypeDic != null)
                    {
                        ret.BIGTYPEGUID = tempBigTypeDic.DICGUID;
                        ret.BIGTYPETEXT = tempBigTypeDic.DICNAME;
                    }
                    var tempSmallTypeDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "SZ", _account.SMALLTYPE);
                    if (tempSmallTypeDic != null)
                    {
                        ret.SMALLTYPEGUID = tempSmallTypeDic.DICGUID;
                        ret.SMALLTYPETEXT = tempSmallTypeDic.DICNAME;
                    }

                    var tempBookDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "ZBFL", _account.BOOKCODE);
                    if (tempBookDic != null)
                    {
                        ret.BOOKID = ConvertExt.ToInt(tempBookDic.ID);
                        ret.BOOKTEXT = tempBookDic.DICNAME;
                    }
                }
                // PERSONIDS holds comma-separated numeric person IDs, which become a comma-joined
                // list of names, skipping IDs with no person. For example, '3,7' with person 7
                // missing yields only person 3's name. A non-numeric piece makes Convert.ToInt32
                // throw, and the outer catch then fails the whole view.
                if (!string.IsNullOrEmpty(_account.PERSONIDS))
                {
                    string persons = "";
                    string[] personIdArr = _account.PERSONIDS.Split(',');
                    for (int i = 0; i < personIdArr.Length; i++)
                    {
                        int personID = Convert.ToInt32(personIdArr[i]);
                        var p = _Callano_DbContext.Person.Fetch(personID);
                        if (p != null)
                        {
                            if (string.IsNullOrEmpty(persons))
                            {
                                persons = p.PERSONNAME;
                            }
                            else
                            {
                                persons += "," + p.PERSONNAME;
                            }
                        }
                    }
                    ret.PERSONNAMES = persons;
                }
                // Only a non-null PLANID triggers a plan lookup; the plan's GUID and name are
                // copied when the plan exists.
                if (_account.PLANID != null)
                {
                    var tempPlan = _Callano_DbContext.Plan.Fetch(Convert.ToInt32(_account.PLANID));
                    if (tempPlan != null)
                    {
                        ret.PLANGUID = tempPlan.PLANGUID;
                        ret.PLANNAME = tempPlan.PLANNAME;
                    }
                }
                //显示授权列表
                List<AUTH_JS_JSON> auth_list = _SettingBIZ.Fetch_Auth_List((int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID));
                result.Success = true;
                // MSG carries the entry's auth list as a JSON string of its own, while Data holds
                // exactly one AccountEX.
                result.MSG = JsonHelper.SerializeObject(auth_list);
                result.Data = new List<AccountEX>();
                result.Data.Add(ret);
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        /// <summary>
        /// 显示记账列表
        /// </summary>
        /// <param name="context"></param>
        public void FetchAccountList(HttpContext context)
        {
            Result<AccountData> result = new Result<AccountData>();
            result.Data = new List<AccountData>();
            try
            {
                // On success, Data holds a single AccountData: the requested page of entries plus
                // income, expense and net totals over the filter.
                AccountData accountData = new AccountData();
                accountData.LIST = new List<AccountEX>();
                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                string day = context.Request["DAY"];
                string pageIndex = context.Request["PAGEINDEX"];
                string Keyword = context.Request["KEYWORD"];
                string JZDL = context.Request["JZDL"];
                string JZXL = context.Request["JZXL"];
                string PersonGuid = context.Request["PERSONGUID"];
                string PlanGuid = context.Request["PLANGUID"];
                string book = context.Request["BOOK"];
                string memID = context.Request["MEMID"];
                string gly_ID = context.Request["GLRYID"];
                string fw = context.Request["FW"];
                string ORDERBY = context.Request["ORDERBY"]; //排序属性
                string ORDERTYPE = context.Request["ORDERTYPE"]; //排序属性

                // GLRYID, when present, replaces PERSONGUID as the person filter.
                if (!string.IsNullOrEmpty(gly_ID))
                {
                    PersonGuid = gly_ID;
                }
                //Pager
                var pagedQuery = new PagedQuery() { IdField = "ID", PageSize = _PageSize, PageIndex = string.IsNullOrEmpty(pageIndex) ? 1 : Convert.ToInt32(pageIndex) };

                // ORDERBY picks the sort column by code: 1 MONEY, 2 WHENTIME, 3 SMALLTYPE, 4
                // BALANCE, 5 CONTENT2, 7 USERID. ORDERTYPE '0' appends desc and any other value
                // asc, so ORDERBY 1 with ORDERTYPE 0 gives 'MONEY desc'. Without ORDERBY the
                // newest entries come first, with ties ordered by USERID. The pager above starts
                // at page 1 when PAGEINDEX is absent.
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    switch (ORDERBY)
                    {
                        case "1":
                            pagedQuery.SortClause = "MONEY ";
                            break;
                        case "2":
                            pagedQuery.SortClause = "WHENTIME ";
                            break;
                        case "3":
                            pagedQuery.SortClause = "SMALLTYPE ";
                            break;
                        case "4":
                            pagedQuery.SortClause = "BALANCE ";
                            break;
                        case "5":
                            pagedQuery.SortClause = "CONTENT2  ";
                            break;
                        case "7":
                            pagedQuery.SortClause = "USERID  ";
                            break;
                    }
                    pagedQuery.SortClause += ORDERTYPE == "0" ? "desc" : "asc";
                }
                else
                {
                    pagedQuery.SortClause = "WHENTIME desc,USERID asc";
                }
                // Plain field conditions go on this entity, which FetchPageList receives together
                // with pagedQuery; all other conditions are appended to WhereClause with ' and '
                // joins.
                Account filter = new Account();

                // Keyword has three readings. A number is matched exactly against MONEY in
                // hundredths, so '12.5' becomes MONEY=1250. Text containing both '-' and '.' is
                // tried as a 'start-end' range of dotted dates, whose dots become dashes before
                // parsing; if both sides parse, WHENTIME must lie between their 00:00:00 times.
                // Anything else is wrapped in % wildcards on CONTENT2, the plain-text copy
                // AddAccount derives from CONTENT.
                if (!string.IsNullOrEmpty(Keyword))
                {
                    if (ValidateHelper.IsNumber(Keyword))
                    {
                        pagedQuery.WhereClause = "MONEY=" + Convert.ToInt32(Convert.ToDecimal(Keyword) * 100);
                    }
                    else if (Keyword.IndexOf("-") > -1 && Keyword.IndexOf(".") > -1)
                    {
                        // Only the first two pieces of the split are used, so any text after a
                        // second '-' is ignored.
                        var Keys = Keyword.Split('-');
                        string key1 = Keys[0].Replace(".", "-");
                        string key2 = Keys[1].Replace(".", "-");
                        if (ValidateHelper.IsDate(key1) && ValidateHelper.IsDate(key2))
                        {
                            pagedQuery.WhereClause = "(WHENTIME between @startdate and @enddate)";
                            pagedQuery.ParamList.Add("startdate", Convert.ToDateTime(key1).ToString("yyyy-MM-dd") + " 00:00:00");
                            pagedQuery.ParamList.Add("enddate", Convert.ToDateTime(key2).ToString("yyyy-MM-dd") + " 00:00:00");
                        }
                        else
                        {
                            filter.CONTENT2 = "%" + Keyword + "%";
                        }
                    }
                    else
                    {
                        filter.CONTENT2 = "%" + Keyword + "%";
                    }
                }

                // JZDL matches BIGTYPE against the given code or a fixed alternate code. '1' and
                // '2' each have their own alternate, and any other value pairs with '0'.
                // bigOrSmall records that a category filter is on, which later adds the NOJRSZ
                // exclusion.
                bool bigOrSmall = false;
                if (!string.IsNullOrEmpty(JZDL))
                {
                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " and ";
                    }
                    pagedQuery.WhereClause += "(BIGTYPE=@BIGTYPE or BIGTYPE=@BIGTYPE2)";
                    pagedQuery.ParamList.Add("BIGTYPE", JZDL);

                    if (JZDL == "1")
                    {
                        pagedQuery.ParamList.Add("BIGTYPE2", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                    }
                    else if (JZDL == "2")
                    {
                        pagedQuery.ParamList.Add("BIGTYPE2", "a95612df-ce71-4edd-b821-d52807475431");
                    }
                    else
                    {
                        pagedQuery.ParamList.Add("BIGTYPE2", "0");
                    }

                    bigOrSmall = true;
                }
                if (!string.IsNullOrEmpty(JZXL))
                {
                    bigOrSmall = true;
                    // A single JZXL code becomes an equality on the filter entity. A '|' list
                    // becomes an IN clause whose parameter names carry the current ParamList
                    // count, so each name differs. For example, with BIGTYPE and BIGTYPE2 already
                    // added, 'a|b' yields 'SMALLTYPE in (@JZXL2,@JZXL3)'.
                    if (!JZXL.Contains("|"))
                    {
                        filter.SMALLTYPE = JZXL;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                        {
                            pagedQuery.WhereClause += " and ";
                        }
                        string ids = string.Empty;
                        var idarray = JZXL.Split('|');
                        foreach (var item in idarray)
                        {
                            if (!string.IsNullOrEmpty(ids))
                            {
                                ids += ",";
                            }
                            string name = "JZXL" + pagedQuery.ParamList.Count;
                            ids += "@" + name;
                            pagedQuery.ParamList.Add(name, item);
                        }
                        pagedQuery.WhereClause += "SMALLTYPE in (" + ids + ")";
                    }

                }

                // Entries flagged NOJRSZ are left out only while a category filter is active;
                // without JZDL or JZXL they are listed.
                if (bigOrSmall)
                {
                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " and ";
                    }
                    //统计的时候去掉，不计入总收支的
                    pagedQuery.WhereClause += "(nojrsz is null or NOJRSZ=0)";
                }
                // MONTH doubles as an end year. A value up to 12 is a month and adds equality
                // tests on year, month and day. A larger value switches to a year range from YEAR
                // up to that value and ignores DAY. A missing MONTH leaves _year at 0 and takes
                // the first branch.
                int _year = 0;
                if (!string.IsNullOrEmpty(month))
                {
                    _year = Convert.ToInt32(month);
                }
                if (_year <= 12)
                {
                    if (!string.IsNullOrEmpty(year))
                    {
                        if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                        {
                            pagedQuery.WhereClause += " and ";
                        }
                        pagedQuery.WhereClause += "year(WHENTIME)=" + Convert.ToInt32(year);
                    }
                    if (!string.IsNullOrEmpty(month))
                    {
                        pagedQuery.WhereClause += " and ";
                        pagedQuery.WhereClause += "month(WHENTIME)=" + Convert.ToInt32(month);
                    }
                    if (!string.IsNullOrEmpty(day))
                    {
                        pagedQuery.WhereClause += " and ";
                        pagedQuery.WhereClause += "day(WHENTIME)=" + Convert.ToInt32(day);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(year))
                    {
                        if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                        {
                            pagedQuery.WhereClause += " and ";
                        }
                        pagedQuery.WhereClause += "year(WHENTIME)>=" + Convert.ToInt32(year);
                    }
                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " and ";
                    }
                    pagedQuery.WhereClause += "year(WHENTIME)<=" + _year;
                }

                // The person is looked up by PERGUID, and its numeric ID is then matched inside
                // PERSONIDS with find_in_set. An unknown GUID or any lookup error silently drops
                // this filter.
                if (!string.IsNullOrEmpty(PersonGuid))
                {
                    try
                    {
                        var person = _Callano_DbContext.Person.Fetch(new Person() { PERGUID = PersonGuid });
                        if (person != null)
                        {
                            if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                            {
                                pagedQuery.WhereClause += " and ";
                            }
                            pagedQuery.WhereClause += " find_in_set('" + ConvertExt.ToInt(person.ID) + "',PERSONIDS)";
                        }
                    }
                    catch { }
                }
                // The plan follows the same pattern: an unknown or failing PLANGUID means no plan
                // condition at all.
                if (!string.IsNullOrEmpty(PlanGuid))
                {
                    try
                    {
                        var plan = _Callano_DbContext.Plan.Fetch(new Plan() { PLANGUID = PlanGuid });
                        if (plan != null)
                        {
                            if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                            {
                                pagedQuery.WhereClause += " and ";
                            }
                            pagedQuery.WhereClause += " PLANID = " + ConvertExt.ToInt(plan.ID);
                        }
                    }
                    catch { }
                }
                // With no BOOK, the list is filtered on the current starred book and its code is
                // echoed in result.Reserve; when no book is starred that code is '' from
                // FetchCurrBook. BOOK '0' means all books, and any other value is used as the book
                // code.
                if (string.IsNullOrEmpty(book))
                {
                    var currBook = FetchCurrBook();

                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " and ";
                    }
                    pagedQuery.WhereClause += " BOOKCODE=@BOOKCODE";
                    pagedQuery.ParamList.Add("BOOKCODE", currBook.DICCODE);
                    result.Reserve = currBook.DICCODE;
                }
                else if (book != "0")
                {
                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " and ";
                    }
                    pagedQuery.WhereClause += " BOOKCODE=@BOOKCODE";
                    pagedQuery.ParamList.Add("BOOKCODE", book);
                }

                //如果fw==2   则查询当前人的，以及当前人可看的
                if (fw == "2")
                {
                    if (!string.IsNullOrEmpty(pagedQuery.WhereClause))
                    {
                        pagedQuery.WhereClause += " AND ";
                    }
                    // The group built here reads: own entries, or AUTHTYPE 2 or 3, or AUTHTYPE 4
                    // combined with the text BuildAuthWhere returns. The two closing parentheses
                    // end the AUTHTYPE 4 group and then the whole OR group, so that text has to
                    // fit between 'AND' and them.
                    pagedQuery.WhereClause += " (userid=" + SessionBIZ.FetchCurrUser().ID + " OR";

                    //==============以下是理财授权
                    pagedQuery.WhereClause += " authtype=2 OR";
                    pagedQuery.WhereClause += " authtype=3 OR";
                    pagedQuery.WhereClause += " (authtype=4 AND";
                    pagedQuery.WhereClause += _SettingBIZ.BuildAuthWhere((int)ModuleEnum.记账) + "))";

                    //再加上人员的查询
                    if (!string.IsNullOrEmpty(memID))
                    {
                        // MEMID is a person ID. The user whose usercode equals that person's
                        // usercode narrows the shared view to entries that user owns; no matching
                        // user leaves the wider view in place.
                        var userEntity = _Callano_DbContext.Users.Fetch("select * from users where usercode=(select usercode from person where id=" + Convert.ToInt32(memID) + ")");
                        if (userEntity != null)
                        {
                            pagedQuery.WhereClause += " and userid=" + ConvertExt.ToInt(userEntity.ID);
                        }
                    }
                }
                //如果为我
                else
                {
                    // Any FW other than '2', including none, restricts the list to the caller's
                    // own entries.
                    filter.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                }

                //取得授权设置列表
                List<Auth> auth_list = _SettingBIZ.FetchAuthList((int)ModuleEnum.记账);

                //==============================================记账
                var tempList = _Callano_DbContext.Account.FetchPageList(filter, pagedQuery);
                // Each row on the page is decorated with lookups made per row: dictionaries keyed
                // by the owner's USERID, persons, plan and user name, so every row costs several
                // queries. The small type is looked up under the big type's dictionary ID. Missing
                // entries become empty Dic objects, so their text and GUID fields come out unset
                // instead of throwing.
                foreach (Account _account in tempList)
                {
                    //取得记账大类
                    Dic tempBigTypeDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "SZ", 0, _account.BIGTYPE);
                    if (tempBigTypeDic == null)
                    {
                        tempBigTypeDic = new Dic();
                    }
                    //取得记账小类
                    Dic tempSmallTypeDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "SZ", ConvertExt.ToInt(tempBigTypeDic.ID), _account.SMALLTYPE);
                    if (tempSmallTypeDic == null)
                    {
                        tempSmallTypeDic = new Dic();
                    }
                    //取得账本
                    Dic tempBookDic = _DicBIZ.FetchDic(ConvertExt.ToInt(_account.USERID), "ZBFL", 0, _account.BOOKCODE);
                    if (tempBookDic == null)
                    {
                        tempBookDic = new Dic();
                    }

                    AccountEX ret = new AccountEX(_account);
                    ret.BIGTYPETEXT = tempBigTypeDic.DICNAME;
                    ret.BIGTYPEGUID = tempBigTypeDic.DICGUID;

                    ret.SMALLTYPETEXT = tempSmallTypeDic.DICNAME;
                    ret.SMALLTYPEGUID = tempSmallTypeDic.DICGUID;

                    ret.BOOKTEXT = tempBookDic.DICNAME;
                    ret.BOOKID = tempBookDic.ID;

                    // Unlike FetchAccount, this rewrites PERSONIDS in the output to the persons'
                    // PERGUIDs next to their names, both comma-joined in the same order. Any
                    // exception is swallowed, and then neither field is set here.
                    if (!string.IsNullOrEmpty(_account.PERSONIDS))
                    {
                        try
                        {
                            string ids = "";
                            string persons = "";
                            string[] personIdArr = _account.PERSONIDS.Split(',');
                            for (int i = 0; i < personIdArr.Length; i++)
                            {
                                string personID = personIdArr[i];
                                var p = _Callano_DbContext.Person.Fetch(ConvertExt.ToInt(personID));
                                if (p != null)
                                {
                                    if (string.IsNullOrEmpty(persons))
                                    {
                                        ids = p.PERGUID;
                                        persons = p.PERSONNAME;
                                    }
                                    else
                                    {
                                        ids += "," + p.PERGUID;
                                        persons += "," + p.PERSONNAME;
                                    }
                                }
                            }
                            ret.PERSONNAMES = persons;
                            ret.PERSONIDS = ids;
                        }
                        catch { }
                    }
                    if (_account.PLANID != null)
                    {
                        var tempPlan = _Callano_DbContext.Plan.Fetch(Convert.ToInt32(_account.PLANID));
                        if (tempPlan != null)
                        {
                            ret.PLANGUID = tempPlan.PLANGUID;
                            ret.PLANNAME = tempPlan.PLANNAME;
                        }
                    }
                    var _users = _Callano_DbContext.Users.Fetch(ConvertExt.ToInt(_account.USERID));
                    if (_users != null)
                    {
                        ret.USERNAME = _users.USERNAME;
                    }
                    //计算权限
                    if (ret.USERID == ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID))
                    {
                        // OPTYPE mirrors FetchAccount's Reserve: 0 for the caller's own entry, -1
                        // for AUTHTYPE 1, and 1 or 2 for AUTHTYPE 2 or 3. Otherwise it takes the
                        // OPTYPE of the auth record whose DATAID equals this entry's ID, from the
                        // list fetched once before the loop. With no record it keeps AccountEX's
                        // value.
                        ret.OPTYPE = 0;
                    }
                    else if (ret.AUTHTYPE == 1)
                    {
                        ret.OPTYPE = -1;
                    }
                    else if (ret.AUTHTYPE == 2)
                    {
                        ret.OPTYPE = 1;
                    }
                    else if (ret.AUTHTYPE == 3)
                    {
                        ret.OPTYPE = 2;
                    }
                    else
                    {
                        var tempAuth = auth_list.FirstOrDefault(p => p.DATAID == ConvertExt.ToInt(_account.ID));
                        if (tempAuth != null)
                        {
                            ret.OPTYPE = ConvertExt.ToInt(tempAuth.OPTYPE);
                        }
                    }
                    accountData.LIST.Add(ret);
                }

                // The totals use pagedQuery's TMPWhereClause and TMPParamList, read after
                // FetchPageList has run. INCOME sums MONEY of rows whose bigtype is '1' or the
                // alternate paired with it; EXPENSE does the same with '2'. All figures are in
                // hundredths, so 50000 and 12345 give a NETINCOME of 37655.
                accountData.INCOME = _Callano_DbContext.FetchBaseDbLogic().FetchCount("select sum(money) from account where " + pagedQuery.TMPWhereClause + " and (bigtype='1' or bigtype='114e5589-8335-4c64-8b32-91f7e416cdb1')", pagedQuery.TMPParamList);

                accountData.EXPENSE = _Callano_DbContext.FetchBaseDbLogic().FetchCount("select sum(money) from account where " + pagedQuery.TMPWhereClause + " and (bigtype='2' or bigtype='a95612df-ce71-4edd-b821-d52807475431')", pagedQuery.TMPParamList);

                accountData.NETINCOME = accountData.INCOME - accountData.EXPENSE;

                result.Data.Add(accountData);
                result.Success = true;
                // Total is a separate count over the same pagedQuery and is sent with PageSize.
                result.Total = _Callano_DbContext.Account.FetchCount(pagedQuery);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }
        #endregion

        #region 记账图形
        /// <summary>
        /// 获取记账图形数据
        /// </summary>
        /// <param name="context"></param>
        public void FetchAccountChart(HttpContext context)
        {
            Result<string> result = new Result<string>();
            result.Data = new List<string>();
            string year = context.Request["YEAR"];
            string month = context.Request["MONTH"];
            string day = context.Request["DAY"];
            string Keyword = context.Request["KEYWORD"];
            string JZDL = context.Request["JZDL"];
            string JZXL = context.Request["JZXL"];
            // Here PERSONID and PLANID are read as numeric IDs, not the GUIDs FetchAccountList
            // expects; GLRYID still overrides the person value.
            string PersonGuid = context.Request["PERSONID"];
            string PlanGuid = context.Request["PLANID"];
            string book = context.Request["BOOK"];
            string memID = context.Request["MEMID"];
            string gly_ID = context.Request["GLRYID"];
            string fw = context.Request["FW"];

            if (!string.IsNullOrEmpty(gly_ID))
            {
                PersonGuid = gly_ID;
            }
            // The filter is a plain SQL fragment joined with ' and '; values that would need
            // quoting travel in paramList instead.
            string filter = string.Empty;
            NHashtable paramList = new NHashtable();
            try
            {
                if (!string.IsNullOrEmpty(Keyword))
                {
                    // Keyword parsing matches FetchAccountList, except that text search is written
                    // here as a CONTENT2 LIKE parameter.
                    if (ValidateHelper.IsNumber(Keyword))
                    {
                        filter = "MONEY=" + Convert.ToInt32(Convert.ToDecimal(Keyword) * 100);
                    }
                    else if (Keyword.IndexOf("-") > -1 && Keyword.IndexOf(".") > -1)
                    {
                        var Keys = Keyword.Split('-');
                        string key1 = Keys[0].Replace(".", "-");
                        string key2 = Keys[1].Replace(".", "-");
                        if (ValidateHelper.IsDate(key1) && ValidateHelper.IsDate(key2))
                        {
                            filter = "(WHENTIME between @startdate and @enddate)";
                            paramList.Add("startdate", Convert.ToDateTime(key1).ToString("yyyy-MM-dd") + " 00:00:00");
                            paramList.Add("enddate", Convert.ToDateTime(key2).ToString("yyyy-MM-dd") + " 00:00:00");
                        }
                        else
                        {
                            filter = "CONTENT2 like @content";
                            paramList.Add("content", "%" + Keyword + "%");
                        }
                    }
                    else
                    {
                        filter = "CONTENT2 like @content";
                        paramList.Add("content", "%" + Keyword + "%");
                    }
                }
                // Unlike the list, JZDL matches BIGTYPE exactly, with no alternate code.
                if (!string.IsNullOrEmpty(JZDL))
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += "BIGTYPE = @BIGTYPE";
                    paramList.Add("BIGTYPE", JZDL);
                }
                // A '|' list of small types becomes one comma-separated parameter tested with
                // FIND_IN_SET, so 'a|b' is sent as 'a,b'.
                if (!string.IsNullOrEmpty(JZXL))
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += "FIND_IN_SET(SMALLTYPE,@SMALLTYPE)";
                    paramList.Add("SMALLTYPE", JZXL.Replace("|", ","));
                }
                // Year, month and day are independent equality tests here; a MONTH above 12 is not
                // read as an end year.
                if (!string.IsNullOrEmpty(year))
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += "year(WHENTIME)=" + Convert.ToInt32(year);
                }
                if (!string.IsNullOrEmpty(month))
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += "month(WHENTIME)=" + Convert.ToInt32(month);
                }
                if (!string.IsNullOrEmpty(day))
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += "day(WHENTIME)=" + Convert.ToInt32(day);
                }
                // A non-numeric PERSONID throws before ' and ' is appended, so the catch leaves
                // the filter unchanged; PLANID below behaves the same way.
                if (!string.IsNullOrEmpty(PersonGuid))
                {
                    try
                    {
                        int _PersonGuid = Convert.ToInt32(PersonGuid);
                        if (!string.IsNullOrEmpty(filter))
                        {
                            filter += " and ";
                        }
                        filter += " find_in_set('" + _PersonGuid + "',PERSONIDS)";
                    }
                    catch { }
                }
                if (!string.IsNullOrEmpty(PlanGuid))
                {
                    try
                    {
                        int _PlanGuid = Convert.ToInt32(PlanGuid);
                        if (!string.IsNullOrEmpty(filter))
                        {
                            filter += " and ";
                        }
                        filter += " PLANID=" + _PlanGuid;
                    }
                    catch { }
                }
                // Book handling matches FetchAccountList, except that the current book code is not
                // echoed.
                if (string.IsNullOrEmpty(book))
                {
                    var currBook = FetchCurrBook();

                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += " BOOKCODE=@BOOKCODE";
                    paramList.Add("BOOKCODE", currBook.DICCODE);
                }
                else if (book != "0")
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " and ";
                    }
                    filter += " BOOKCODE=@BOOKCODE";
                    paramList.Add("BOOKCODE", book);
                }

                if (!string.IsNullOrEmpty(filter))
                {
                    filter += " and ";
                }
                // NOJRSZ entries are always excluded from charts, with or without a category
                // filter. Because this clause is always added, the filter is never empty from here
                // on.
                filter += "(nojrsz is null or NOJRSZ=0)";

                // Visibility follows the same rules as FetchAccountList, and any other FW value
                // restricts the chart to the caller's entries.
                if (fw == "2")
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " AND ";
                    }
                    filter += " (userid=" + SessionBIZ.FetchCurrUser().ID + " OR";

                    //==============以下是理财授权
                    filter += " authtype=2 OR";
                    filter += " authtype=3 OR";
                    filter += " (authtype=4 AND";

                    filter += _SettingBIZ.BuildAuthWhere((int)ModuleEnum.记账) + "))";

                    //再加上人员的查询
                    if (!string.IsNullOrEmpty(memID))
                    {
                        var userEntity = _Callano_DbContext.Users.Fetch("select * from users where usercode=(select usercode from person where id=" + Convert.ToInt32(memID) + ")");
                        if (userEntity != null)
                        {
                            filter += " and userid=" + ConvertExt.ToInt(userEntity.ID);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += " AND ";
                    }
                    filter += "userid=" + ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                }
                // Two series are built from the same filter and parameters, bigtype=1 first and
                // then bigtype=2, each summing money per SMALLTYPE. Create_Series_Data_JSON
                // receives the SZ dictionary and a different PID condition for each series, and
                // Data keeps that order.
                var sql = "select SMALLTYPE as name,sum(money) as value from account where bigtype=1 and " + filter + " group by SMALLTYPE";
                var series_data_JSON = _ChartBIZ.Create_Series_Data_JSON(sql, "SZ", "PID=14", paramList);
                result.Data.Add(series_data_JSON);
                sql = "select SMALLTYPE as name,sum(money) as value from account where bigtype=2 and " + filter + " group by SMALLTYPE";
                series_data_JSON = _ChartBIZ.Create_Series_Data_JSON(sql, "SZ", "PID=15", paramList);
                result.Data.Add(series_data_JSON);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }
        #endregion

        #region 当前账本
        /// <summary>
        /// 获取当前账本
        /// </summary>
        /// <returns></returns>
        public Dic FetchCurrBook()
        {
            // The starred ZBFL entry is the current book. When none exists, an empty Dic with
            // DICCODE '' is returned, so callers read DICCODE without a null check and end up
            // filtering on BOOKCODE=''.
            Dic dic = _DicBIZ.FetchDicByWhere("ZBFL", "ISSTAR=1");
            if (dic == null)
            {
                dic = new Dic();
                dic.DICCODE = "";
            }
            return dic;
        }
        #endregion

        #region 合计数据值
        /// <summary>
        /// 获取记账合计数据值
        /// </summary>
        /// <returns></returns>
        public int Sum(string bigtype, string smalltype, string keyword, string whereClause, int userID, NHashtable hashtable = null)
        {
            // Builds 'select Sum(MONEY)' from optional parts: bigtype matches its code or an
            // alternate, smalltype is exact, whereClause is appended as given, and userID -1 means
            // every user. For example, bigtype '2', userID 5 and no whereClause give
            // '(BIGTYPE=@BIGTYPE or BIGTYPE=@BIGTYPE2) and USERID=5', followed later by the NOJRSZ
            // exclusion.
            string sql = "select Sum(MONEY) from Account where "
                + (!string.IsNullOrEmpty(bigtype) ? "(BIGTYPE=@BIGTYPE or BIGTYPE=@BIGTYPE2)" : "1=1")
                + (!string.IsNullOrEmpty(smalltype) ? " and SMALLTYPE=@SMALLTYPE" : "")
                + (string.IsNullOrEmpty(whereClause) ? "" : " and " + whereClause)
                + (userID == -1 ? "" : " and USERID=" + userID);
            //当前的参数列表
            if (hashtable == null)
            {
                // The keyword is applied only when the caller passes no hashtable; a table that is
                // passed must already hold every parameter its whereClause uses, and the
                // parameters below are added into it.
                hashtable = new NHashtable();
                //还有关键词
                if (!string.IsNullOrEmpty(keyword))
                {
                    sql += " and content2 like @keyword";
                    hashtable.Add("keyword", ("%" + keyword + "%"));
                }
            }
            if (!string.IsNullOrEmpty(bigtype))
            {
                hashtable.Add("BIGTYPE", bigtype);
                // Any bigtype other than '1' takes the second alternate, the one paired with '2'
                // elsewhere, so '3' is matched as '3' or that alternate.
                if (bigtype == "1")
                {
                    hashtable.Add("BIGTYPE2", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                }
                else
                {
                    hashtable.Add("BIGTYPE2", "a95612df-ce71-4edd-b821-d52807475431");
                }
            }
            if (!string.IsNullOrEmpty(smalltype))
            {
                hashtable.Add("SMALLTYPE", smalltype);
            }
            //统计的时候去掉，不计入总收支的
            sql += " and (nojrsz is null or NOJRSZ=0)";
            var tempData = _Callano_DbContext.Account.FetchDataTable(sql, hashtable);
            if (tempData != null)
            {
                // A SUM over no rows comes back as DBNull, whose ToString() is empty, so that case
                // and a null table both give 0. A real sum is converted to int, still in
                // hundredths.
                if (tempData.Rows[0][0] != null && !string.IsNullOrEmpty(tempData.Rows[0][0].ToString()))
                {
                    return Convert.ToInt32(tempData.Rows[0][0]);
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
        #endregion

        #region 当前余额
        /// <summary>
        /// 计算用户当前余额
        /// </summary>
        /// <returns></returns>
        public int CalcuBalance(int userID, long exceptID = 0)
        {
            // The balance is income minus expense over every entry the user owns in the current
            // book, regardless of WHENTIME. The default exceptID of 0 excludes no row with a
            // positive ID. For example, income 100000 and expense 30000 give 70000.
            string whereClause = string.Empty;
            //查询当前账本
            var book = FetchCurrBook();

            whereClause = " BOOKCODE=@BOOKCODE and ID<>" + exceptID; //修改时不算本条原来的金额

            NHashtable paramList = new NHashtable();
            paramList.Add("BOOKCODE", book.DICCODE);

            int income = Sum("1", string.Empty, string.Empty, whereClause, userID, paramList);

            // Sum adds BIGTYPE and BIGTYPE2 to the table it is given, so the table is cleared and
            // BOOKCODE added again before the expense call.
            paramList.Clear();
            paramList.Add("BOOKCODE", book.DICCODE);

            int expense = Sum("2", string.Empty, string.Empty, whereClause, userID, paramList);

            return (income - expense);
        }
        #endregion

        #region 取得字典
        /// <summary>
        /// 获记账取大类
        /// </summary>
        /// <param name="context"></param>
        public void FetchAccountDic(HttpContext context)
        {
            Result<DicEX> result = new Result<DicEX>();
            result.Data = new List<DicEX>();
            try
            {
                // SZ entries come first and ZBFL entries follow, in one flat list with nothing
                // added to separate them.
                foreach (DicEX dic in _DicBIZ.FetchDicEXList("SZ"))
                {
                    result.Data.Add(dic);
                }
                foreach (DicEX dic in _DicBIZ.FetchDicEXList("ZBFL"))
                {
                    result.Data.Add(dic);
                }
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }
        #endregion

        #region 记账保存
        /// <summary>
        /// 保存记账
        /// </summary>
        /// <param name="context"></param>
        public void AddAccountHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddAccount(context)));
        }
        /// <summary>
        /// 编辑记账
        /// </summary>
        /// <param name="context"></param>
        public Result<int> AddAccount(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                // Required inputs are checked in order, and the first missing one is reported:
                // JZDL, JZXL, FSSJ, FSJE (which must also be numeric) and CONTENT. BOOK is checked
                // later, still before any write. AUTHTYPE must parse as an integer whenever it is
                // stored, or Convert.ToInt32 throws and the catch returns the exception text.
                string ACCGUID = context.Request["GUID"];
                string JZDL = context.Request["JZDL"];
                string JZXL = context.Request["JZXL"];
                string FSSJ = context.Request["FSSJ"];
                string FSJE = context.Request["FSJE"];
                string STAR = context.Request["STAR"];
                string NOJRSZ = context.Request["NOJRSZ"];
                string AUTHTYPE = context.Request["AUTHTYPE"];
                string AUTH = context.Request["AUTH"];
                string ISDEFAULTAUTH = context.Request["ISDEFAULTAUTH"];
                string GLRY = context.Request["GLRY"];
                string GLJH = context.Request["GLJH"];
                string BOOK = context.Request["BOOK"];
                string CONTENT = context.Request["CONTENT"];
                string AffixGUID = context.Request["AFFIXGUID"];
                string READLOCAL = context.Request["READLOCAL"];
                if (string.IsNullOrEmpty(JZDL))
                {
                    result.Success = false;
                    result.ErrorString = "请选择事件大类!";
                    return result;
                }
                if (string.IsNullOrEmpty(JZXL))
                {
                    result.Success = false;
                    result.ErrorString = "请选择事件小类!";
                    return result;
                }
                if (string.IsNullOrEmpty(FSSJ))
                {
                    result.Success = false;
                    result.ErrorString = "请输入发生时间!";
                    return result;
                }
                if (string.IsNullOrEmpty(FSJE))
                {
                    result.Success = false;
                    result.ErrorString = "请输入发生金额!";
                    return result;
                }
                if (!ValidateHelper.IsNumber(FSJE))
                {
                    result.Success = false;
                    result.ErrorString = "发生金额格式不对!";
                    return result;
                }
                if (string.IsNullOrEmpty(CONTENT))
                {
                    result.Success = false;
                    result.ErrorString = "请输入事件内容!";
                    return result;
                }
                Account _account = new Account();
                // No GUID means a new entry with a fresh GUID. A GUID that matches nothing is
                // rejected unless READLOCAL is set, in which case a new entry is created under the
                // client's GUID. Another user's entry needs SettingBIZ.IS_Data_Editable to agree,
                // given the entry's AUTHTYPE.
                if (string.IsNullOrEmpty(ACCGUID))
                {
                    ACCGUID = Guid.NewGuid().ToString();
                }
                else
                {
                    _account = _Callano_DbContext.Account.Fetch(new Account { ACCGUID = ACCGUID });
                    if (_account == null)
                    {
                        if (string.IsNullOrEmpty(READLOCAL))
                        {
                            result.Success = false;
                            result.ErrorString = "无此GUID!";
                            return result;
                        }
                        _account = new Account();
                    }
                    else if (_account.USERID != SessionBIZ.FetchCurrUser().ID && !_SettingBIZ.IS_Data_Editable((int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID), _account.AUTHTYPE))
                    {
                        result.Success = false;
                        result.ErrorString = "无权访问！";
                        return result;
                    }
                }
                _account.BIGTYPE = JZDL;
                if (!string.IsNullOrEmpty(JZXL))
                {
                    _account.SMALLTYPE = JZXL;
                }
                _account.WHENTIME = ConvertHelper.stringToDateTime(FSSJ);
                // FSJE is stored in hundredths. Convert.ToInt32 rounds a decimal to the nearest
                // integer with ties going to even, so '12.345' gives 1234.
                _account.MONEY = Convert.ToInt32(Convert.ToDecimal(FSJE) * 100);
                // The starting balance is the caller's net for the current book, leaving out this
                // entry's stored amount when editing; a new entry's ID excludes nothing. It uses
                // the caller's ID even when the entry being edited belongs to another user.
                _account.BALANCE = CalcuBalance(ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID), _account.ID);

                string operType = _account.BIGTYPE;
                //如果是汉字的，进行判断，因为对方可能不知道是1还是2
                if (operType != "1" && operType != "2")
                {
                    // A code found in the dictionary whose name is 收入 (income) or 支出 (expense) is
                    // treated as '1' or '2' for the balance step below.
                    var dic = _Callano_DbContext.Dic.Fetch(new Dic() { DICCODE = _account.BIGTYPE });
                    if (dic != null)
                    {
                        if ("收入".Equals(dic.DICNAME))
                        {
                            operType = "1";
                        }
                        else if ("支出".Equals(dic.DICNAME))
                        {
                            operType = "2";
                        }
                    }
                }

                // Income adds the amount and expense subtracts it. A type that maps to neither
                // leaves BALANCE at the book net. For example, a net of 70000 and an income of
                // 1250 give 71250.
                if (operType == "1")//收入
                {
                    _account.BALANCE = _account.BALANCE + _account.MONEY;
                }
                else if (operType == "2")//支出
                {
                    _account.BALANCE = _account.BALANCE - _account.MONEY;
                }
                // STAR and NOJRSZ are 1 only for the exact string 'true'; any other value, 'True'
                // included, stores 0.
                _account.STAR = STAR == "true" ? 1 : 0;
                _account.NOJRSZ = NOJRSZ == "true" ? 1 : 0;
                _account.PERSONIDS = GLRY;
                // A plan GUID that finds no plan leaves PLANID unchanged; an empty GLJH stores
                // int.MinValue.
                if (!string.IsNullOrEmpty(GLJH))
                {
                    var plan = _Callano_DbContext.Plan.Fetch(new Plan() { PLANGUID = GLJH });
                    if (plan != null)
                    {
                        _account.PLANID = ConvertExt.ToInt(plan.ID);
                    }
                }
                else
                {
                    _account.PLANID = int.MinValue;
                }
                if (string.IsNullOrEmpty(BOOK))
                {
                    result.Success = false;
                    result.ErrorString = "未选择账本！";
                    return result;
                }
                _account.BOOKCODE = BOOK;

                // With READLOCAL 'TRUE', the content comes from the RequestData row whose
                // RequestId is the entry GUID, when such a row exists. The content is URL-decoded
                // in every case. CONTENT2 keeps the text GetHtmlText extracts, which keyword
                // searches and ORDERBY 5 work on.
                if (!string.IsNullOrEmpty(READLOCAL) && "TRUE".Equals(READLOCAL))
                {
                    //从本地读
                    var data = _Callano_DbContext.RequestData.Fetch(new RequestData() { RequestId = ACCGUID });
                    if (data != null)
                    {
                        CONTENT = data.RequestContent;
                    }
                }

                CONTENT = System.Web.HttpUtility.UrlDecode(CONTENT);

                _account.CONTENT = CONTENT;
                _account.CONTENT2 = BaseHelper.GetHtmlText(_account.CONTENT);
                _account.EDITTIME = DateTime.Now;

                ExecuteResult executeResult = new ExecuteResult();
                // An ID above 0 means an existing row. On update only the owner can change
                // AUTHTYPE. The attachment GUID is replaced only when the incoming value contains
                // '_', with underscores removed; otherwise the stored AFFIXGUID stays.
                if (_account.ID > 0)//update
                {
                    if (ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == _account.USERID)
                    {
                        _account.AUTHTYPE = Convert.ToInt32(AUTHTYPE);
                    }
                    if (!string.IsNullOrEmpty(AffixGUID) && AffixGUID.Contains("_"))
                    {
                        _account.AFFIXGUID = AffixGUID.Replace("_", string.Empty);
                    }
                    executeResult = _Callano_DbContext.Account.Update(_account);
                }
                else//add
                {
                    // New entries belong to the caller and keep AFFIXGUID as sent. The inserted ID
                    // is copied back because the default-auth update and the auth saving below
                    // refer to it.
                    _account.AFFIXGUID = AffixGUID;
                    _account.AUTHTYPE = Convert.ToInt32(AUTHTYPE);

                    _account.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);

                    //记账GUID
                    _account.ACCGUID = ACCGUID;
                    _account.ADDTIME = DateTime.Now;

                    executeResult = _Callano_DbContext.Account.Insert(_account);

                    if (executeResult.Success)
                    {
                        _account.ID = executeResult.ID;
                    }
                }
                // Success and message come from the main write. Data2 returns the entry GUID,
                // which for a new entry is the one created here.
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
                if (executeResult.Success)
                {
                    result.Data2 = new List<string>();
                    result.Data2.Add(_account.ACCGUID);

                    // Only the owner can change the default-auth flag or the auth records.
                    // ISDEFAULTAUTH '1' first clears the flag on all of the user's entries and
                    // then sets it on this one, so FetchAccount's default lookup finds a single
                    // entry. A failure in either step is returned.
                    if (ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == _account.USERID)
                    {
                        if (ISDEFAULTAUTH == "1")
                        {
                            executeResult = _Callano_DbContext.Account.ExecuteSQLWithResult("update account set isdefaultauth=0 where userid=" + _account.USERID);
                            if (!executeResult.Success)
                            {
                                result.Success = executeResult.Success;
                                result.ErrorString = executeResult.ResultString;
                                return result;
                            }
                            _account.ISDEFAULTAUTH = 1;
                            executeResult = _Callano_DbContext.Account.Update(_account);
                            if (!executeResult.Success)
                            {
                                result.Success = executeResult.Success;
                                result.ErrorString = executeResult.ResultString;
                                return result;
                            }
                        }

                        // AUTH is used only when it is non-empty: AUTHTYPE '4' saves the auth
                        // records for this entry, and any other type deletes them.
                        if (!string.IsNullOrEmpty(AUTH))
                        {
                            if (AUTHTYPE == "4")
                            {
                                if (ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID) == _account.USERID)
                                {
                                    executeResult = _SettingBIZ.SaveAuth(AUTH, (int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID));
                                }
                            }
                            else
                            {
                                executeResult = _SettingBIZ.DelAuth((int)ModuleEnum.记账, ConvertExt.ToInt(_account.ID));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        #endregion

        #region 记账删除
        /// <summary>
        /// 删除记账
        /// </summary>
        /// <param name="context"></param>
        public void DelAccountHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelAccount(context)));
        }
        /// <summary>
        /// 删除记账
        /// </summary>
        /// <param name="context"></param>
        public Result DelAccount(HttpContext context)
        {
            Result result = new Result();
            try
            {
                // Only the owner can delete. An entry owned by someone else gets the same 未找到 (not
                // found) reply as a missing one, so the two cases look alike to the caller.
                string ACCGUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(ACCGUID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Account _account = _Callano_DbContext.Account.Fetch(new Account() { ACCGUID = ACCGUID });
                if (_account == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (_account.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // Deletion is by numeric ID, and this method makes no SettingBIZ call for the
                // entry's auth records.
                var executeResult = _Callano_DbContext.Account.Delete(ConvertExt.ToInt(_account.ID));
                result.Success = executeResult.Success;
                result.ErrorString = executeResult.ResultString;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        #endregion

        #region 记账上传附件
        /// <summary>
        /// 记账上传附件
        /// </summary>
        /// <param name="context"></param>
        public void UploadAccountOKHND(HttpContext context)
        {
            // After DocBIZ.UploadOK stores the file, a non-empty url sends it straight into
            // ImportAccount, and that result is written. With an empty url this handler writes
            // nothing.
            FileURL file = _DocBIZ.UploadOK(context);
            if (!string.IsNullOrEmpty(file.url))
            {
                //上传之后，进行导入
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportAccount(context, file)));
            }
        }
        #endregion

        #region 记账导入
        /// <summary>
        /// 导入记账
        /// </summary>
        /// <param name="context"></param>
        public void ImportAccountHND(HttpContext context)
        {
            // Passing null makes ImportAccount upload the request's file itself through
            // DocBIZ.Upload.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportAccount(context, null)));
        }
        /// <summary>
        /// 导入记账
        /// </summary>
        /// <param name="context"></param>
        public Result ImportAccount(HttpContext context, FileURL fileURL)
        {
            Result result = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = _DocBIZ.Upload(context);
                }
                // The workbook is opened from the site path of its url, and each row is read by
                // these column names: 备注 (note), 发生时间 (time), 记账大类 and 记账小类 (category names) and
                // 发生金额 (amount). A missing column makes the indexer throw, and the catch reports
                // it.
                using (ExcelHelper excelHelper = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    List<Account> modelList = new List<Account>();
                    var data = excelHelper.ExcelToDataTable(string.Empty, true);
                    // Every row is validated and converted before any insert, so a bad row stops
                    // the import with its 1-based number and writes nothing. CONTENT2 gets the raw
                    // note here, not GetHtmlText output as in AddAccount.
                    int rowIndex = 1;
                    foreach (System.Data.DataRow item in data.Rows)
                    {
                        Account model = new Account();
                        model.ACCGUID = System.Guid.NewGuid().ToString();
                        model.CONTENT = item["备注"].ToString();
                        model.CONTENT2 = item["备注"].ToString();
                        var date = item["发生时间"].ToString();
                        var bigtype = item["记账大类"].ToString();
                        var smalltype = item["记账小类"].ToString();
                        var money = item["发生金额"].ToString();
                        if (string.IsNullOrEmpty(date))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行发生时间为空！";
                            return result;
                        }
                        try
                        {
                            model.WHENTIME = Convert.ToDateTime(date);
                        }
                        catch
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行发生时间格式不对！";
                            return result;
                        }
                        // Categories are matched by name. The big type uses FetchDicByName with 0
                        // as its second argument, and the small type uses the big type's ID there;
                        // the entry stores their DICCODEs.
                        Dic bigTypeModel = _DicBIZ.FetchDicByName("SZ", 0, bigtype);
                        if (bigTypeModel == null)
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行未匹配到记账大类文本！";
                            return result;
                        }
                        model.BIGTYPE = bigTypeModel.DICCODE;
                        Dic smallTypeModel = _DicBIZ.FetchDicByName("SZ", ConvertExt.ToInt(bigTypeModel.ID), smalltype);
                        if (smallTypeModel == null)
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行未匹配到记账小类文本！";
                            return result;
                        }
                        model.SMALLTYPE = smallTypeModel.DICCODE;
                        if (string.IsNullOrEmpty(money))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行发生金额为空！";
                            return result;
                        }
                        if (!ValidateHelper.IsNumber(money))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行发生金额格式不对！";
                            return result;
                        }
                        if (string.IsNullOrEmpty(model.CONTENT))
                        {
                            result.Success = false;
                            result.ErrorString = "第" + rowIndex + "行备注为空！";
                            return result;
                        }

                        //查询当前账本
                        Dic curBook = FetchCurrBook();
                        model.BOOKCODE = curBook.DICCODE;

                        // Amounts become hundredths exactly as in AddAccount, with ties rounded to
                        // even.
                        model.MONEY = Convert.ToInt32(Convert.ToDecimal(money) * 100);
                        //接着本次导入的上一行结余
                        model.BALANCE = modelList.Count > 0 ? modelList[modelList.Count - 1].BALANCE : CalcuBalance(ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID));

                        // Balances chain through the import in sheet order: the first row starts
                        // from CalcuBalance for the caller, and each later row starts from the
                        // previous row's balance. Type '1' or its alternate adds and anything else
                        // subtracts. For example, a start of 70000, an income of 1000 and then an
                        // expense of 500 give 71000 and 70500.
                        if (model.BIGTYPE == "1" || model.BIGTYPE == "114e5589-8335-4c64-8b32-91f7e416cdb1")//收入
                        {
                            model.BALANCE = model.BALANCE + model.MONEY;
                        }
                        else//支出
                        {
                            model.BALANCE = model.BALANCE - model.MONEY;
                        }
                        modelList.Add(model);
                        rowIndex++;
                    }

                    rowIndex = 0;
                    // Inserts run one by one after validation, each stamped with the current time
                    // and the caller's ID. The first failure returns its message, and rows
                    // inserted before it are not removed here.
                    foreach (Account item in modelList)
                    {
                        item.ADDTIME = DateTime.Now;
                        item.EDITTIME = DateTime.Now;
                        item.USERID = ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID);
                        ExecuteResult executeResult = _Callano_DbContext.Account.Insert(item);
                        if (!executeResult.Success)
                        {
                            result.Success = false;
                            result.ErrorString = executeResult.ResultString;
                            return result;
                        }
                    }
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        #endregion

        #region 记账导出
        /// <summary>
        /// 记账导出
        /// </summary>
        /// <param name="context"></param>
        public void AccountExportHND(HttpContext context)
        {
            try
            {
                // Writes a timestamp-named .xlsx under ~/Affix/file/ and sends it for download
                // when DataTableToExcel returns more than 0. Exceptions are written to the
                // response as plain text instead.
                string file = "记账导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
                string file2 = context.Server.MapPath("~/Affix/file/") + file;
                ExcelHelper excelHelper = new ExcelHelper(file2);

                // Covers only the caller's entries, across all books and including NOJRSZ ones.
                // YEAR filters the year, and MONTH is applied only when YEAR is also given.
                string where = "userid=" + SessionBIZ.FetchCurrUser().ID;

                string year = context.Request["YEAR"];
                string month = context.Request["MONTH"];
                if (!string.IsNullOrEmpty(year))
                {
                    where += " and year(whentime)=" + Convert.ToInt32(year);
                    if (!string.IsNullOrEmpty(month))
                    {
                        where += " and ";
                        where += "month(whentime)=" + Convert.ToInt32(month);
                    }
                }
                // The column aliases are the headers ImportAccount reads by name. Categories are
                // rendered by the database function fetchdic with the caller's ID, and money is
                // divided by 100 to two decimals, so 1250 shows as 12.50.
                var sql = "select date_format(whentime, '%Y-%m-%d %H:%i') as 发生时间,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",bigtype,'SZ') as 记账大类,fetchdic(" + SessionBIZ.FetchCurrUser().ID + ",smalltype,'SZ') as 记账小类,convert(money/100,decimal(15,2)) as 发生金额,content2 as 备注 from account where " + where + " order by whentime desc";
                var data = _Callano_DbContext.Events.FetchDataTable(sql);
                var code = excelHelper.DataTableToExcel(data, "记账", true);
                if (code > 0)
                {
                    HttpHelper.DownLoadFile(file, file2);
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("对不起，导出异常：" + ex.ToString());
            }
        }
        #endregion

        #region 记账统计

        /// <summary>
        /// 记账统计
        /// </summary>
        /// <param name="context"></param>
        public void AccountCountHND(HttpContext context)
        {
            // COUNTTYPE '1' reports the months of STARTYEAR; any other value reports the years
            // from STARTYEAR through ENDYEAR.
            var counttype = context.Request["COUNTTYPE"];  //统计类型   1.月份  2.年份
            var startyear = context.Request["STARTYEAR"];  //统计开始年
            var endyear = context.Request["ENDYEAR"];      //统计结束年
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AccountCount(counttype, startyear, endyear)));
        }

        /// <summary>
        /// 记账统计
        /// </summary>
        /// <param name="counttype">统计类型   1.月份  2.年份</param>
        /// <param name="startyear">统计开始年</param>
        /// <param name="endyear">统计结束年</param>
        public Result<AccountReportRow> AccountCount(string counttype, string startyear, string endyear)
        {
            Result<AccountReportRow> result = new Result<AccountReportRow>();
            try
            {
                result.Data = new List<AccountReportRow>();
                // Income and expense categories are the SZ entries whose PID is the ID of the
                // entry named 收入 or 支出. If either name is missing, income.ID or expense.ID throws
                // and the catch reports the exception.
                var dataDicList = _DicBIZ.FetchDicList("SZ");
                var income = dataDicList.FirstOrDefault(p => p.DICNAME == "收入");
                var expense = dataDicList.FirstOrDefault(p => p.DICNAME == "支出");
                List<Dic> incomeDicList = dataDicList.Where(p => p.PID == income.ID).ToList();
                List<Dic> expenseDicList = dataDicList.Where(p => p.PID == expense.ID).ToList();
                string sqlTable = "";
                sqlTable += "select\r\n";
                sqlTable += "t.yearormonth\r\n";
                // The outer query pivots: one column per SZ entry with a PID above 0, named Sm_
                // plus its code with dashes removed, summing that small type's money, so code
                // 'ab-cd' yields column Sm_abcd. Every child entry gets a column, but
                // CreateAccountReportRow reads only the income and expense ones.
                foreach (var item in dataDicList)
                {
                    if (item.PID > 0)
                    {
                        sqlTable += ",Sum(case when t.smalltype='" + item.DICCODE + "' then Sm_money else 0 end) as Sm_" + item.DICCODE.Replace("-", string.Empty) + "\r\n";
                    }
                }
                sqlTable += "from\r\n";
                sqlTable += "(\r\n";
                // The inner query totals money per period and small type, where the period is the
                // month or the year depending on counttype.
                sqlTable += "select yearormonth,smalltype,Sum(money) as Sm_money \r\n";
                sqlTable += "from\r\n";
                sqlTable += "(\r\n";

                NHashtable tempHashtable = new NHashtable();
                //当前账本
                string currBookWhere = "";
                // With a starred book the totals are limited to it; without one every book counts,
                // whereas FetchCurrBook's fallback would filter on an empty code.
                var book = _DicBIZ.FetchDicByWhere("ZBFL", "ISSTAR=1");
                if (book != null)
                {
                    currBookWhere = " and BOOKCODE=@BOOKCODE";
                    tempHashtable.Add("BOOKCODE", book.DICCODE);
                }

                if (counttype == "1")//月
                {
                    // Monthly mode uses only STARTYEAR, and yearly mode uses both bounds. Either
                    // way, NOJRSZ entries are left out and only the caller's entries count.
                    sqlTable += "select month(whentime) as yearormonth,ac.money,smalltype  from account ac where (ac.nojrsz is null or ac.nojrsz=0) and ac.userid=" + SessionBIZ.FetchCurrUser().ID + currBookWhere + " and year(ac.whentime)=" + Convert.ToInt32(startyear) + ") o\r\n";
                }
                else
                {
                    sqlTable += "select year(whentime) as yearormonth,ac.money,smalltype  from account ac where (ac.nojrsz is null or ac.nojrsz=0) and ac.userid=" + SessionBIZ.FetchCurrUser().ID + currBookWhere + " and year(ac.whentime)>=" + Convert.ToInt32(startyear) + " and year(ac.whentime)<=" + Convert.ToInt32(endyear) + ") o\r\n";
                }

                sqlTable += "group by yearormonth,smalltype\r\n";
                sqlTable += ") t\r\n";
                sqlTable += "group by yearormonth";
                var dataTable = _Callano_DbContext.Object.FetchDataTable(sqlTable, tempHashtable);

                //默认显示当年的每月情况
                if (counttype == "1")
                {
                    // Each period gets a row even without data: Select returns the pivot row for
                    // the period or null, and CreateAccountReportRow turns null into zeros.
                    // Monthly mode always yields 12 rows; yearly mode yields end-start+1, or none
                    // when start is greater than end.
                    for (int month = 1; month < (12 + 1); month++)
                    {
                        DataRow dr = dataTable.Select("yearormonth=" + month).FirstOrDefault();
                        result.Data.Add(CreateAccountReportRow(dr, counttype, month, incomeDicList, expenseDicList));
                    }
                }
                else
                {
                    int start = Convert.ToInt32(startyear);
                    int end = Convert.ToInt32(endyear);
                    for (int year = start; year <= end; year++)
                    {
                        DataRow dr = dataTable.Select("yearormonth=" + year).FirstOrDefault();
                        result.Data.Add(CreateAccountReportRow(dr, counttype, year, incomeDicList, expenseDicList));
                    }
                }

                //如果有数据
                if (result.Data.Count > 0)
                {
                    //合计行
                    AccountReportRow total = new AccountReportRow();
                    total.IncomeList = new List<int>();
                    total.IncomeDicList = incomeDicList;

                    total.ExpenseList = new List<int>();
                    total.ExpenseDicList = expenseDicList;
                    total.YearORMonth = "汇总";

                    // The total row sums each list position across all period rows, position 0
                    // included, so the total's position 0 is the overall subtotal. The counts come
                    // from the first row, and every row has the same lengths because all of them
                    // share the same dictionary lists.
                    var incomecount = result.Data[0].IncomeList.Count;
                    var expensecount = result.Data[0].ExpenseList.Count;
                    foreach (var m in result.Data)
                    {
                        total.NetIncome += m.NetIncome;
                    }
                    //收入
                    for (int i = 0; i < incomecount; i++)
                    {
                        int sum = 0;
                        foreach (var m in result.Data)
                        {
                            sum += m.IncomeList[i];
                        }
                        total.IncomeList.Add(sum);
                    }

                    //支出
                    for (int i = 0; i < expensecount; i++)
                    {
                        int sum = 0;
                        foreach (var m in result.Data)
                        {
                            sum += m.ExpenseList[i];
                        }
                        total.ExpenseList.Add(sum);
                    }
                    result.Data.Add(total);
                }

                result.Success = true;

                // MSG describes the header layout in sections split by '#': the period label, then
                // 净收入 (net income), then income with its subtotal and category names joined by
                // commas, then expense in the same form. For example: '月份#净收入#收入 收入小计,A,B#支出
                // 支出小计,C'.
                string msg = (counttype == "1" ? "月份" : "年份") + "#净收入#收入 收入小计";
                foreach (Dic item in incomeDicList)
                {
                    msg += "," + item.DICNAME;
                }
                msg += "#支出 支出小计";
                foreach (Dic item in expenseDicList)
                {
                    msg += "," + item.DICNAME;
                }
                result.MSG = msg;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// 创建记账报表行
        /// </summary>
        /// <returns></returns>
        public AccountReportRow CreateAccountReportRow(DataRow dr, string counttype, int yearormonth, List<Dic> incomeDicList, List<Dic> expenseDicList)
        {
            // Labels the row with its number plus 月 or 年, so 3 in monthly mode gives '3月'. Each
            // list gets one value per category in dictionary order, read from its Sm_ column or 0
            // when dr is null, and then its subtotal is inserted at position 0. For example,
            // incomes 3000 and 2000 become [5000, 3000, 2000], an expense of 1000 becomes [1000,
            // 1000], and NetIncome is 4000.
            AccountReportRow ret = new AccountReportRow();
            ret.YearORMonth = yearormonth + (counttype == "1" ? "月" : "年");
            ret.IncomeList = new List<int>();
            ret.IncomeDicList = incomeDicList;

            ret.ExpenseList = new List<int>();
            ret.ExpenseDicList = expenseDicList;

            foreach (var item in incomeDicList)
            {
                if (dr != null)
                {
                    ret.IncomeList.Add(Convert.ToInt32(dr["Sm_" + item.DICCODE.Replace("-", string.Empty)]));
                }
                else
                {
                    ret.IncomeList.Add(0);
                }
            }
            int IncomeSum = ret.IncomeList.Sum();
            ret.IncomeList.Insert(0, IncomeSum);

            foreach (var item in expenseDicList)
            {
                if (dr != null)
                {
                    ret.ExpenseList.Add(Convert.ToInt32(dr["Sm_" + item.DICCODE.Replace("-", string.Empty)]));
                }
                else
                {
                    ret.ExpenseList.Add(0);
                }
            }
            int ExpenseSum = ret.ExpenseList.Sum();
            ret.ExpenseList.Insert(0, ExpenseSum);

            ret.NetIncome = ret.IncomeList[0] - ret.ExpenseList[0];
            return ret;
        }
        /// <summary>
        /// 记账统计导出
        /// </summary>
        /// <param name="context"></param>
        public void AccountReportExportHND(HttpContext context)
        {
            try
            {
                // Builds a .xls from AccountCount's rows and sends it when DataTableToExcel
                // returns 0 or more, while the entry export above needs more than 0. MSG is passed
                // to DataTableToExcel as well.
                string file = "记账统计导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
                string file2 = context.Server.MapPath("~/Affix/file/") + file;
                ExcelHelper excelHelper = new ExcelHelper(file2);

                string filter = string.Empty;
                var counttype = context.Request["COUNTTYPE"];  //统计类型   1.月份  2.年份
                var startyear = context.Request["STARTYEAR"];  //统计开始年
                var endyear = context.Request["ENDYEAR"];   //统计结束年

                var result = AccountCount(counttype, startyear, endyear);

                System.Data.DataTable dateTable = new System.Data.DataTable();
                dateTable.Columns.Add("年月", typeof(string));
                dateTable.Columns.Add("净收入", typeof(decimal));
                // No rows means nothing is written to the response. This happens when the year
                // range is empty or when AccountCount failed before adding any row.
                if (result.Data.Count == 0) return;
                var item = result.Data[0];
                // Columns are named 收入0, 收入1 and so on, and 支出0 onward, by position and sized from
                // the first row; position 0 holds the subtotal, matching the layout in MSG.
                for (int i = 0; i < item.IncomeList.Count; i++)
                {
                    dateTable.Columns.Add("收入" + i, typeof(decimal));
                }
                for (int i = 0; i < item.ExpenseList.Count; i++)
                {
                    dateTable.Columns.Add("支出" + i, typeof(decimal));
                }
                foreach (AccountReportRow item2 in result.Data)
                {
                    var newRow = dateTable.NewRow();
                    newRow["年月"] = item2.YearORMonth;
                    // Hundredths are shown as two-decimal text, so 37655 becomes '376.55' and -500
                    // becomes '-5.00'.
                    newRow["净收入"] = (item2.NetIncome / (double)100).ToString("F2");
                    for (int i = 0; i < item2.IncomeList.Count; i++)
                    {
                        newRow["收入" + i] = (item2.IncomeList[i] / (double)100).ToString("F2");
                    }
                    for (int i = 0; i < item2.ExpenseList.Count; i++)
                    {
                        newRow["支出" + i] = (item2.ExpenseList[i] / (double)100).ToString("F2");
                    }
                    dateTable.Rows.Add(newRow);
                }
                var code = excelHelper.DataTableToExcel(dateTable, "记账统计", result.MSG, false);
                if (code >= 0)
                {
                    HttpHelper.DownLoadFile(file, file2);
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("对不起，导出异常：" + ex.ToString());
            }
        }
        #endregion
    }
}
