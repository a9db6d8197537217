/*
 * Looks up and maintains per-user dictionary (category) entries in the dic table, grouped by a
 * dictype code. Most lookups go through FetchDicList(int, string, string), which builds SQL
 * filtered by type code, an optional raw where clause and owner-or-system rows; callers then pick
 * a match in memory by name, code or parent id. The HTTP handlers read request parameters, map
 * public type keys to dictype codes, check ownership against the session user and write a JSON
 * Result. Team categories are flattened by walking PID links, and CreateDefaultDic copies template
 * rows (userid 0) for a new user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Fdb.Common;
using Model;
using System.Web;
using Dornelor;
using Fdb;

namespace Business
{
    public class DicBIZ
    {
        /// <summary>
        /// One context per DicBIZ instance, shared by every query and write below; built from the
        /// connection name "fyydbconn".
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        #region 按字典类型（编码）返回代码（值或者ID）
        /// <summary>
        /// Returns the code of the first entry with exactly this name in the session user's list,
        /// or null when there is none.
        /// </summary>
        public string FetchDicVal(string dictypeCODE, string dicname)
        {
            var dicModel = FetchDic(dictypeCODE, dicname);
            return dicModel == null ? null : dicModel.DICCODE;
        }
        //取得
        public Dic FetchDic(string dictypeCODE, string dicname)
        {
            // Loads the whole type list for the session user, already ordered by dicorder, so with
            // duplicate names the one with the lowest dicorder wins.
            return FetchDicList(dictypeCODE).Where(p => p.DICNAME == dicname).FirstOrDefault();
        }
        /// <summary>
        /// Same pattern as the name lookup, matching DICCODE instead.
        /// </summary>
        public Dic FetchDicByCode(string dictypeCODE, string diccode)
        {
            return FetchDicList(dictypeCODE).Where(p => p.DICCODE == diccode).FirstOrDefault();
        }
        /// <summary>
        /// Restricts the code match to one parent; pid 0 matches only top-level entries.
        /// </summary>
        public Dic FetchDic(string dictypeCODE, int pid, string diccode)
        {
            return FetchDicList(dictypeCODE).Where(p => (p.DICCODE == diccode) && (p.PID == pid)).FirstOrDefault();
        }
        /// <summary>
        /// Name match within one parent; pid 0 matches only top-level entries.
        /// </summary>
        public Dic FetchDicByName(string dictypeCODE, int pid, string dicName)
        {
            return FetchDicList(dictypeCODE).Where(p => (p.DICNAME == dicName) && (p.PID == pid)).FirstOrDefault();
        }
        /// <summary>
        /// Queries the database for a single row instead of filtering a list. The pid filter is
        /// added only when pid &gt; 0, so 0 here means any parent, unlike the in-memory overload
        /// where 0 means top level.
        /// </summary>
        public Dic FetchDic(int userid, string dictypeCODE, int pid, string diccode)
        {
            string strsql = "select * from dic where dictypeid=(select id from dictype where dictype_code='" + EscapeSql(dictypeCODE) + "' limit 1)";
            strsql += " and diccode='" + EscapeSql(diccode) + "' and (userid=" + userid + " or issys=1)";
            if (pid > 0)
            {
                strsql += " and pid=" + pid;
            }
            return _Callano_DbContext.Dic.Fetch(strsql);
        }
        /// <summary>
        /// Explicit user id; passing 0 reaches FetchDicList with no owner filter, so rows of every
        /// user are searched.
        /// </summary>
        public Dic FetchDic(int userid, string dictypeCODE, string diccode)
        {
            return FetchDicList(userid, dictypeCODE, string.Empty).Where(p => p.DICCODE == diccode).FirstOrDefault();
        }
        public List<Dic> FetchDicList(string dictypeCODE)
        {
            // Needs a current session user; its ID becomes the owner filter.
            return FetchDicList(SessionBIZ.FetchCurrUser().ID.ToInt(), dictypeCODE, string.Empty);
        }

        /// <summary>
        /// First row of the filtered list, i.e. the lowest dicorder, or null.
        /// </summary>
        public Dic FetchDicByWhere(string dictypeCODE, string where)
        {
            var o = FetchDicList(dictypeCODE, where);
            return o.FirstOrDefault();

        }

        public List<Dic> FetchDicList(string dictypeCODE, string where)
        {
            // The where text is passed through unchanged and becomes part of the SQL.
            return FetchDicList(SessionBIZ.FetchCurrUser().ID.ToInt(), dictypeCODE, where);
        }

        /// <summary>
        /// 取得某人的字典
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="dictypeCODE"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<Dic> FetchDicList(int userid, string dictypeCODE, string where)
        {
            List<Dic> diclist = new List<Dic>();
            // The type code is quoted through EscapeSql; the where clause is appended raw, so it
            // must be a complete SQL predicate, and " and " is added only when it is non-empty.
            string strsql = "select * from dic where dictypeid=(select id from dictype where dictype_code='" + EscapeSql(dictypeCODE) + "')";
            if (!string.IsNullOrEmpty(where))
            {
                strsql += " and ";
            }
            strsql += where;
            // userid 0 skips ownership entirely. Example: FetchDicList(5, "TEAM", "pid=0") yields
            // "... dictype_code='TEAM') and pid=0 and (userid=5 or issys=1) order by dicorder
            // asc".
            if (userid == 0)
            {
                strsql += " order by dicorder asc";
            }
            else
            {
                strsql += " and (userid=" + userid + " or issys=1) order by dicorder asc";
            }
            diclist = _Callano_DbContext.Dic.FetchList(strsql);
            return diclist;
        }
        /// <summary>
        /// 使用绑定可以扩展pid
        /// </summary>
        /// <param name="dictypeCODE"></param>
        /// <returns></returns>
        public List<DicEX> FetchDicEXList(string dictypeCODE)
        {
            List<DicEX> diclist = new List<DicEX>();
            // Re-applies the owner-or-system condition in memory, reading the session user once
            // per element.
            foreach (var p in FetchDicList(dictypeCODE).Where(p => (p.USERID == SessionBIZ.FetchCurrUser().ID.ToInt() || p.ISSYS == 1)).ToList())
            {

                // Copies the fields a binding needs, adds the requested type code and widens PID
                // to long.
                DicEX d = new DicEX();
                d.DICTYPECODE = dictypeCODE;
                d.DICCODE = p.DICCODE;
                d.DICNAME = p.DICNAME;
                d.ID = p.ID;
                d.PID = p.PID.ToLong();
                d.DICGUID = p.DICGUID;
                d.PDICGUID = p.PDICGUID;
                diclist.Add(d);
            }
            return diclist;
        }

        /// <summary>
        /// 获取某个分类下所有子分类列表
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<Dic> FetchDicListByOne(Dic dic)
        {
            // Loads every TEAM entry owned by the entry's USERID, which is the pool both the
            // upward walk and the recursion search.
            List<Dic> dics = _Callano_DbContext.Dic.FetchList("select * from dic where dictypeid=(select id from dictype where dictype_code='TEAM') and userid=" + dic.USERID);
            Dic topdic = dic;
            // Climbs PID links to the root. Example: start at ID 7 with PID 3; ID 3 has PID 0, so
            // the loop stops with topdic = ID 3.
            while (topdic != null && topdic.PID > 0)
            {
                topdic = dics.Where(p => p.ID.ToInt() == topdic.PID).FirstOrDefault();
            }
            // A parent missing from the pool makes topdic null; the walk then restarts from the
            // original entry.
            if (topdic == null)
            {
                topdic = dic;
            }
            return FetchDicListByOne(topdic, dics);

        }
        /// <summary>
        /// 递归分类
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<Dic> FetchDicListByOne(Dic dic, List<Dic> all_diclist)
        {
            // Collects the start entry's descendants depth-first from the supplied pool.
            List<Dic> newdiclist = new List<Dic>();
            // Only a top-level start entry is included itself; for a child start only its
            // descendants are returned.
            if (dic.PID == 0)
            {
                newdiclist.Add(dic);
            }
            // Each child is added, followed by its own descendants. Every level is re-sorted by
            // DICORDER, so the result follows dicorder, not tree shape: root A(1) with children
            // B(3) and C(2), and B's child D(0), gives D, A, C, B.
            foreach (var p in all_diclist.Where(p => p.PID == dic.ID.ToInt()).ToList())
            {
                newdiclist.Add(p);
                foreach (var c in FetchDicListByOne(p, all_diclist))
                {
                    newdiclist.Add(c);
                }
            }
            return newdiclist.OrderBy(p=>p.DICORDER).ToList()	;

        }
        #endregion
        /// <summary>
        /// HTTP handler reading DICTYPE, KEYWORD and SHOWINBOX and writing a JSON Result of
        /// entries.
        /// </summary>
        public void FetchDicList(HttpContext context)
        {
            Result<Dic> result = new Result<Dic>();
            try
            {
                string DICTYPE = context.Request["DICTYPE"];
                string keyword = context.Request["KEYWORD"];
                string showinbox = context.Request["SHOWINBOX"]; //团队共享文件


                // Maps the public key to a dictype code; an unknown or missing key returns before
                // any response is written.
                switch (DICTYPE)
                {
                    case "plan":
                        DICTYPE = "JHFL";
                        break;
                    case "events":
                        DICTYPE = "SJ";
                        break;
                    case "accounts":
                        DICTYPE = "SZ";
                        break;
                    case "account_book":
                        DICTYPE = "ZBFL";
                        break;
                    case "doc":
                        DICTYPE = "WJLX";
                        break;
                    case "affix":
                        DICTYPE = "FJLX";
                        break;
                    case "person":
                        DICTYPE = "RYFL";
                        break;
                    case "log":
                        DICTYPE = "MKFL";
                        break;
                    case "team":
                        DICTYPE = "TEAM";
                        break;
                    default:
                        return;
                }
                // For teams with SHOWINBOX "true", only a non-blank keyword triggers a query,
                // returning top-level teams owned by other users; otherwise Data is left
                // unassigned.
                if (DICTYPE == "TEAM")
                {
                    if (showinbox == "true")
                    {
                        if (!string.IsNullOrEmpty(keyword) && keyword.Trim() != "")
                        {
                            string strsql = "select * from dic where dictypeid=(select id from dictype where dictype_code='" + DICTYPE + "')";
                            strsql += " and pid=0 and userid<>" + SessionBIZ.FetchCurrUser().ID + " order by dicorder asc";
                            result.Data = _Callano_DbContext.Dic.FetchList(strsql);
                        }
                    }
                    else
                    {
                        result.Data = FetchDicList(DICTYPE);
                    }
                }
                else
                {
                    result.Data = FetchDicList(DICTYPE);
                }

                #region
                // Keeps entries whose name contains the keyword, then sets each PID to 0 in memory
                // so matches come back as a flat top-level list; nothing is saved.
                if (!string.IsNullOrEmpty(keyword) && result.Data != null)
                {
                    result.Data = result.Data.Where(p => p.DICNAME.IndexOf(keyword) > -1).ToList();
                    foreach (var d in result.Data)
                    {
                        d.PID = 0;
                    }
                }
                #endregion
                result.Success = true;
            }
            catch (Exception ex)
            {
                // The full exception text is returned to the caller in ErrorString.
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            // Dates in the entries are serialized as yyyy-MM-dd.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd"));
        }

        /// <summary>
        /// 添加编辑分类
        /// </summary>
        /// <param name="context"></param>
        public void AddDicHND(HttpContext context)
        {
            // Writes AddDic's result as JSON.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(AddDic(context)));
        }

        /// <summary>
        ///  添加编辑分类
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Result<int> AddDic(HttpContext context)
        {
            // Edits the entry named by GUID when one is given; otherwise inserts a new entry under
            // DICTYPE, optionally below PGUID.
            Result<int> result = new Result<int>();
            try
            {
                //ID 唯一
                string GUID = context.Request["GUID"];
                string PGUID = context.Request["PGUID"];
                string FLMC = context.Request["FLMC"];
                string DICTYPE = context.Request["DICTYPE"];
                string STAR = context.Request["STAR"];
                string SORT = context.Request["SORT"];
                #region 验证
                if (string.IsNullOrEmpty(FLMC))
                {
                    result.Success = false;
                    result.ErrorString = "请输入分类名称!";
                    return result;
                }
                // Fails only when all three are empty; a request with just PGUID passes here.
                if (string.IsNullOrEmpty(GUID) && string.IsNullOrEmpty(PGUID) && string.IsNullOrEmpty(DICTYPE))
                {
                    result.Success = false;
                    result.ErrorString = "参数无效!";
                    return result;
                }
                // SORT is optional but must be an integer when present.
                if (!string.IsNullOrEmpty(SORT) && !ValidateHelper.IsInt(SORT))
                {
                    result.Success = false;
                    result.ErrorString = "排序号格式不对!";
                    return result;
                }
                #endregion
                //Dictype_code
                string dictype_code = "error!!!";
                // This mapping has no "affix" or "log" case. An unmapped or missing key keeps the
                // placeholder, which then drives the dictype lookup and the TEAM and ZBFL checks
                // below, so edits sent without DICTYPE skip both of those.
                switch (DICTYPE)
                {
                    case "plan":
                        dictype_code = "JHFL";
                        break;
                    case "events":
                        dictype_code = "SJ";
                        break;
                    case "accounts":
                        dictype_code = "SZ";
                        break;
                    case "account_book":
                        dictype_code = "ZBFL";
                        break;
                    case "doc":
                        dictype_code = "WJLX";
                        break;
                    case "person":
                        dictype_code = "RYFL";
                        break;
                    case "team"://团队列表
                        dictype_code = "TEAM";
                        break;
                }
                #region
                Dic model = new Dic();
                // Edit path: the row must exist and belong to the session user; both failures
                // return the same message. Its type and parent are kept, and PGUID is ignored.
                if (!string.IsNullOrEmpty(GUID))
                {
                    model = _Callano_DbContext.Dic.Fetch(new Dic() { DICGUID = GUID });
                    if (model == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }
                else
                {
                    // Insert path: the dictype must exist. An unknown PGUID leaves PID at the new
                    // object's default.
                    Dictype dictype = _Callano_DbContext.Dictype.Fetch(new Dictype() { DICTYPE_CODE = dictype_code });
                    if (dictype == null)
                    {
                        result.Success = false;
                        result.ErrorString = "分类不存在!";
                        return result;
                    }
                    model.DICTYPEGUID = dictype.DICGUID;
                    model.DICTYPEID = dictype.ID.ToInt();
                    if (!string.IsNullOrEmpty(PGUID))
                    {
                        Dic pModel = _Callano_DbContext.Dic.Fetch(new Dic() { DICGUID = PGUID });
                        if (pModel != null)
                        {
                            model.PID = pModel.ID.ToInt();
                            model.PDICGUID = pModel.DICGUID;
                        }
                    }
                    else
                    {
                        model.PID = 0;
                    }
                }
                #endregion 
                // Applied on both paths: ISSYS is forced to 0, the owner becomes the session user,
                // and ADDTIME is reset even on edit.
                model.DICNAME = FLMC;
                model.DICSTATUS = 1;
                // Convert.ToInt32(null) gives 0, so a missing STAR means not starred; non-numeric
                // text throws and is caught below.
                model.ISSTAR = Convert.ToInt32(STAR);
                model.ISSYS = 0;
                // Without SORT an edited entry keeps its stored order.
                if (!string.IsNullOrEmpty(SORT))
                {
                    model.DICORDER = Convert.ToInt32(SORT);
                }
                model.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                model.ADDTIME = DateTime.Now;
                model.EDITTIME = DateTime.Now;

                ExecuteResult r = new ExecuteResult();
                // Only rows loaded in the edit path have an ID above 0.
                if (model.ID > 0)
                {
                    r = _Callano_DbContext.Dic.Update(model);
                }
                else
                {
                    // DICCODE starts as the GUID. Once the insert returns the ID, a second Update
                    // saves it, and for TEAM rows DICCODE is rewritten to that ID first.
                    model.DICGUID = Guid.NewGuid().ToString();
                    model.DICCODE = model.DICGUID;
                    r = _Callano_DbContext.Dic.Insert(model);
                    if (r.Success)
                    {
                        model.ID = r.ID;
                        if (dictype_code == "TEAM") model.DICCODE = model.ID.ToString(); //团队编码即其ID（Team.TEAMCODE按ID取团队）
                        r = _Callano_DbContext.Dic.Update(model);
                    }
                }
                // Reflects the last insert or update, before any star adjustment.
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                if (r.Success == true)
                {
                    // For account books: saving an unstarred book stars the user's book named 默认账本
                    // in that type; saving a starred one, e.g. ID 12, unstars every other one
                    // (id<>12). This update's outcome is not copied into result.
                    if (dictype_code == "ZBFL")
                    {
                        string strsql;
                        if (model.ISSTAR == 0)
                        {
                            strsql = "update Dic set ISSTAR=1 where dictypeid=" + model.DICTYPEID + " and dicname='默认账本' and userid=" + SessionBIZ.FetchCurrUser().ID.ToInt();
                        }
                        else
                        {
                            strsql = "update Dic set ISSTAR=0 where dictypeid=" + model.DICTYPEID + " and id<>" + model.ID + " and userid=" + SessionBIZ.FetchCurrUser().ID.ToInt();
                        }
                        r = _Callano_DbContext.Dic.ExecuteSQLWithResult(strsql);
                    }
                    result.Data = new List<int>();
                    result.Data.Add(model.ID.ToInt());
                    // Sets the shared _IsLoad flag after a successful save.
                    Fdb.Sqlite.fetchdic._IsLoad = true;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        /// <summary>
        /// 分类
        /// </summary>
        /// <param name="context"></param>
        public void ViewDicHND(HttpContext context)
        {
            // Serializes FetchDic's result with dates as yyyy-MM-dd HH:mm.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchDic(context), "yyyy-MM-dd HH:mm"));
        }

        /// <summary>
        /// 获取分类
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Result<Dic> FetchDic(HttpContext context)
        {
            // Returns the entry named by GUID as a one-element list.
            Result<Dic> resultDic = new Result<Dic>();
            try
            {
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    resultDic.Success = false;
                    resultDic.ErrorString = "缺少参数！";
                    return resultDic;
                }
                Dic model = _Callano_DbContext.Dic.Fetch(new Dic() { DICGUID = GUID });
                if (model == null)
                {
                    resultDic.Success = false;
                    resultDic.ErrorString = "未找到！";
                    return resultDic;
                }
                // A foreign entry gets the same message as a missing one.
                if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    resultDic.Success = false;
                    resultDic.ErrorString = "未找到！";
                    return resultDic;
                }
                resultDic.Success = true;
                resultDic.Data = new List<Dic>();
                resultDic.Data.Add(model);
                return resultDic;
            }
            catch (Exception ex)
            {
                resultDic.Success = false;
                resultDic.ErrorString = ex.ToString();
                return resultDic;
            }
        }

        /// <summary>
        ///  删除分类
        /// </summary>
        /// <param name="context"></param>
        public void DelDicHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(DelDic(context)));
        }

        /// <summary>
        /// 删除分类
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Result DelDic(HttpContext context)
        {
            // Deletes the entry named by GUID after the ownership check and, for account books, a
            // usage check.
            Result result = new Result();
            try
            {
                string GUID = context.Request["GUID"];
                if (string.IsNullOrEmpty(GUID))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }
                Dic model = _Callano_DbContext.Dic.Fetch(new Dic() { DICGUID = GUID });
                if (model == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (model.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                // Resolves the entry's type by id to learn its code.
                Dictype dictype = _Callano_DbContext.Dictype.Fetch(model.DICTYPEID.ToLong());
                if (dictype == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到dictype！";
                    return result;
                }
                if (dictype.DICTYPE_CODE == "ZBFL")
                {
                    // Counts the user's Account rows whose bookcode equals this book's DICCODE; a
                    // null or empty count is treated as zero, and any positive count blocks the
                    // delete.
                    var Count = _Callano_DbContext.Account.FetchDataObject("select count(1) from Account where userid=" + SessionBIZ.FetchCurrUser().ID.ToInt() + " and bookcode='" + EscapeSql(model.DICCODE) + "'");
                    if (Count != null && Count.ToString() != null && Count.ToString() != string.Empty)
                    {
                        if (Convert.ToInt32(Count.ToString()) > 0)
                        {
                            result.Success = false;
                            result.ErrorString = "该账本下有数据，无法删除！";
                            return result;
                        }
                    }
                }
                // Deletes by ID and reports the database result as is.
                ExecuteResult r = _Callano_DbContext.Dic.Delete(model.ID.ToInt());
                result.Success = r.Success;
                result.ErrorString = r.ResultString;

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
        /// Doubles single quotes so a value stays inside its quoted SQL literal: O'Neil becomes
        /// O''Neil. Null stays null and concatenates as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 创建默认的字典
        /// <summary>
        /// 新注册用户创建默认的字典
        /// </summary>
        /// <param name="user"></param>
        public ExecuteResult CreateDefaultDic(Users user)
        {
            // Copies template entries (userid 0 in custom dictypes) to a new user, parents first,
            // then their children.
            ExecuteResult result = new ExecuteResult();
            List<Dic> diclist = new List<Dic>();
            string strsql = "select * from dic where dictypeid in (select id from dictype where ISCUSTOM=1) and userid=0 order by dicorder asc";
            diclist = _Callano_DbContext.Dic.FetchList(strsql);
            foreach (var dic in diclist)
            {
                // Only top-level templates drive the loop. Children are gathered before the
                // parent's ID is overwritten, because they are matched on the template ID.
                if (dic.PID == 0)
                {
                    List<Dic> dics = diclist.Where(p => p.PID == dic.ID.ToInt()).ToList();
                    // System parents (ISSYS 1) are not copied; their ID stays the template ID, so
                    // copied children attach to the shared system parent.
                    if (dic.ISSYS == 0)
                    {
                        dic.ID = 0;
                        // The copied template named 默认账本 is starred.
                        if (dic.DICNAME == "默认账本")
                        {
                            dic.ISSTAR = 1;
                        }
                        dic.USERID = user.ID.ToInt();
                        dic.ADDTIME = DateTime.Now;
                        dic.EDITTIME = DateTime.Now;
                        dic.DICGUID = Guid.NewGuid().ToString();
                        dic.DICCODE = dic.DICGUID;
                        // Any failed insert returns at once with a prefixed message; rows already
                        // inserted remain.
                        result = _Callano_DbContext.Dic.Insert(dic);
                        if (!result.Success)
                        {
                            result.Success = false;
                            result.ResultString = "新建默认参数失败：" + result.ResultString;
                            return result;
                        }
                        // The new parent ID is kept so children can point to it.
                        dic.ID = result.ID;
                    }
                    // && binds tighter than ||: children are copied when REGSOURCE is null, or
                    // positive with DICTYPEID not 3 or login "test". REGSOURCE 2, type 3 and any
                    // other login skips them; 0 or less always skips.
                    if (user.REGSOURCE > 0 && (dic.DICTYPEID != 3 || user.LOGINNAME == "test") || user.REGSOURCE == null)
                    {
                        foreach (Dic p in dics)
                        {
                            // Each child copy gets a new GUID and code and points to the parent's
                            // new ID and GUID.
                            p.ID = 0;
                            p.PID = dic.ID.ToInt();
                            p.USERID = user.ID.ToInt();
                            p.ADDTIME = DateTime.Now;
                            p.EDITTIME = DateTime.Now;
                            p.DICGUID = Guid.NewGuid().ToString();
                            p.PDICGUID = dic.DICGUID;
                            p.DICCODE = p.DICGUID;
                            result = _Callano_DbContext.Dic.Insert(p);
                            if (!result.Success)
                            {
                                result.Success = false;
                                result.ResultString = "新建默认参数失败：" + result.ResultString;
                                return result;
                            }
                        }
                    }

                }
            }
            // Reached only when every insert succeeded; sets the shared _IsLoad flag as in AddDic.
            result.Success = true;
            Fdb.Sqlite.fetchdic._IsLoad = true;
            return result;
        }
        #endregion
    }
}
