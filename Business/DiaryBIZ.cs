/*
 * Serves the diary module's HTTP requests. Each method reads request parameters, checks the
 * session user against a diary's owner and AUTHTYPE, reads or writes diary rows through the shared
 * database context, and writes a result back. Methods ending in HND only serialize the Result
 * returned by a matching method, so that logic can also be called directly. FetchDiary and
 * FetchDiaryList turn AUTHTYPE and per-item auth records from SettingBIZ into an operation code
 * for the client, and AddDiary saves a diary before its default flag and auth list. ImportDiary
 * reads spreadsheet rows under the same column headers that DiaryExportHND aliases when it builds
 * its Word document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Dornelor;
using Model;
using System.Data.SqlClient;
using Fdb.Common;
using System.Web.SessionState;

namespace Business
{
    public class DiaryBIZ
    {
        /// <summary>
        /// Each DiaryBIZ instance opens its own context on the "fyydbconn" connection name, and
        /// every query and write in this class goes through it.
        /// </summary>
        public Model.Callano_DbContext _Callano_DbContext = new Model.Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        public DocBIZ _DocBIZ = new DocBIZ();
        /// <summary>
        /// Supplies the visibility, editability, auth-list and auth-where checks, keyed by module
        /// number and diary ID, that FetchDiary, FetchDiaryList and AddDiary rely on.
        /// </summary>
        public SettingBIZ _SettingBIZ = new SettingBIZ();
        /// <summary>
        /// Rows per page in FetchDiaryList, echoed back as res.PageSize so the client can derive
        /// the page count from Total.
        /// </summary>
        public int _PageSize = 20;

        /// <summary>
        /// Dates in the JSON are formatted down to the minute, unlike the list handlers, which send
        /// dates only.
        /// </summary>
        public void ViewDiaryHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchDiary(context), "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// Loads one diary in one of two ways. With a GUID it applies access checks. When the
        /// request key RAED_DEFAULT_AUTH is "1" it loads the session user's diary for a date and
        /// the auth list of their default-auth diary. Reserve carries the caller's operation code
        /// as a string, and MSG carries the serialized auth list.
        /// </summary>
        public Result<Diary> FetchDiary(HttpContext context)
        {
            Result<Diary> res = new Result<Diary>();
            string READ_DEFAULTAUTH = context.Request["RAED_DEFAULT_AUTH"];
            string GUID = context.Request["GUID"];
            string TYPE = context.Request["TYPE"]; // webview还是view
            string DATE = context.Request["DATE"];

            Diary _diary = new Diary();
            Diary _defaultDiary = new Diary();
            try
            {
                // "0" is the owner's code, and it survives to the end for the owner because only
                // the non-owner block below changes Reserve.
                res.Reserve = "0";
                if (READ_DEFAULTAUTH != "1")
                {
                    if (string.IsNullOrEmpty(GUID))
                    {
                        res.Success = false;
                        res.ErrorString = "缺少参数！";
                        return res;
                    }
                    _diary = _Callano_DbContext.Diary.Fetch(new Diary { DIAGUID = GUID });
                    if (_diary == null)
                    {
                        res.Success = false;
                        res.ErrorString = "未找到！";
                        return res;
                    }
                    // The owner skips every AUTHTYPE and auth check and goes straight to loading
                    // the auth list.
                    if (_diary.USERID != SessionBIZ.FetchCurrUser().ID) //本人则可以操作
                    {
                        if (_diary.AUTHTYPE == 1) //无权访问
                        {
                            res.Success = false;
                            res.ErrorString = "无权访问！";
                            return res;
                        }
                        // AUTHTYPE 2 and 3 map to Reserve "1" and "2". Any other value, such as 4,
                        // falls through to the per-item visibility check in SettingBIZ.
                        if (_diary.AUTHTYPE == 2) //所有人可以修改
                        {
                            res.Reserve = "1";
                        }
                        else if (_diary.AUTHTYPE == 3) //登录用户可以修改
                        {
                            res.Reserve = "2";
                        }
                        else if (_SettingBIZ.IS_Data_Viewable((int)MODULE.DIARY, _diary.ID.ToInt()))
                        {
                            // A visible item takes Reserve from its auth record's OPTYPE. If
                            // FetchAuth returns null, Reserve stays "0" even though the caller is
                            // not the owner.
                            Model.Auth _auth = _SettingBIZ.FetchAuth((int)MODULE.DIARY, _diary.ID.ToInt());
                            if (_auth != null)
                            {
                                res.Reserve = _auth.OPTYPE.ToInt() + "";
                            }
                        }
                        else
                        {
                            res.Success = false;
                            res.ErrorString = "无权访问！";
                            return res;
                        }
                        // With TYPE "1", a non-owner passes only when Reserve is "2". For example,
                        // AUTHTYPE 2 yields "1" and is rejected here, and so is any auth OPTYPE
                        // other than 2.
                        if (TYPE == "1" && res.Reserve != "2") //只查看状态下，只有可修改的人可以访问
                        {
                            res.Success = false;
                            res.ErrorString = "无权访问！";
                            return res;
                        }
                    }   
                }
                else
                {
                    // This is the diary the user flagged ISDEFAULTAUTH=1. AddDiary clears that
                    // flag on all of the user's diaries before setting it on one.
                    _defaultDiary = _Callano_DbContext.Diary.Fetch(new Diary { ISDEFAULTAUTH = 1, USERID = SessionBIZ.FetchCurrUser().ID.ToInt() });
                    if (_defaultDiary == null)
                    {
                        // With no default diary, MSG is an empty JSON array. If a diary for the
                        // date is found below, MSG is overwritten with that diary's auth list.
                        res.Reserve = "0"; //无默认权限
                        res.MSG = "[]";
                    }

                    // A missing DATE becomes today in yyyy-MM-dd, the same shape DATE_FORMAT
                    // produces in the query, so the two strings can match.
                    if (string.IsNullOrEmpty(DATE))
                    {
                        DATE = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    // DATE_FORMAT compares whole days, so a row stored at any time on that day
                    // matches. The date is bound as @date, and the user ID comes from the session.
                    string selectSQL = "select * from diary where userid=" + SessionBIZ.FetchCurrUser().ID.ToInt() + " and DATE_FORMAT(DATE,'%Y-%m-%d')=@date";
                    NHashtable param = new NHashtable();
                    param.Add("date", DATE);

                    _diary = _Callano_DbContext.Diary.Fetch(selectSQL, param);
                }

                // In the GUID branch _diary cannot be null here, because that case returned
                // earlier. In the default branch it is null when the user has no diary on that
                // date. Data is then left unset, and only the default diary's auth list is
                // returned.
                if (_diary != null)
                {
                    res.Data = new List<Diary>();
                    res.Data.Add(_diary);
                    List<AUTH_JS_JSON> _listAuth_JSON = _SettingBIZ.Fetch_Auth_List((int)MODULE.DIARY, _diary.ID.ToInt());
                    res.MSG = JsonHelper.SerializeObject(_listAuth_JSON);
                }
                else if (_defaultDiary != null)
                {
                    List<AUTH_JS_JSON> _listAuth_JSON = _SettingBIZ.Fetch_Auth_List((int)MODULE.DIARY, _defaultDiary.ID.ToInt());
                    res.MSG = JsonHelper.SerializeObject(_listAuth_JSON);
                }
                // Success is reported even when neither diary exists, in which case Data is unset
                // and MSG may be "[]".
                res.Success = true;
                return res;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
                return res;
            }
        }

        /// <summary>
        /// Lists the distinct years in which the session user has diaries, newest first. Each year
        /// is returned as a key pair with the constant name "0" and the year as value.
        /// </summary>
        public void FetchDiaryYear(HttpContext context)
        {
            Result<IKey> res = new Result<IKey>();
            try
            {
                string sql = "select distinct '0' name,year(date) value from diary where userid=" + SessionBIZ.FetchCurrUser().ID + " order by value desc";
                // The query's name and value columns are converted into IKey objects to form the
                // response list.
                List<IKey> list = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Diary.FetchDataTable(sql)).ToList();
                res.Data = list;
                res.Success = true;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(res));
        }

        /// <summary>
        /// Pages through the diary list. It shows the session user's own diaries or, when FW is
        /// "2", every diary the user may see. It then attaches each row's author name and operation
        /// code.
        /// </summary>
        public void FetchDiaryList(HttpContext context)
        {
            Result<DiaryEX> res = new Result<DiaryEX>();
            try
            {
                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                string PAGEINDEX = context.Request["PAGEINDEX"];
                string KEYWORD = context.Request["KEYWORD"];
                string MEMID = context.Request["MEMID"]; //相关人
                string FW = context.Request["FW"]; //1=仅本人2=所有人
                string ORDERBY = context.Request["ORDERBY"];
                string ORDERTYPE = context.Request["ORDERTYPE"];

                // PAGEINDEX defaults to 1. A non-numeric value makes Convert.ToInt32 throw, and
                // the error comes back through the catch.
                PagedQuery pq = new PagedQuery()
                {
                    IdField = "ID",
                    PageSize = _PageSize,
                    PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX)
                };

                // ORDERBY selects one of seven columns, and ORDERTYPE "0" means descending while
                // anything else means ascending. For example, ORDERBY "3" with ORDERTYPE "0" gives
                // "WEEK desc". The trailing spaces in each case keep the column apart from the
                // direction.
                if (!string.IsNullOrEmpty(ORDERBY))
                {
                    switch (ORDERBY)
                    {
                        case "1":
                            {
                                pq.SortClause = "DATE ";
                                break;
                            }
                        case "2":
                            {
                                pq.SortClause = "LUNARDATE ";
                                break;
                            }
                        case "3":
                            {
                                pq.SortClause = "WEEK ";
                                break;
                            }
                        case "4":
                            {
                                pq.SortClause = "CONTENT2  ";
                                break;
                            }
                        case "5":
                            {
                                pq.SortClause = "USERID  ";
                                break;
                            }
                        case "6":
                            {
                                pq.SortClause = "WEATHER  ";
                                break;
                            }
                        case "7":
                            {
                                pq.SortClause = "MOOD  ";
                                break;
                            }
                    }

                    pq.SortClause += ORDERTYPE == "0" ? "desc" : "asc";
                }
                else
                {
                    // Without ORDERBY, the newest dates come first, and ties are ordered by user
                    // ID.
                    pq.SortClause = "DATE desc,USERID asc";
                }

                Diary _diary = new Diary();
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    // CONTENT2 holds the text AddDiary derives from CONTENT with
                    // BaseHelper.GetHtmlText, so the keyword is matched against that derived text
                    // rather than the stored markup.
                    _diary.CONTENT2 = "%" + KEYWORD + "%";
                }
                // YEAR and MONTH pass through Convert.ToInt32, so only integers are placed into
                // the clause, and a non-numeric value throws into the catch.
                if (!string.IsNullOrEmpty(YEAR))
                {
                    pq.WhereClause = pq.WhereClause + "year(DATE)=" + Convert.ToInt32(YEAR);
                }
                if (!string.IsNullOrEmpty(MONTH))
                {
                    // " and " is added only when a clause already exists. For example, YEAR 2023
                    // with MONTH 5 gives "year(DATE)=2023 and month(DATE)=5".
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " and ";
                    }
                    pq.WhereClause = pq.WhereClause + "month(DATE)=" + Convert.ToInt32(MONTH);
                }
                // With FW "2", a row is visible if the user owns it, if its AUTHTYPE is 2 or 3, or
                // if its AUTHTYPE is 4 and it meets the condition BuildAuthWhere returns. Rows of
                // other users with AUTHTYPE 1 fall outside all four.
                if (FW == "2")
                {
                    if (!string.IsNullOrEmpty(pq.WhereClause))
                    {
                        pq.WhereClause += " AND ";
                    }
                    pq.WhereClause += " (userid=" + SessionBIZ.FetchCurrUser().ID + " OR";
                    pq.WhereClause += " authtype=2 OR";
                    pq.WhereClause += " authtype=3 OR";
                    pq.WhereClause += " (authtype=4 AND";
                    pq.WhereClause = pq.WhereClause + _SettingBIZ.BuildAuthWhere((int)MODULE.DIARY) + "))";

                    // MEMID is a person ID, resolved to a user through the shared usercode. It
                    // narrows the list to that user's diaries. If no user matches, the extra
                    // filter is skipped and the list stays unnarrowed.
                    if (!string.IsNullOrEmpty(MEMID))
                    {
                        Users person = _Callano_DbContext.Users.Fetch("select * from users where usercode=(select usercode from person where id=" + Convert.ToInt32(MEMID) + ")");
                        if (person != null)
                        {
                            pq.WhereClause += " and userid=" + person.ID.ToInt() + "";
                        }
                    }
                }
                else
                {
                    // When FW is anything but "2", the owner filter goes through the Diary filter
                    // object rather than the WhereClause.
                    _diary.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                }

                // Auth records for the whole module are loaded once and matched to rows in memory
                // by DATAID in the loop below.
                List<Model.Auth> listAuth = _SettingBIZ.FetchAuthList((int)MODULE.DIARY); //获取所有的文档授权
                List<Diary> list = _Callano_DbContext.Diary.FetchPageList(_diary, pq);

                // Author names need every author on the page, so the user query adds everyone who
                // wrote a diary matching the same WhereClause. An empty clause means FW was not
                // "2", so every row belongs to the current user, and loading only that user is
                // enough.
                string whereTemp = "";
                if (!string.IsNullOrEmpty(pq.WhereClause))
                {
                    whereTemp = " or id in (select distinct userid from diary where " + pq.WhereClause + ")";
                }

                List<Users> userList = _Callano_DbContext.Users.FetchList("select * from users where id=" + SessionBIZ.FetchCurrUser().ID + whereTemp);

                res.Data = new List<DiaryEX>();
                foreach (Diary p in list)
                {
                    DiaryEX _diaryEX = new DiaryEX(p);
                    Users user = userList.FirstOrDefault(t => t.ID == p.USERID.ToInt());
                    if (user != null)
                    {
                        _diaryEX.USERNAME = user.USERNAME;
                    }
                    // These OPTYPE codes follow FetchDiary's Reserve values: 0 for the owner, -1
                    // for AUTHTYPE 1, 1 and 2 for AUTHTYPE 2 and 3, and otherwise the matching
                    // auth record's OPTYPE. With no record, OPTYPE keeps whatever value DiaryEX
                    // was built with.
                    if (p.USERID == SessionBIZ.FetchCurrUser().ID.ToInt())
                    {
                        _diaryEX.OPTYPE = 0;
                    }
                    else if (_diaryEX.AUTHTYPE == 1) //无权修改
                    {
                        _diaryEX.OPTYPE = -1;
                    }
                    else if (_diaryEX.AUTHTYPE == 2) //所有人可以修改
                    {
                        _diaryEX.OPTYPE = 1;
                    }
                    else if (_diaryEX.AUTHTYPE == 3)
                    {
                        _diaryEX.OPTYPE = 2;
                    }
                    else
                    {
                        Model.Auth _auth = listAuth.FirstOrDefault(t => t.DATAID == p.ID.ToInt());
                        if (_auth != null)
                        {
                            _diaryEX.OPTYPE = _auth.OPTYPE.ToInt();
                        }
                    }
                    res.Data.Add(_diaryEX);
                }

                res.Success = true;
                res.Total = _Callano_DbContext.Diary.FetchCount(pq);
                res.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(res, "yyyy-MM-dd")); 
        }

        /// <summary>
        /// Returns all of the session user's diaries in one month, without paging. Both YEAR and
        /// MONTH are required.
        /// </summary>
        public void FetchDiaryCld(HttpContext context)
        {
            Result<Diary> res = new Result<Diary>();
            try
            {
                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                
                string strWhere = string.Empty;
                // If YEAR or MONTH is missing, the method returns before the final write, so the
                // client gets no JSON body at all.
                if (string.IsNullOrEmpty(YEAR))
                {
                    return;
                }
                if (string.IsNullOrEmpty(MONTH))
                {
                    return;
                }
                strWhere += "year(DATE)=" + Convert.ToInt32(YEAR);
                strWhere += " and ";
                strWhere = strWhere + "month(DATE)=" + Convert.ToInt32(MONTH);

                res.Data = _Callano_DbContext.Diary.FetchList("select * from Diary where " + strWhere + " and userid=" + SessionBIZ.FetchCurrUser().ID);

                res.Success = true;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(res, "yyyy-MM-dd"));
        }

        /// <summary>
        /// Serializes AddDiary's result without a date format, since that result carries only the
        /// GUID and status.
        /// </summary>
        public void AddDiaryHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddDiary(context)));
        }

        /// <summary>
        /// Inserts a new diary, or updates the diary whose GUID is given, then may mark it as the
        /// user's default-auth diary and save or delete its auth records. Data2 returns the diary's
        /// GUID, which a new diary receives here.
        /// </summary>
        public Result<int> AddDiary(HttpContext context)
        {
            Result<int> res = new Result<int>();
            try
            {
                string GUID = context.Request["GUID"];
                string DATE = context.Request["DATE"];
                string WEATHER = context.Request["WEATHER"];
                string MOOD = context.Request["MOOD"];
                string CONTENT = context.Request["CONTENT"];
                string AFFIXGUID = context.Request["AFFIXGUID"];
                string AUTHTYPE = context.Request["AUTHTYPE"];
                string AUTH = context.Request["AUTH"];
                string ISDEFAULTAUTH = context.Request["ISDEFAULTAUTH"];
                string READLOCAL = context.Request["READLOCAL"];

                if (string.IsNullOrEmpty(DATE))
                {
                    res.Success = false;
                    res.ErrorString = "请输入日期!";
                    return res;
                }
                // Content equal to an empty HTML document counts as missing content. Content with
                // any body text passes.
                if (CONTENT == "<html><head></head><body></body></html>")
                {
                    res.Success = false;
                    res.ErrorString = "请输入内容!";
                    return res;
                }

                Diary _diary = new Diary();
                // Without a GUID, a new diary gets a fresh one. A supplied GUID must match a row,
                // unless READLOCAL is set, in which case a new diary is created under the supplied
                // GUID.
                if (string.IsNullOrEmpty(GUID))
                {
                    GUID = Guid.NewGuid().ToString();
                }
                else
                {
                    _diary = _Callano_DbContext.Diary.Fetch(new Diary { DIAGUID = GUID });
                    if (_diary == null)
                    {
                        if (string.IsNullOrEmpty(READLOCAL))
                        {
                            res.Success = false;
                            res.ErrorString = "无此GUID!";
                            return res;
                        }
                        else
                        {
                            _diary = new Diary();
                        }
                    }
                    else if (_diary.USERID != SessionBIZ.FetchCurrUser().ID && !_SettingBIZ.IS_Data_Editable((int)MODULE.DIARY, _diary.ID.ToInt(), _diary.AUTHTYPE))
                    {
                        // A non-owner gets here only when IS_Data_Editable, given the diary's ID
                        // and AUTHTYPE, refuses the edit.
                        res.Success = false;
                        res.ErrorString = "无权访问！";
                        return res;
                    }
                }

                _diary.DATE = ConvertHelper.stringToDateTime(DATE);
                // The lunar date and weekday are recomputed from DATE on every save, so changing
                // the date keeps all three consistent.
                _diary.LUNARDATE = CnCanlendar_nongli.GetChineseDateTime(_diary.DATE.ToDateTime());
                if (!string.IsNullOrEmpty(WEATHER))
                {
                    _diary.WEATHER = Convert.ToInt32(WEATHER);
                }
                if (!string.IsNullOrEmpty(MOOD))
                {
                    _diary.MOOD = Convert.ToInt32(MOOD);
                }

                // READLOCAL "TRUE" replaces the posted CONTENT with a RequestData row keyed by the
                // diary GUID. If no row exists, the posted value is kept. Either way the content
                // is URL-decoded next.
                if (!string.IsNullOrEmpty(READLOCAL) && "TRUE".Equals(READLOCAL))
                {
                    RequestData _RequestData = _Callano_DbContext.RequestData.Fetch(new RequestData { RequestId = GUID });
                    if (_RequestData != null)
                    {
                        CONTENT = _RequestData.RequestContent;
                    }
                }
                CONTENT = System.Web.HttpUtility.UrlDecode(CONTENT); 
                _diary.CONTENT = CONTENT;
                // CONTENT2 is the derived text that FetchDiaryList searches by keyword and can
                // sort by.
                _diary.CONTENT2 = BaseHelper.GetHtmlText(_diary.CONTENT);
                _diary.WEEK = BaseHelper.CaculateWeekDay(_diary.DATE.ToDateTime());
                _diary.EDITTIME = DateTime.Now;

                ExecuteResult result = new ExecuteResult();
                // Only a row loaded from the database has a positive ID. A new Diary, including
                // the READLOCAL fallback, takes the insert branch.
                if (_diary.ID > 0)
                {
                    // On update, only the owner may change AUTHTYPE, so other editors keep the
                    // stored value.
                    if (SessionBIZ.FetchCurrUser().ID.ToInt() == _diary.USERID) //本人则可以操作授权
                    {
                        _diary.AUTHTYPE = Convert.ToInt32(AUTHTYPE);
                    }
                    // On update, AFFIXGUID is stored only when it contains an underscore, and then
                    // with every underscore removed, so "ab_cd" becomes "abcd". Any other value
                    // leaves the stored one unchanged.
                    if (!string.IsNullOrEmpty(AFFIXGUID) && AFFIXGUID.Contains("_"))
                    {
                        _diary.AFFIXGUID = AFFIXGUID.Replace("_", string.Empty);
                    }

                    result = _Callano_DbContext.Diary.Update(_diary);
                }
                else
                {
                    _diary.AFFIXGUID = AFFIXGUID;
                    _diary.AUTHTYPE = Convert.ToInt32(AUTHTYPE);
                    _diary.DIAGUID = GUID;
                    _diary.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                    _diary.ADDTIME = DateTime.Now;

                    result = _Callano_DbContext.Diary.Insert(_diary);
                    if (result.Success)
                    {
                        // The new ID is copied back because the default-flag update and the auth
                        // records below are keyed by it.
                        _diary.ID = result.ID;
                    }
                }
                if (result.Success)
                {
                    res.Data2 = new List<string>();
                    res.Data2.Add(_diary.DIAGUID);
                    // Default-flag and auth changes run only for the owner. For anyone else the
                    // save result is returned as it stands.
                    if (SessionBIZ.FetchCurrUser().ID.ToInt() == _diary.USERID) //本人则可以操作
                    {
                        if (ISDEFAULTAUTH == "1")
                        {
                            // The flag is first cleared on all of the user's diaries, then set on
                            // this one by a second update, so FetchDiary's default lookup finds
                            // this diary. A failure at either step returns at once with the diary
                            // already saved.
                            result = _Callano_DbContext.Diary.ExecuteSQLWithResult("update diary set isdefaultauth=0 where userid=" + _diary.USERID);
                            if (!result.Success)
                            {
                                res.Success = result.Success;
                                res.ErrorString = result.ResultString;
                                return res;
                            }
                            _diary.ISDEFAULTAUTH = 1;
                            result = _Callano_DbContext.Diary.Update(_diary);
                            if (!result.Success)
                            {
                                res.Success = result.Success;
                                res.ErrorString = result.ResultString;
                                return res;
                            }
                        }
                        if (!string.IsNullOrEmpty(AUTH))
                        {
                            // AUTHTYPE "4" saves the posted AUTH list, and any other type deletes
                            // the diary's auth records. Both happen only when AUTH is non-empty.
                            if (AUTHTYPE == "4") //授权
                            {
                                if (SessionBIZ.FetchCurrUser().ID.ToInt() == _diary.USERID) //本人则可以操作
                                {
                                    result = _SettingBIZ.SaveAuth(AUTH, (int)MODULE.DIARY, _diary.ID.ToInt());
                                }
                            }
                            else //删除
                            {
                                result = _SettingBIZ.DelAuth((int)MODULE.DIARY, _diary.ID.ToInt());
                            }
                        }
                    }
                }
                // result holds the last operation that ran: the save, the default-flag update, or
                // the auth save or delete.
                res.Success = result.Success;
                res.ErrorString = result.ResultString;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
            }
            return res;
        }

        public void DelDiaryHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelDiary(context)));
        }

        /// <summary>
        /// Deletes a diary by GUID for its owner only. A diary owned by someone else gets the same
        /// not-found response as a missing GUID.
        /// </summary>
        public Result DelDiary(HttpContext context)
        {
            Result res = new Result();
            try
            {
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    res.Success = false;
                    res.ErrorString = "缺少参数！";
                    return res;
                }
                Diary _diary = _Callano_DbContext.Diary.Fetch(new Diary { DIAGUID = GUID });
                if (_diary == null)
                {
                    res.Success = false;
                    res.ErrorString = "未找到！";
                    return res;
                }
                if (_diary.USERID != SessionBIZ.FetchCurrUser().ID) //本人则可以操作
                {
                    res.Success = false;
                    res.ErrorString = "未找到！";
                    return res;
                }

                ExecuteResult result = _Callano_DbContext.Diary.Delete(_diary.ID.ToInt());

                res.Success = result.Success;
                res.ErrorString = result.ResultString;
                return res;
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
                return res;
            }
        }

        /// <summary>
        /// Passes null so ImportDiary first uploads the file from this request.
        /// </summary>
        public void ImportDiaryHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportDiary(context, null)));
        }

        /// <summary>
        /// Uses a file already handled by DocBIZ.UploadOK. When its URL is empty, nothing is
        /// written to the response.
        /// </summary>
        public void UploadDiaryOKHND(HttpContext context)
        {
            FileURL file = _DocBIZ.UploadOK(context);
            if (!string.IsNullOrEmpty(file.url))
            {
                HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ImportDiary(context, file)));
            }
        }

        /// <summary>
        /// Checks every row before inserting any, so one bad row rejects the whole file. An insert
        /// failure partway through leaves the earlier rows inserted.
        /// </summary>
        public Result ImportDiary(HttpContext context, FileURL fileURL)
        {
            Result res = new Result();
            try
            {
                if (fileURL == null)
                {
                    fileURL = _DocBIZ.Upload(context);
                }
                // Maps the site-relative upload URL to a disk path, and the helper is disposed
                // when the using block ends.
                using (ExcelHelper _ExcelHelper = new ExcelHelper(context.Server.MapPath("~" + fileURL.url)))
                {
                    DataTable dt = _ExcelHelper.ExcelToDataTable(string.Empty, true);
                    // i numbers data rows from 1 for the error messages. For example, an empty
                    // date in the third data row is reported as row 3.
                    int i = 1;

                    foreach (DataRow r in dt.Rows)
                    {
                        string DATE = r["日期"].ToString();
                        string CONTENT = r["内容"].ToString();

                        if (string.IsNullOrEmpty(DATE))
                        {
                            res.Success = false;
                            res.ErrorString = "第" + i + "行日期为空！";
                            return res;
                        }
                        try
                        {
                            // Parses only to check the format. The insert loop parses the value
                            // again.
                            Convert.ToDateTime(DATE);
                        }
                        catch
                        {
                            res.Success = false;
                            res.ErrorString = "第" + i + "行日期格式不对！";
                            return res;
                        }
                        if (string.IsNullOrEmpty(CONTENT))
                        {
                            res.Success = false;
                            res.ErrorString = "第" + i + "行内容为空！";
                            return res;
                        }
                        i++;
                    }

                    foreach (DataRow r in dt.Rows)
                    {
                        DateTime _date = Convert.ToDateTime(r["日期"].ToString());
                        string CONTENT = r["内容"].ToString();

                        Diary _diary = new Diary();
                        _diary.DATE = _date;
                        _diary.DIAGUID = Guid.NewGuid().ToString();
                        _diary.LUNARDATE = CnCanlendar_nongli.GetChineseDateTime(_date);
                        _diary.WEEK = BaseHelper.CaculateWeekDay(_date);
                        _diary.CONTENT = CONTENT;
                        // Imported content is stored unchanged in both CONTENT and CONTENT2,
                        // whereas AddDiary derives CONTENT2 from CONTENT. AUTHTYPE is left at the
                        // Diary default.
                        _diary.CONTENT2 = CONTENT;
                        _diary.ADDTIME = DateTime.Now;
                        _diary.EDITTIME = DateTime.Now;
                        _diary.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();

                        ExecuteResult result = _Callano_DbContext.Diary.Insert(_diary);
                        if (!result.Success)
                        {
                            res.Success = false;
                            res.ErrorString = result.ResultString;
                            return res;
                        }
                    }

                    res.Success = true;
                    return res;
                }
            }
            catch (Exception ex)
            {
                res.Success = false;
                res.ErrorString = ex.ToString();
                return res;
            }
        }

        /// <summary>
        /// Exports the session user's diaries, filtered by year, month and keyword, into a
        /// timestamped .docx built from one combined HTML document.
        /// </summary>
        public void DiaryExportHND(HttpContext context)
        {
            try
            {
                string fileName = string.Empty;
                fileName = "日志导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".docx";

                string wherestr = string.Empty;

                string YEAR = context.Request["YEAR"];
                string MONTH = context.Request["MONTH"];
                string KEYWORD = context.Request["KEYWORD"];

                // The user filter comes first, so every optional filter can be appended after "
                // and ".
                wherestr = "userid=" + SessionBIZ.FetchCurrUser().ID;
                if (!string.IsNullOrEmpty(YEAR))
                {
                    wherestr += " and ";
                    wherestr = wherestr + "year(DATE)=" + Convert.ToInt32(YEAR);
                }
                if (!string.IsNullOrEmpty(MONTH))
                {
                    wherestr += " and ";
                    wherestr = wherestr + "month(DATE)=" + Convert.ToInt32(MONTH);
                }
                if (!string.IsNullOrEmpty(KEYWORD))
                {
                    wherestr += " and ";
                    wherestr += "content2 like @content2";
                }

                NHashtable param = new NHashtable();
                param.Add("content2", "%" + KEYWORD + "%");

                // The column aliases are the same headers ImportDiary reads from a spreadsheet,
                // and they are also the names the loop below reads.
                string sql = "select date_format(date, '%Y-%m-%d') as 日期,content as 内容 from diary where " + wherestr + " order by date asc";

                DataTable dt = _Callano_DbContext.Diary.FetchDataTable(sql,param);

                string htmlStr = string.Empty;

                // Each diary adds its date, a line break, its content and a blank line, in
                // ascending date order.
                foreach (DataRow r in dt.Rows)
                {
                    htmlStr += r["日期"];
                    htmlStr += "<br/>";

                    htmlStr += r["内容"];
                    htmlStr += "<br/><br/>";
                }

                // Stored content can be a full HTML document, since AddDiary's empty check
                // compares against one. The wrappers are stripped from the joined text so that one
                // wrapper can surround everything. For example,
                // "<html><head></head><body>Hi</body></html>" reduces to "Hi".
                htmlStr  = htmlStr.Replace("<html>", "");
                htmlStr = htmlStr.Replace("</html>", "");
                htmlStr = htmlStr.Replace("<head></head><body>", "");
                htmlStr = htmlStr.Replace("</body>", "");

                htmlStr = "<html><head></head><body>" + htmlStr;
                htmlStr += "</body></html>";

                DocxHelper.HtmlToWord( fileName,htmlStr);
            }
            catch (Exception ex)
            {
                // On failure, plain text is written to the response instead of a document.
                context.Response.Write("对不起，导出异常：" + ex.ToString());
            }
        }
    }
}
