using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using Dornelor;
using Fdb.Common;
using Model;

namespace Business
{
    /// <summary>
    /// 设置：系统参数、个人信息、个性化、密码、访问日志、消息、数据授权
    /// </summary>
    public class SettingBIZ
    {
        /// <summary>
        /// The page size of 20 is shared by every paged query and returned to the client as
        /// PageSize.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public DicBIZ _DicBIZ = new DicBIZ();
        public int _PageSize = 20;

        #region 系统参数（web.config appSettings）
        /// <summary>
        /// Read from appSettings on every access; a missing key gives null.
        /// </summary>
        public static string CssName { get { return ConfigurationManager.AppSettings["CssName"]; } }
        public static string DeployMode { get { return ConfigurationManager.AppSettings["DeployMode"]; } }
        public static string WINVER { get { return ConfigurationManager.AppSettings["WINVER"]; } }
        public static string ANDVER { get { return ConfigurationManager.AppSettings["ANDVER"]; } }
        public static string DESKVER { get { return ConfigurationManager.AppSettings["DESKVER"]; } }
        /// <summary>
        /// 邮箱配置“发件人#服务器#端口#账号#密码”，用EMKEY做DES加密后的base64
        /// </summary>
        public static string EMTOKEN { get { return ConfigurationManager.AppSettings["EMTOKEN"]; } }
        public static string EMKEY { get { return ConfigurationManager.AppSettings["EMKEY"]; } }
        #endregion

        #region 个人信息
        public void UpdateUserInfoHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(UpdateUserInfo(context)));
        }

        public Result UpdateUserInfo(HttpContext context)
        {
            Result result = new Result();
            try
            {
                string USERNAME = context.Request["USERNAME"];
                string LOGINNAME = context.Request["LOGINNAME"];
                string EMAIL = context.Request["EMAIL"];
                // The nickname is required and limited to 1 to 20 characters.
                if (string.IsNullOrEmpty(USERNAME) || USERNAME.Length > 20)
                {
                    result.ErrorString = "昵称不能为空且不得超过20个字符！";
                    return result;
                }
                if (!string.IsNullOrEmpty(EMAIL) && (EMAIL.Length > 50 || !new Regex(@"\w{1,}@\w{1,}\.\w{1,}").IsMatch(EMAIL)))
                {
                    result.ErrorString = "邮箱格式不正确！";
                    return result;
                }
                Users user = _Callano_DbContext.Users.Fetch(SessionBIZ.FetchCurrUser().ID);
                // Both values are checked against both columns of other users, so a login name may
                // not equal another user's email either.
                if (IsUsedByOther(user.ID, LOGINNAME) || IsUsedByOther(user.ID, EMAIL))
                {
                    result.ErrorString = "用户名或邮箱已被使用！";
                    return result;
                }
                user.USERNAME = USERNAME;
                if (!string.IsNullOrEmpty(LOGINNAME)) //留空则保留原用户名、邮箱
                {
                    user.LOGINNAME = LOGINNAME;
                }
                if (!string.IsNullOrEmpty(EMAIL))
                {
                    user.EMAIL = EMAIL;
                }
                user.EDITTIME = DateTime.Now;
                ExecuteResult r = _Callano_DbContext.Users.Update(user);
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                // Reloads the session copy so later reads in this session see the new values.
                SessionBIZ.Refresh();
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        private bool IsUsedByOther(long userId, string name)
        {
            // An empty value never conflicts, which matches the rule that a blank field keeps the
            // stored one.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            NHashtable param = new NHashtable();
            param.Add("name", name);
            return _Callano_DbContext.Users.FetchCount("select count(1) from users where (loginname=@name or email=@name) and id<>" + userId, param) > 0;
        }
        #endregion

        #region 个性化（DIYCODE：每位0/1，菜单与页面的开关）
        public void ViewDiyHND(HttpContext context)
        {
            Result result = new Result();
            // Returns the raw DIYCODE string.
            result.OBJ = _Callano_DbContext.Users.Fetch(SessionBIZ.FetchCurrUser().ID).DIYCODE;
            result.Success = true;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        public void SaveDiyHND(HttpContext context)
        {
            Result result = new Result();
            string DIYCODE = context.Request["DIYCODE"];
            // Only a non-empty run of 0s and 1s is accepted; its length is not checked.
            if (string.IsNullOrEmpty(DIYCODE) || !Regex.IsMatch(DIYCODE, "^[01]+$"))
            {
                result.ErrorString = "个性化设置格式不对！";
            }
            else
            {
                Users user = _Callano_DbContext.Users.Fetch(SessionBIZ.FetchCurrUser().ID);
                user.DIYCODE = DIYCODE;
                user.EDITTIME = DateTime.Now;
                ExecuteResult r = _Callano_DbContext.Users.Update(user);
                result.Success = r.Success;
                result.ErrorString = r.ResultString;
                SessionBIZ.Refresh();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }
        #endregion

        #region 修改密码
        public void UpdatePWDHND(HttpContext context)
        {
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(UpdatePWD(context.Request["OLDPWD"], context.Request["PWD"], context.Request["PWD2"])));
        }

        public Result UpdatePWD(string oldPwd, string pwd, string pwd2)
        {
            Result result = new Result();
            Users user = _Callano_DbContext.Users.Fetch(SessionBIZ.FetchCurrUser().ID);
            // The old password is checked first by hashing it the same way stored passwords are
            // hashed; the later rules apply only after it matches.
            if (string.IsNullOrEmpty(oldPwd) || user.PASSWORD != FormsAuthentication.HashPasswordForStoringInConfigFile(oldPwd, "MD5"))
            {
                result.ErrorString = "原密码不正确！";
                return result;
            }
            // The new password must be 6 to 10 characters of letters, digits and underscore, and
            // equal to the repeated entry.
            if (string.IsNullOrEmpty(pwd) || pwd.Length < 6 || pwd.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                return result;
            }
            if (!Regex.IsMatch(pwd, @"^[A-Za-z0-9_]+$"))
            {
                result.ErrorString = "密码必须是字母，数字和下划线！";
                return result;
            }
            if (!pwd.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                return result;
            }
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(pwd, "MD5");
            user.EDITTIME = DateTime.Now;
            ExecuteResult r = _Callano_DbContext.Users.Update(user);
            result.Success = r.Success;
            result.ErrorString = r.ResultString;
            SessionBIZ.Refresh();
            return result;
        }
        #endregion

        #region 访问日志
        public void FetchLogList(HttpContext context)
        {
            Result<AccesslogEX> result = new Result<AccesslogEX>();
            try
            {
                string MKFL = context.Request["MKFL"];
                PagedQuery pq = YearMonthQuery(context, "ACCESSTIME");
                Accesslog log = new Accesslog();
                log.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                if (!string.IsNullOrEmpty(MKFL))
                {
                    // A non-numeric MKFL throws here and is returned as the error text.
                    log.MODULE = Convert.ToInt32(MKFL);
                }
                result.Data = ToAccesslogEX(_Callano_DbContext.Accesslog.FetchPageList(log, pq));
                result.Total = _Callano_DbContext.Accesslog.FetchCount(pq);
                result.PageSize = _PageSize;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss"));
        }

        public void ViewLogHND(HttpContext context)
        {
            Result<AccesslogEX> result = new Result<AccesslogEX>();
            Accesslog log = _Callano_DbContext.Accesslog.Fetch(ConvertHelper.stringToInt(context.Request["ID"]));
            // A log row owned by another user is reported exactly like a missing one.
            if (log == null || log.USERID != SessionBIZ.FetchCurrUser().ID)
            {
                result.ErrorString = "未找到！";
            }
            else
            {
                result.Data = ToAccesslogEX(new List<Accesslog> { log });
                result.Success = true;
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// 最近10次访问
        /// </summary>
        public void FetchLastestAccess()
        {
            Result<AccesslogEX> result = new Result<AccesslogEX>();
            // Newest first, at most 10 rows.
            result.Data = ToAccesslogEX(_Callano_DbContext.Accesslog.FetchList("select * from accesslog where userid=" + SessionBIZ.FetchCurrUser().ID + " order by accesstime desc limit 10"));
            result.Success = true;
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss"));
        }

        private List<AccesslogEX> ToAccesslogEX(List<Accesslog> list)
        {
            // The MKFL dictionary is loaded once per call and matched by DICCODE against MODULE as
            // a string; an unmatched module gives a null PAGENAME.
            List<Dic> modules = _DicBIZ.FetchDicList("MKFL");
            return list.Select(p =>
            {
                AccesslogEX log = new AccesslogEX(p);
                Dic module = modules.FirstOrDefault(d => d.DICCODE == p.MODULE.ToString());
                log.PAGENAME = module == null ? null : module.DICNAME;
                return log;
            }).ToList();
        }
        #endregion

        #region 消息
        public void FetchMessageList(HttpContext context)
        {
            Result<Message> result = new Result<Message>();
            try
            {
                PagedQuery pq = YearMonthQuery(context, "ADDTIME");
                result.Data = _Callano_DbContext.Message.FetchPageList(new Message { RECEIVER_ID = SessionBIZ.FetchCurrUser().ID.ToInt() }, pq);
                result.Total = _Callano_DbContext.Message.FetchCount(pq);
                result.PageSize = _PageSize;
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm"));
        }

        public void FetchMessageYear(HttpContext context)
        {
            Result<IKey> result = new Result<IKey>();
            try
            {
                // The name column is a fixed '0' so each row fits IKey; years come back newest
                // first and without duplicates.
                string sql = "select distinct '0' name,year(addtime) value from message where receiver_id=" + SessionBIZ.FetchCurrUser().ID + " order by value desc";
                result.Data = ModelConvertHelper<IKey>.ConvertToModel(_Callano_DbContext.Message.FetchDataTable(sql)).ToList();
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

        /// <summary>
        /// 分页查询：请求的 YEAR、MONTH 筛选 dateField，按 dateField 倒序，页码 PAGEINDEX
        /// </summary>
        private PagedQuery YearMonthQuery(HttpContext context, string dateField)
        {
            string YEAR = context.Request["YEAR"];
            string MONTH = context.Request["MONTH"];
            string PAGEINDEX = context.Request["PAGEINDEX"];
            // PAGEINDEX is 1-based and defaults to 1; a non-numeric value throws.
            PagedQuery pq = new PagedQuery()
            {
                IdField = "ID",
                PageSize = _PageSize,
                PageIndex = string.IsNullOrEmpty(PAGEINDEX) ? 1 : Convert.ToInt32(PAGEINDEX),
                SortClause = dateField + " desc"
            };
            // MONTH is ignored unless YEAR is given. With dateField "ACCESSTIME" and both set, the
            // clause reads "year(ACCESSTIME)=Y and month(ACCESSTIME)=M"; Convert.ToInt32 lets only
            // integers into it.
            if (!string.IsNullOrEmpty(YEAR))
            {
                pq.WhereClause = "year(" + dateField + ")=" + Convert.ToInt32(YEAR);
                if (!string.IsNullOrEmpty(MONTH))
                {
                    pq.WhereClause += " and month(" + dateField + ")=" + Convert.ToInt32(MONTH);
                }
            }
            return pq;
        }

        #region 数据授权（Auth：DATATYPE 模块 1日记 2计划 3事件 4记账 5文档 6人脉，DATAID 记录ID，PERSONID 被授权的联系人）
        /// <summary>
        /// 保存记录的授权（替换原有授权），auth为AUTH_JS_JSON列表的json
        /// </summary>
        public ExecuteResult SaveAuth(string auth, int module, int id)
        {
            // Existing grants are deleted first, so an empty or null list clears every grant of
            // the record and returns the delete result.
            ExecuteResult result = DelAuth(module, id);
            foreach (AUTH_JS_JSON item in JsonHelper.DeserializeJsonToList<AUTH_JS_JSON>(HttpUtility.UrlDecode(auth)) ?? new List<AUTH_JS_JSON>())
            {
                // Stops at the first failed insert and returns that failure; the delete and any
                // earlier inserts stay.
                if (!result.Success)
                {
                    break;
                }
                result = _Callano_DbContext.Auth.Insert(new Auth
                {
                    PERSONID = item.PERSONID,
                    OPTYPE = item.OPTYPE,
                    DATATYPE = module,
                    DATAID = id,
                    ADDUSERID = SessionBIZ.FetchCurrUser().ID.ToInt(),
                    ADDTIME = DateTime.Now
                });
            }
            return result;
        }

        public ExecuteResult DelAuth(int module, int id)
        {
            return _Callano_DbContext.Auth.ExecuteSQLWithResult("delete from auth where datatype=" + module + " and dataid=" + id);
        }

        /// <summary>
        /// 记录的授权列表（编辑页显示）
        /// </summary>
        public List<AUTH_JS_JSON> Fetch_Auth_List(int module, int id)
        {
            // Persons are loaded in one query and matched in memory; PERSONNAME is null when the
            // person row is missing.
            List<Person> persons = _Callano_DbContext.Person.FetchList("select * from person where id in (select personid from auth where datatype=" + module + " and dataid=" + id + ")");
            return _Callano_DbContext.Auth.FetchList(new Auth { DATATYPE = module, DATAID = id }).Select(p => new AUTH_JS_JSON
            {
                PERSONID = p.PERSONID.ToInt(),
                PERSONNAME = persons.Where(x => x.ID == p.PERSONID).Select(x => x.PERSONNAME).FirstOrDefault(),
                OPTYPE = p.OPTYPE.ToInt()
            }).ToList();
        }

        /// <summary>
        /// 当前用户对该记录的授权
        /// </summary>
        public Auth FetchAuth(int module, int id)
        {
            // Returns the first grant matching the current user, or null when there is none.
            return _Callano_DbContext.Auth.Fetch("select * from auth where datatype=" + module + " and dataid=" + id + " and " + MyPersonWhere());
        }

        public bool IS_Data_Viewable(int module, int id)
        {
            return FetchAuth(module, id) != null;
        }

        /// <summary>
        /// 当前用户可否修改别人的记录（同查看页Reserve为2）：登录用户可修改（authtype=3），或授权给当前用户可修改（OPTYPE=2）
        /// </summary>
        public bool IS_Data_Editable(int module, int id, int? authType)
        {
            // authType 3 is always editable and 1 or 2 never are, without a lookup; any other
            // value, including null, needs a grant with OPTYPE 2.
            if (authType == 3)
            {
                return true;
            }
            Auth auth = authType == 1 || authType == 2 ? null : FetchAuth(module, id);
            return auth != null && auth.OPTYPE == 2;
        }

        /// <summary>
        /// 该模块授权给当前用户的全部记录
        /// </summary>
        public List<Auth> FetchAuthList(int module)
        {
            return _Callano_DbContext.Auth.FetchList("select * from auth where datatype=" + module + " and " + MyPersonWhere());
        }

        /// <summary>
        /// 列表查询中“(authtype=4 AND”之后的条件：授权给当前用户的记录
        /// </summary>
        public string BuildAuthWhere(int module)
        {
            // The leading space lets the result be appended directly after "(authtype=4 AND".
            return " id in (select dataid from auth where datatype=" + module + " and " + MyPersonWhere() + ")";
        }

        /// <summary>
        /// 授权对象是当前用户：别人通讯录中代表当前用户（USERCODE相同）且已互为好友的联系人
        /// </summary>
        private string MyPersonWhere()
        {
            // Single quotes are doubled because the value goes into a quoted SQL literal; a null
            // USERCODE is treated as empty.
            string usercode = (SessionBIZ.FetchCurrUser().USERCODE ?? string.Empty).Replace("'", "''");
            return "personid in (select id from person where status=1 and usercode='" + usercode + "')";
        }
        #endregion
    }
}
