/*
 * Serves JSON-over-HTTP endpoints for a planner client: password login that issues a token, a
 * token-to-one-time-code exchange and its web sign-in, plan and event sync, per-day event counts
 * for a year, and daily habit check-ins. Each public method ending in HND calls its matching
 * method and writes the serialized response through HttpHelper. The matching method reads the
 * request body, checks identity through CheckToken (FetchEvent uses Login instead), then reads or
 * writes through the shared _Callano_DbContext scoped to that user's ID. Tokens are rows in
 * UserToken, so Login and LoginByToken must run before the other calls will accept a token. Most
 * methods report failure as Result false plus ErrorString rather than throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model;
using Dornelor;
using Fdb;

namespace Business
{
    public class ApiBIZ
    {
        /// <summary>
        /// One database context per ApiBIZ instance, shared by every method below. The token, user,
        /// plan, event and dictionary lookups all go through it.
        /// </summary>
        public Model.Callano_DbContext _Callano_DbContext = new Model.Callano_DbContext("fyydbconn");
        /// <summary>
        /// Used only by FetchHabbit, to list the user's dictionary entries that become habits.
        /// </summary>
        private DicBIZ _dicBIZ = new DicBIZ();

        /// <summary>
        /// Writes a failure envelope straight to the response, skipping the return-value path that
        /// the other methods use.
        /// </summary>
        public void NO(string msg)
        {
            ResponseBase result = new ResponseBase();
            result.Result = false;
            result.ErrorString = msg;
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }
        /// <summary>
        /// 通过HTTP接口登陆
        /// </summary>
        /// <param name="context"></param>
        public void LoginHND(System.Web.HttpContext context)
        {
            // Serializes without a date format, unlike the plan, event and habit handlers, which
            // pass "yyyy-MM-dd HH:mm:ss".
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.Login(context)));
        }
        /// <summary>
        /// 通过HTTP接口登陆
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseLogin Login(System.Web.HttpContext context)
        {
            ResponseLogin result = new ResponseLogin();
            try
            {
                // Reads the body through HttpHelper rather than GetRequestMsg. FetchEvent also
                // calls Login, so the same body must carry the name, password and FromTime.
                string reqJson = Dornelor.HttpHelper.GetReqStringFromStream();
                // An empty body ends here with a failure. Any parse problem in the next line
                // instead lands in the catch, and the exception text becomes the error.
                if (reqJson.Equals(""))
                {
                    result.Result = false;
                    result.ErrorString = "无有效登录验证参数！";
                    return result;
                }
                RequestLogin reqLogin = RequestLogin.parse(reqJson);

                Users user = new Users();
                user.LOGINNAME = reqLogin.Name;
                user.PASSWORD = reqLogin.Password;

                Fdb.Common.ExecuteResult dbResult = new Fdb.Common.ExecuteResult();
                // The password is hashed with MD5 through FormsAuthentication before the lookup.
                // Stored passwords must therefore hold this same hash, since only hashes are
                // compared.
                string code = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(
                            user.PASSWORD, "MD5");
                user.PASSWORD = code;
                // The first lookup matches the name against LOGINNAME. When it finds nothing, the
                // same name is retried as an email address with the same hash.
                user = _Callano_DbContext.Users.Fetch(user);
                if (user == null) //检查是否为邮箱登陆
                {
                    user = _Callano_DbContext.Users.Fetch(
                        new Users() { EMAIL = reqLogin.Name, PASSWORD = code });
                    if (user == null)
                    {
                        result.Result = false;
                        result.ErrorString = "邮箱或密码错误，请重新输入。";
                        return result;
                    }
                }
                // ISACTIVE 0 blocks login even when the credentials match.
                if (user.ISACTIVE == 0)
                {
                    result.Result = false;
                    result.ErrorString = "该用户已被禁用！";
                    return result;
                }
                // A fresh upper-cased GUID becomes the session token. It is saved on the user row
                // first and then inserted into UserToken. CheckToken only searches UserToken, so
                // the insert is what makes the token usable. If the insert fails, the user row
                // already holds the new value.
                string tokenStr = System.Guid.NewGuid().ToString().ToUpper();
                user.TOKEN = tokenStr;
                dbResult = _Callano_DbContext.Users.Update(user);
                if (!dbResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = "更新用户状态失败！" + dbResult.ResultString;
                    return result;
                }

                //确定合法后在数据库登陆表中插入一条登陆记录
                UserToken ut = new UserToken();
                // Each successful login adds a new UserToken row. Earlier tokens for the same user
                // are left in place.
                ut.USERID = user.ID.ToInt();
                ut.TOKEN = tokenStr;
                ut.ADDTIME = DateTime.Now;

                dbResult = _Callano_DbContext.UserToken.Insert(ut);
                if (!dbResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = "登录令牌创建失败！" + dbResult.ResultString;
                    return result;
                }

                result.TOKEN = tokenStr;
                result.UserId = user.ID.ToInt();
                result.Result = true;
                result.UserName = user.LOGINNAME;
                result.CnUserName = user.USERNAME;
                // This is the hashed value set above, not the text the client sent.
                result.Password = user.PASSWORD;
                // FromTime is echoed from the request so that FetchEvent can use it as its sync
                // watermark.
                result.FromTime = reqLogin.FromTime;
                return result;
            }
            catch (Exception er)
            {
                result.Result = false;
                // The full exception text, including the stack trace, is returned as the error
                // message.
                result.ErrorString = er.ToString();
                return result;
            }
        }
        /// <summary>
        /// 根据TOKEN生成二次验证码（便于登录到web而不用分享密码）
        /// 只有桌面/移动端可调用
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void LoginByTokenHND(System.Web.HttpContext context)
        {
            // Lets a client that already holds a token get a one-time code. It can then open the
            // web side through SSO without sending the password.
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.LoginByToken(context)));
        }
        public ResponseLogin LoginByToken(System.Web.HttpContext context)
        {
            RequestLoginByToken req = new RequestLoginByToken();
            ResponseLogin result = new ResponseLogin();
            try
            {
                // Reads the raw request body, unlike Login. The token must be in that JSON, not in
                // the query string.
                req = RequestLoginByToken.parse(GetRequestMsg(context));
                if (string.IsNullOrEmpty(req.TOKEN))
                {
                    result.Result = false;
                    result.ErrorString = "token空!";
                    return result;
                }
                // The token is found in UserToken first, and then its USERID loads the user. A
                // missing row at either step gives the same message, so the caller cannot tell
                // which step failed.
                UserToken token0 = _Callano_DbContext.UserToken.Fetch(new UserToken() { TOKEN = req.TOKEN });
                if (token0 == null)
                {
                    result.Result = false;
                    result.ErrorString = "无效token!";
                    return result;
                }

                Users user = _Callano_DbContext.Users.Fetch(token0.USERID.ToInt());
                if (user == null)
                {
                    result.Result = false;
                    result.ErrorString = "无效token!";
                    return result;
                }
                if (user.ISACTIVE == 0)
                {
                    result.Result = false;
                    result.ErrorString = "该用户已被禁用！";
                    return result;
                }

                //生成二次验证码（只能用一次）
                string tmpCode = System.Guid.NewGuid().ToString();

                //确定合法后在数据库登陆表中插入一条登陆记录
                UserToken ut = new UserToken();
                ut.USERID = user.ID.ToInt();
                ut.TOKEN = tmpCode;
                ut.ADDTIME = DateTime.Now;

                Fdb.Common.ExecuteResult dbResult = _Callano_DbContext.UserToken.Insert(ut);
                if (!dbResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = "登录临时码（用于SSO）创建失败！" + dbResult.ResultString;
                    return result;
                }

                result.Result = true;

                // Only CODE is returned. TOKEN, UserId and FromTime stay unset in this response.
                result.CODE = tmpCode;
                result.UserName = user.LOGINNAME;
                result.CnUserName = user.USERNAME;

                return result;
            }
            catch (Exception er)
            {
                result.Result = false;
                result.ErrorString = er.ToString();
                return result;
            }
        }
        /// <summary>
        /// "单点登录"（仅用于由移动端/桌面端在内嵌浏览器中登录到web端，web用）
        /// 二次验证通过后生成cookie，删除当前授权码，并重定位到主页
        /// </summary>
        /// <param name="context"></param>
        public void SSO(System.Web.HttpContext context)
        {
            try
            {
                // CODE comes from the query string or form. A missing or unknown code sends the
                // browser back to login.html instead of writing an error.
                string tmpCode = context.Request["CODE"];
                if (string.IsNullOrEmpty(tmpCode))
                {
                    // Passing false to Redirect keeps the request running instead of ending it
                    // with a thread abort, so the return that follows is what stops the method.
                    context.Response.Redirect("~/login.html", false);
                    return;
                }
                UserToken token = _Callano_DbContext.UserToken.Fetch(new UserToken() { TOKEN = tmpCode});
                if (token == null)
                {
                    context.Response.Redirect("~/login.html", false);
                    return;
                }

                // The code's row is renamed to a new GUID before the age check and saved. Even an
                // expired code can then never be presented again. The new value is also what the
                // cookie below carries.
                token.TOKEN = System.Guid.NewGuid().ToString();

                Fdb.Common.ExecuteResult dbResult = _Callano_DbContext.UserToken.Update(token);
                if (!dbResult.Success)
                {
                    Dornelor.HttpHelper.ResponseJsonWrite("更新token失败!" + dbResult.ResultString);
                    return;
                }

                //判超时(1天)
                if ((new TimeSpan(DateTime.Now.Ticks) - new TimeSpan(token.ADDTIME.ToDateTime().Ticks))
                    .TotalDays > 1)
                {
                    Dornelor.HttpHelper.ResponseJsonWrite("token已失效!");
                    return;
                }

                Users user = _Callano_DbContext.Users.Fetch(token.USERID.ToInt());
                if (user == null)
                {
                    Dornelor.HttpHelper.ResponseJsonWrite("无效token!");
                    return;
                }

                //设置session
                Business.SessionBIZ.SessionUser = user;

                //设置cookie用户名
                System.Web.Security.FormsAuthentication.SetAuthCookie(user.LOGINNAME, true);

                //设置cookie用户的TOKEN
                System.Web.HttpCookie arrUid = new System.Web.HttpCookie("bralevan_cookie", token.TOKEN);
                // The cookie holds the renamed UserToken value, so it identifies the user the same
                // way a token does. HttpOnly keeps it out of page scripts.
                arrUid.HttpOnly = true;
                // Expiry is counted from midnight today, not from now. Signing in at 23:00 leaves
                // about 25 hours; signing in at 01:00 leaves about 47.
                arrUid.Expires = DateTime.Today.AddDays(2);
                context.Response.AppendCookie(arrUid);

                context.Response.Redirect("todolist.html", false);
            }
            catch (Exception)
            {
                // Any exception yields one fixed message, and the exception itself is discarded.
                Dornelor.HttpHelper.ResponseJsonWrite("登录异常，请联系维护人员!");
            }
        }
        /// <summary>
        /// 获取计划HND
        /// </summary>
        /// <param name="context"></param>
        public void FetchPlanHND(System.Web.HttpContext context)
        {
            // Dates in the plan list are serialized as "yyyy-MM-dd HH:mm:ss".
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.FetchPlan(context), "yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 获取消息体
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string GetRequestMsg(System.Web.HttpContext context)
        {
            // Reads the whole request body as a string. Disposing the reader also closes the
            // request's InputStream, so within one request only one call can read the body this
            // way.
            using (System.IO.StreamReader stream = new System.IO.StreamReader(context.Request.InputStream))
            {
                return stream.ReadToEnd();
            }
        }
        /// <summary>
        /// Shared token gate for AddPlan, FetchPlan, FetchDataMap, AddHabbit and FetchHabbit. On
        /// success OBJ holds the user's ADDTIME year as a string, and OBJ2 holds the user ID that
        /// callers use to scope every query and write. For a user added in year Y, OBJ is the text
        /// of Y, which FetchDataMap turns back into an int.
        /// </summary>
        private Result CheckToken(string token)
        {
            Result result = new Result();

            #region 合法性验证
            // An empty token, an unknown token and a token whose user is gone all return the same
            // "invalid" message. Only a disabled user gets a different message.
            if (string.IsNullOrEmpty(token))
            {
                result.Success = false;
                result.ErrorString = "无效token!";
                return result;
            }
            Model.UserToken token0 = _Callano_DbContext.UserToken.Fetch(new Model.UserToken() { TOKEN = token });
            if (token0 == null)
            {
                result.Success = false;
                result.ErrorString = "无效token!";
                return result;
            }

            Model.Users user = _Callano_DbContext.Users.Fetch(token0.USERID.ToInt());
            if (user == null)
            {
                result.Success = false;
                result.ErrorString = "无效token!";
                return result;
            }
            if (user.ISACTIVE == 0)
            {
                result.Success = false;
                result.ErrorString = "该用户已被禁用！";
                return result;
            }

            result.Success = true;
            result.OBJ = user.ADDTIME.ToDateTime().Year.ToString();
            result.OBJ2 = user.ID.ToInt();
            return result;
            #endregion
        }
        /// <summary>
        /// 新增计划HND
        /// </summary>
        /// <param name="context"></param>
        public void AddPlanHND(System.Web.HttpContext context)
        {
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.AddPlan(context), "yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 新增计划
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseAddPlan AddPlan(System.Web.HttpContext context)
        {
            // Adds or updates every plan in the request for the token's user and reports which
            // GUIDs were stored.
            RequestAddPlan req = new RequestAddPlan();
            ResponseAddPlan result = new ResponseAddPlan();

            try
            {
                string json = GetRequestMsg(context);

                req = RequestAddPlan.ToObj(json);

                Result tmpResult = CheckToken(req.TOKEN);
                if (!tmpResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }
                // SuccGUIDList tells the client which plans were written. The top-level Result
                // below is true even when some plans failed.
                result.SuccGUIDList = new List<string>();

                foreach (Model.Plan plan in req.PlanList)
                {
                    // Plans without a PLANGUID are skipped silently and never appear in
                    // SuccGUIDList.
                    if (!string.IsNullOrEmpty(plan.PLANGUID))
                    {
                        Model.Plan data = _Callano_DbContext.Plan.Fetch(new Model.Plan() { PLANGUID = plan.PLANGUID });
                        // An unknown GUID starts a new record. A GUID that belongs to another user
                        // is refused, and the loop moves on to the next plan.
                        if (data == null)
                        {
                            data = new Plan();
                        }
                        else if (data.USERID != tmpResult.OBJ2)
                        {
                            // ErrorString is overwritten at each failure, so only the last problem
                            // reaches the client.
                            result.ErrorString = "无此GUID!"; //别人的计划不能修改
                            continue;
                        }
                        // A missing PID is stored as 0.
                        data.PID = !plan.PID.HasValue ? 0 : plan.PID;
                        data.PLANNAME = plan.PLANNAME;
                        data.PLANGUID = plan.PLANGUID;
                        data.PLANSTATUS = plan.PLANSTATUS;
                        data.PPLANGUID = plan.PPLANGUID;
                        data.ISLABEL = plan.ISLABEL;
                        data.PRIORIRY_CODE = plan.PRIORIRY_CODE;
                        // Missing start and end times are set to DateTime.MinValue on the incoming
                        // plan and then copied across, so the stored value is never null.
                        if (!plan.STARTTIME.HasValue)
                        {
                            plan.STARTTIME = DateTime.MinValue;
                        }
                        data.STARTTIME = plan.STARTTIME;
                        if (!plan.ENDTIME.HasValue)
                        {
                            plan.ENDTIME = DateTime.MinValue;
                        }
                        data.ENDTIME = plan.ENDTIME;
                        data.CONTENT = plan.CONTENT;
                        data.CONTENT2 = plan.CONTENT2;
                        // The owner always comes from the token, whatever USERID the client sent.
                        data.USERID = tmpResult.OBJ2;
                        data.ADDTIME = plan.ADDTIME;
                        data.EDITTIME = plan.EDITTIME;
                        // ADDTIME and EDITTIME keep the client's values when given and fall back
                        // to the server's current time. FetchPlan filters and sorts by EDITTIME,
                        // so the value sent here decides when the plan syncs back.
                        if (!data.ADDTIME.HasValue)
                        {
                            data.ADDTIME = DateTime.Now;
                        }
                        if (!data.EDITTIME.HasValue)
                        {
                            data.EDITTIME = DateTime.Now;
                        }
                        Fdb.Common.ExecuteResult r = _Callano_DbContext.Plan.WriteToDb(data);
                        if (r.Success)
                        {
                            result.SuccGUIDList.Add(data.PLANGUID);
                        }
                        else
                        {
                            result.ErrorString = r.ResultString;
                        }
                    }
                }

                // Result is true once the loop finishes, whether or not every plan was written.
                // Clients must compare SuccGUIDList with what they sent.
                result.Result = true;
                return result;
            }
            catch (Exception er)
            {
                result.Result = false;
                result.ErrorString = er.ToString();
                return result;
            }

        }
        /// <summary>
        /// 获取计划
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseFetchPlan FetchPlan(System.Web.HttpContext context)
        {
            // Incremental plan sync for the token's user, using FromTime as a watermark.
            RequestFetchPlan req = new RequestFetchPlan();
            ResponseFetchPlan result = new ResponseFetchPlan();

            try
            {
                req = RequestFetchPlan.ToObj(GetRequestMsg(context));
                // This check repeats CheckToken's own empty test but returns a message that asks
                // the client to check the app version.
                if (string.IsNullOrEmpty(req.TOKEN))
                {
                    result.Result = false;
                    result.ErrorString = "TOKEN空！请检查应用程序版本。";
                    return result;
                }
                Result tmpResult = CheckToken(req.TOKEN);
                if (!tmpResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }

                // OBJ2 is the user ID from CheckToken, so only this user's plans are returned.
                string s_sql = "select * from plan where userid=" + tmpResult.OBJ2;

                if (!string.IsNullOrEmpty(req.FromTime))
                {
                    // The filter is strictly greater than FromTime, and the value is reformatted
                    // for MySQL STR_TO_DATE. A FromTime that Convert.ToDateTime cannot parse
                    // throws into the catch. A plan whose EDITTIME equals FromTime exactly is not
                    // returned again.
                    s_sql += " and edittime>STR_TO_DATE('" + Convert.ToDateTime(req.FromTime).ToString("yyyy-MM-dd HH:mm:ss") + "','%Y-%m-%d %H:%i:%s')";
                }
                // Ascending EDITTIME lets the client take the last item's EDITTIME as its next
                // FromTime.
                s_sql += " order by edittime asc";
                result.PlanList = _Callano_DbContext.Plan.FetchList(s_sql);
                result.Result = true;
                return result;
            }
            catch (Exception er)
            {
                result.Result = false;
                result.ErrorString = er.ToString();
                return result;
            }

        }

        /// <summary>
        /// 获取数据地图HND
        /// </summary>
        /// <param name="context"></param>
        public void FetchDataMapHND(System.Web.HttpContext context)
        {
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.FetchDataMap(context), "yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 获取数据地图
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseFetchDataMap FetchDataMap(System.Web.HttpContext context)
        {
            // Counts the user's events per calendar day within one year, optionally limited to one
            // small type.
            RequestFetchDataMap req = new RequestFetchDataMap();
            ResponseFetchDataMap result = new ResponseFetchDataMap();

            try
            {
                req = RequestFetchDataMap.ToObj(GetRequestMsg(context));
                if (string.IsNullOrEmpty(req.TOKEN))
                {
                    result.Result = false;
                    result.ErrorString = "TOKEN空！";
                    return result;
                }
                Result tmpResult = CheckToken(req.TOKEN);
                if (!tmpResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }

                #region 数据地图

                //根据传入的年份，查询当前用户在所有的日期，用来在第一步画数据地图
                //小类，可选，小类名称也传回前台高亮显示

                string smalltype = string.Empty;
                result.SmallTypeName = string.Empty;
                Fdb.Common.NHashtable ht = new Fdb.Common.NHashtable();
                // The small type arrives as a dictionary GUID, but events store its DICCODE, so
                // the GUID is resolved first. An unknown GUID silently drops the filter and leaves
                // SmallTypeName empty.
                if (!string.IsNullOrEmpty(req.SmallTypeGUID))
                {
                    Model.Dic tmpDic = _Callano_DbContext.Dic.Fetch(new Model.Dic() { DICGUID = req.SmallTypeGUID });
                    if (tmpDic != null)
                    {
                        result.SmallTypeName = tmpDic.DICNAME;
                        smalltype = " and smalltype = @smalltype";
                        ht.Add("smalltype", tmpDic.DICCODE);
                    }
                }
                // The year is bound as a parameter. The user ID is concatenated into the SQL from
                // CheckToken's integer.
                ht.Add("year", req.Year);

                // Produces one row per day that has events, newest first. For example, three
                // events on one day give a single row for that date with MapCount 3. The bigtype
                // test keeps null big types, which a plain <> '-100' would drop under SQL null
                // rules.
                string SQL = "select DATE_FORMAT(date(whentime),'%Y-%m-%d') as MapDate,"
                            + "count(1) as MapCount from events where userid = " + tmpResult.OBJ2
                            + " and year(whentime) = @year"
                            + " and (bigtype <> '-100' or bigtype is null)"
                            + smalltype
                            + " group by date(whentime) order by MapDate desc; ";

                result.DataMapList = this._Callano_DbContext.FetchDbLogic<Model.DataMap>().FetchList(SQL, ht);

                #endregion

                result.Result = true;
                // NowYear and RegisterYear, the user's ADDTIME year from CheckToken, give the
                // client the range of years it can ask for.
                result.NowYear = DateTime.Now.Year;
                result.RegisterYear = tmpResult.OBJ.ToInt();
                return result;
            }
            catch (Exception er)
            {
                // The catch block does not set Result, so the response carries whatever the
                // ResponseFetchDataMap constructor left there.
                result.ErrorString = er.ToString();
                return result;
            }

        }
        /// <summary>
        /// 签到HND
        /// </summary>
        /// <param name="context"></param>
        public void AddHabbitHND(System.Web.HttpContext context)
        {
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.AddHabbit(context), "yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 签到
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseAddHabbit AddHabbit(System.Web.HttpContext context)
        {
            // Turns each habit in the request on or off for one day by creating, updating or
            // deleting check-in events.
            RequestAddHabbit req = new RequestAddHabbit();
            ResponseAddHabbit result = new ResponseAddHabbit();

            try
            {
                req = RequestAddHabbit.ToObj(GetRequestMsg(context));
                if (string.IsNullOrEmpty(req.TOKEN))
                {
                    result.Result = false;
                    result.ErrorString = "TOKEN空！";
                    return result;
                }
                Result tmpResult = CheckToken(req.TOKEN);
                if (!tmpResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }


                // An empty CheckInDate means today. Otherwise the date is parsed once for each
                // part, and a bad value throws into the catch.
                int year = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Year : req.CheckInDate.ToDateTime().Year;
                int month = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Month : req.CheckInDate.ToDateTime().Month;
                int day = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Day : req.CheckInDate.ToDateTime().Day;

                // The day is matched by its year, month and day parts, so any time within that day
                // matches.
                string wherePlus = " and year(WHENTIME)=" + year + " and month(WHENTIME)=" + month + " and day(WHENTIME)=" + day;

                // An empty HabbitList is rejected. A missing list throws into the catch instead.
                if (req.HabbitList.Count == 0)
                {
                    result.Result = false;
                    result.ErrorString = "请先定义习惯分类！";
                    return result;
                }

                #region 打卡
                foreach (Habbit habbit in req.HabbitList)
                {
                    Fdb.Common.ExecuteResult r = new Fdb.Common.ExecuteResult();
                    Fdb.Common.NHashtable ht = new Fdb.Common.NHashtable();
                    Model.Dic smalltype = _Callano_DbContext.Dic.Fetch(new Model.Dic() { DICGUID = habbit.guid });
                    // Events store the small type's DICCODE. When the GUID is not in the
                    // dictionary, the raw GUID is used as the code.
                    ht.Add("SMALLTYPE", smalltype == null ? habbit.guid : smalltype.DICCODE); //记录中存的是小类编码
                    // The first search looks for this habit's check-in on that day.
                    Model.Events eventData = _Callano_DbContext.Events.Fetch(
                                "select * from Events where ISCHECKIN = 1 and userid="
                                + tmpResult.OBJ2
                                + " and SMALLTYPE = @SMALLTYPE"
                                + wherePlus, ht);
                    //若是打卡之前的笔记，则添加打卡信息
                    if (eventData == null)
                    {
                        // Failing that, the newest ordinary event of the same small type on that
                        // day is taken, so a note written earlier becomes the check-in instead of
                        // a second record being added.
                        eventData = _Callano_DbContext.Events.Fetch(
                                    "select * from Events where userid="
                                    + tmpResult.OBJ2
                                    + " and SMALLTYPE = @SMALLTYPE"
                                    + wherePlus
                                    + " order by whentime desc limit 1", ht);
                    }
                    //如若还没记过日记
                    if (eventData == null)
                    {
                        //若要关闭也直接跳过
                        if (!habbit.isOn)
                        {
                            // A habit being turned off with nothing recorded that day needs no
                            // work.
                            continue;
                        }
                        else
                        {
                            eventData = new Events();
                            eventData.EVEGUID = System.Guid.NewGuid().ToString();
                            //习惯所属大类
                            Model.Dic diccode = _Callano_DbContext.Dic.Fetch(new Model.Dic() { DICGUID = habbit.pguid });
                            if (diccode != null)
                            {
                                eventData.BIGTYPE = diccode.DICCODE;
                            }
                            //习惯小类（上面已按GUID取得）
                            if (smalltype != null)
                            {
                                eventData.SMALLTYPE = smalltype.DICCODE;
                            }

                            eventData.USERID = tmpResult.OBJ2;
                            eventData.ADDTIME = DateTime.Now;
                        }
                    }
                    else
                    {
                        //若要关闭则删除此习惯的打卡记录（当天只有普通笔记时不删）
                        if (!habbit.isOn)
                        {
                            // Turning a habit off deletes only a real check-in. An ordinary note
                            // found by the fallback search is left alone.
                            if (eventData.ISCHECKIN != 1)
                            {
                                continue;
                            }
                            r = _Callano_DbContext.Events.Delete(eventData);
                            if (r.Success)
                            {
                                continue;
                            }
                            else
                            {
                                // A failed delete ends the request, but habits handled earlier in
                                // the loop stay written.
                                result.Result = false;
                                result.ErrorString = r.ResultString;
                                return result;
                            }
                        }

                    }

                    // A given date is stored at midnight, while today uses the current time. For
                    // example, a CheckInDate on the 5th gives WHENTIME on the 5th at 00:00.
                    eventData.WHENTIME = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now : new DateTime(year, month, day);
                    // The note goes into both CONTENT and CONTENT2, and FetchHabbit reads CONTENT2
                    // back. An existing event's content is replaced by the note.
                    eventData.CONTENT = habbit.note;
                    eventData.CONTENT2 = habbit.note;
                    // This turns an ordinary note into a check-in or refreshes an existing one.
                    // Either way it also moves EDITTIME, so the event syncs again through
                    // FetchEvent.
                    eventData.ISCHECKIN = 1;
                    eventData.EDITTIME = DateTime.Now;

                    r = _Callano_DbContext.Events.WriteToDb(eventData);

                    if (!r.Success)
                    {
                        // A failed write returns straight away with the store's message, and
                        // Result is not set to true on this path.
                        result.ErrorString = r.ResultString;
                        return result;
                    }

                }
                #endregion

                result.Result = true;
                result.ErrorString = "";
                return result;
            }
            catch (Exception er)
            {
                result.ErrorString = er.ToString();
                return result;
            }

        }
        /// <summary>
        /// 取习惯
        /// </summary>
        /// <param name="context"></param>
        public void FetchHabbitHND(System.Web.HttpContext context)
        {
            Dornelor.HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(this.FetchHabbit(context), "yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 取习惯
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseFetchHabbit FetchHabbit(System.Web.HttpContext context)
        {
            // Builds the habit list for one day: one entry per dictionary item of the user, marked
            // on when an event exists for it that day.
            RequestFetchHabbit req = new RequestFetchHabbit();
            ResponseFetchHabbit result = new ResponseFetchHabbit();
            // The list is created before the try, so failure responses still carry an empty list
            // instead of null.
            result.HabbitList = new List<Habbit>();
            try
            {
                req = RequestFetchHabbit.ToObj(GetRequestMsg(context));
                if (string.IsNullOrEmpty(req.TOKEN))
                {
                    result.Result = false;
                    result.ErrorString = "TOKEN空！";
                    return result;
                }
                Result tmpResult = CheckToken(req.TOKEN);
                if (!tmpResult.Success)
                {
                    result.Result = false;
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }

                //获取习惯列表
                int year = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Year : req.CheckInDate.ToDateTime().Year;
                int month = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Month : req.CheckInDate.ToDateTime().Month;
                int day = string.IsNullOrEmpty(req.CheckInDate) ? DateTime.Now.Day : req.CheckInDate.ToDateTime().Day;

                string wherePlus = " and year(WHENTIME)=" + year + " and month(WHENTIME)=" + month + " and day(WHENTIME)=" + day;

                // Events whose big type is '-100' are left out of the search. AddHabbit's searches
                // do not add this filter.
                wherePlus += " and (bigtype <> '-100' or bigtype is null)";  //不包括禁用的大类

                #region 取小类列表
                // Each dictionary entry that DicBIZ returns for the user and the "SJ" argument
                // becomes one habit, keyed by its GUID and its parent GUID.
                foreach (Model.Dic diccode in _dicBIZ.FetchDicList(tmpResult.OBJ2, "SJ", ""))
                {
                    Habbit habbit = new Habbit();
                    habbit.guid = diccode.DICGUID;
                    habbit.pguid = diccode.PDICGUID;
                    habbit.name = diccode.DICNAME;

                    Fdb.Common.NHashtable ht = new Fdb.Common.NHashtable();
                    ht.Add("SMALLTYPE", diccode.DICCODE);
                    // The same two-step search as AddHabbit runs here: a check-in first, then the
                    // newest ordinary event of that small type that day.
                    Model.Events eventData = _Callano_DbContext.Events.Fetch(
                                "select * from Events where ISCHECKIN = 1 and userid=" + tmpResult.OBJ2
                                + " and SMALLTYPE = @SMALLTYPE"
                                + wherePlus, ht);
                    //若是打卡之前的笔记，则添加打卡信息
                    if (eventData == null)
                    {
                        eventData = _Callano_DbContext.Events.Fetch(
                                    "select * from Events where userid=" + tmpResult.OBJ2
                                    + " and SMALLTYPE = @SMALLTYPE"
                                    + wherePlus
                                    + " order by whentime desc limit 1", ht);
                    }

                    // An ordinary note counts as on here too, so a day with only a note shows the
                    // habit as checked. Its CONTENT2 is returned as the note.
                    if (eventData != null)
                    {
                        habbit.isOn = true;
                        habbit.note = eventData.CONTENT2;
                    }

                    result.HabbitList.Add(habbit);
                }
                #endregion

                result.Result = true;
                result.ErrorString = "";
                return result;
            }
            catch (Exception er)
            {
                // On an exception the habits built so far are still returned, alongside the error
                // text.
                result.ErrorString = er.ToString();
                return result;
            }

        }

        /// <summary>
        /// 获取笔记HND
        /// </summary>
        /// <param name="context"></param>
        public void FetchEventHND(System.Web.HttpContext context)
        {
            string tmp = JsonHelper.SerializeObject(this.FetchEvent(context), "yyyy-MM-dd HH:mm:ss");
            // Unless the request's "from" value is exactly "app", the JSON is encrypted through
            // EncryptHelper before writing. A request without that value also gets the encrypted
            // form.
            if (context.Request["from"] != "app")
            {
                tmp = EncryptHelper.Encrypt(tmp);
            }
            Dornelor.HttpHelper.ResponseJsonWrite(tmp);
        }
        /// <summary>
        /// 获取笔记
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ResponseFetchEvent FetchEvent(System.Web.HttpContext context)
        {
            ResponseFetchEvent result = new ResponseFetchEvent();

            try
            {
                // Identity here comes from Login with a name and password, not from a token. Each
                // call therefore also creates a new token and a new UserToken row.
                ResponseLogin tmpResult = Login(context);
                if (!tmpResult.Result)
                {
                    result.ErrorString = tmpResult.ErrorString;
                    return result;
                }
                // The query is scoped to the ID that Login returned.
                string s_sql = "select * from events where userid=" + tmpResult.UserId;

                // FromTime is the value Login echoed from the request body. It uses the same
                // strict greater-than watermark and ascending EDITTIME order as FetchPlan.
                if (!string.IsNullOrEmpty(tmpResult.FromTime))
                {
                    s_sql += " and edittime>STR_TO_DATE('" + Convert.ToDateTime(tmpResult.FromTime).ToString("yyyy-MM-dd HH:mm:ss") + "','%Y-%m-%d %H:%i:%s')";
                }
                s_sql += " order by edittime asc";
                result.EventList = _Callano_DbContext.Events.FetchList(s_sql);
                result.Result = true;
                return result;
            }
            catch (Exception er)
            {
                result.Result = false;
                result.ErrorString = er.ToString();
                return result;
            }

        }
    }
}
