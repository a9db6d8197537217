/*
 * Resolves the current user and records each page or handler request as an access log row. An HTTP
 * module hooks the session-ready stage of every request. It classifies the URL into a module and
 * the referrer into a source, then inserts the row tagged with the user. The user comes from
 * session first, then from a token cookie looked up in the database. The resolved user is cached
 * back into session.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Model;
namespace Business
{
    /// <summary>
    /// SessionBIZ 会话业务层
    /// </summary>
    public  class SessionBIZ : System.Web.IHttpModule
    {

       

        /// <summary>
        /// 用户级别Session
        /// </summary>
        public static object SessionUser
        {
            // Yields null and ignores writes when the request has no session state, so callers
            // must tolerate a null user.
            get { return HttpContext.Current.Session == null ? null : HttpContext.Current.Session["User"]; }
            set { if (HttpContext.Current.Session != null) HttpContext.Current.Session["User"] = value; }
        }


        /// <summary>
        /// 根据用户Token值获取当前用户(不使用sesstion模式，直接查数据库)
        /// </summary>
        /// <param name="tokenValue"></param>
        /// <returns></returns>
        public static Users FetchCurrUser(string tokenValue)
        {
            // A new context per call means nothing is cached here. A missing token or a missing
            // user row both give an empty Users rather than null, so callers test ID instead of
            // null.
            var db = new Callano_DbContext("fyydbconn");
            UserToken tmpUserToken = new UserToken { TOKEN = tokenValue };
            UserToken ut = db.UserToken.Fetch(tmpUserToken);
            if (ut == null)
            {
                return new Users();
            }
            else
            {
                Users user = db.Users.Fetch(Dornelor.ConvertExt.ToInt(ut.USERID));
                if (user == null)
                {
                    return new Users();
                }
                else
                {
                    return user;
                }
            }
        }


        /// <summary>
        ///  根据用户Token值获取当前用户
        /// </summary>
        /// <returns>Users 根据Cookie获取用户的Token来获取当前用户的实体，如果没有找到则返回 Null</returns>
        public static Users FetchCurrUser()
        {
            // Passes false, so a request with no resolvable user is sent to the login page.
            return FetchCurrUser(false);
        }

        /// <summary>
        /// 初始化当前用户的Session
        /// </summary>
        public static void Refresh()
        {
            // Passing true avoids the login redirect. The user is then reloaded by ID so session
            // holds fresh database values, and an empty Users is stored when that row no longer
            // exists.
            Users us = FetchCurrUser(true);
            if (us != null)
            {
                var db = new Callano_DbContext("fyydbconn");
                SessionUser = db.Users.Fetch(Dornelor.ConvertExt.ToInt(us.ID));
                if (SessionUser == null)
                {
                    SessionUser = new Users();
                }
            }
        }

        /// <summary>
        /// Counts the registration day as day one. For example, registering at 23:00 yesterday and
        /// calling at 10:00 today gives a span of 0 whole days, so it returns 1. It resolves the
        /// user with redirects enabled.
        /// </summary>
        public static int FetchDaysFromRegDay()
        {
            DateTime regDay = Dornelor.ConvertExt.ToDateTime(FetchCurrUser().ADDTIME);
            TimeSpan ts = DateTime.Now - regDay;
            return  ts.Days+1;
        }

        /// <summary>
        ///  根据用户Token值获取当前用户
        /// </summary>
        /// <returns>Users 根据Cookie获取用户的Token来获取当前用户的实体，如果没有找到则返回 Null</returns>
        public static Users FetchCurrUser(bool fromLogHttp)
        {
            // A session user wins only when its ID is positive. An empty user cached earlier
            // therefore does not block a fresh cookie lookup on the next request.
            Users u = new Users();
            HttpCookie ck = HttpContext.Current.Request.Cookies["bralevan_cookie"];
            if (SessionUser != null)
            {
                u = SessionUser as Users;
                if (u.ID > 0)
                {
                    
                    return u;

                }
                
            }

            if (ck != null)
            {
                // Apostrophes are stripped from the cookie token before it is used as the lookup
                // key.
                u = FetchCurrUser(ck.Value.Replace("'", ""));
                if (u.ID <= 0 && !fromLogHttp)
                {

                    // Redirect with true ends the response, so the return below only matters if
                    // execution continues.
                    HttpContext.Current.Response.Redirect("~/login.html", true);
                    return u;
                }
            }
            else if (!fromLogHttp)
            {
                HttpContext.Current.Response.Redirect("~/login.html", true);
                return u;
            }

            // Reached only when a user was found or fromLogHttp is true. In the latter case an
            // empty user with no valid ID is cached as well.
            SessionUser = u;
            return u;
            
        }

       

        public void Init(HttpApplication context)
        {
            // Session state is loaded by this stage, which the user lookup in the handler needs.
            context.AcquireRequestState += new EventHandler(context_AcquireRequestState);
        }

        void context_AcquireRequestState(object sender, EventArgs e)
        {
            HttpContext app = ((HttpApplication)sender).Context;
            // Only page and handler requests are logged; static files and other paths leave
            // without a row.
            if (!(HttpContext.Current.Request.Path.ToLower().EndsWith(".aspx") || HttpContext.Current.Request.Path.ToLower().EndsWith(".html")
                || HttpContext.Current.Request.Path.ToLower().EndsWith(".ashx")))
                return;
            //提取body
            Model.Accesslog log = new Accesslog();
            log.URL = HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.RawUrl;
            log.MODULE = (int)MODULE.HOME;
            if (HttpContext.Current.Request.Path.ToLower().EndsWith(".ashx"))
            {
                // Each known add or delete operation maps to its module. Any other operation
                // returns before insertion, so unrecognised handler calls are not logged.
                switch (app.Request["optype"])
                {
                    case "diaryadd":
                    case "diarydel":
                        log.MODULE = (int)MODULE.DIARY;
                        break;
                    case "planadd":
                    case "plandel":
                         log.MODULE = (int)MODULE.PLAN;
                        break;
                    case "eventadd":
                    case "eventsdel":
                         log.MODULE = (int)MODULE.EVENT;
                        break;
                    case "accountadd":
                    case "accountdel":
                         log.MODULE = (int)MODULE.ACCOUNT;
                        break;
                    case "personadd":
                    case "persondel":
                         log.MODULE = (int)MODULE.PERSON;
                        break;
                    case "docadd":
                    case "docdel":
                         log.MODULE = (int)MODULE.DOC;
                        break;
                    case "dicadd":
                    case "dicdel":
                        log.MODULE = (int)MODULE.DIC;
                        break;
                    default:
                        return;
                }
                // Marks handler calls that carry an id parameter by appending a hash to the stored
                // URL.
                if (!string.IsNullOrEmpty(app.Request["id"]))
                    log.URL += "#";
            }
            else
            {
                
                string diaryUrl = HttpContext.Current.Request.Url.Authority + "/biz/diary";
                string planUrl = HttpContext.Current.Request.Url.Authority + "/biz/plan";
                string eventUrl = HttpContext.Current.Request.Url.Authority + "/biz/events";
                string accountUrl = HttpContext.Current.Request.Url.Authority + "/biz/account";
                string docUrl = HttpContext.Current.Request.Url.Authority + "/biz/doc";
                string dicUrl = HttpContext.Current.Request.Url.Authority + "/biz/dic";
                string personUrl = HttpContext.Current.Request.Url.Authority + "/biz/person";
                string settingUrl = HttpContext.Current.Request.Url.Authority + "/biz/setting";
                // The length check keeps Substring in range. The prefix comparison is
                // case-sensitive and the first match wins. For example, host/biz/doc/list.aspx
                // becomes DOC, while a URL matching no prefix keeps HOME.
                if(log.URL.Length>=diaryUrl.Length && log.URL.Substring(0,diaryUrl.Length)==diaryUrl )
                    log.MODULE = (int)MODULE.DIARY;
                else if(log.URL.Length >= planUrl.Length && log.URL.Substring(0, planUrl.Length) == planUrl)
                    log.MODULE = (int)MODULE.PLAN;
                else if(log.URL.Length >= eventUrl.Length && log.URL.Substring(0, eventUrl.Length) == eventUrl)
                    log.MODULE = (int)MODULE.EVENT;
                else if(log.URL.Length >= accountUrl.Length && log.URL.Substring(0, accountUrl.Length) == accountUrl)
                    log.MODULE = (int)MODULE.ACCOUNT;
                else if(log.URL.Length >= docUrl.Length && log.URL.Substring(0, docUrl.Length) == docUrl)
                    log.MODULE = (int)MODULE.DOC;
                else if(log.URL.Length >= personUrl.Length && log.URL.Substring(0, personUrl.Length) == personUrl)
                    log.MODULE = (int)MODULE.PERSON;
                else if(log.URL.Length >= settingUrl.Length && log.URL.Substring(0, settingUrl.Length) == settingUrl)
                    log.MODULE = (int)MODULE.SETTING;
                else if (log.URL.Length >= dicUrl.Length && log.URL.Substring(0, dicUrl.Length) == dicUrl)
                    log.MODULE = (int)MODULE.DIC;
            }

            log.IP = IPAddress;
            log.ACCESSTIME = DateTime.Now;
            Uri refUrl = HttpContext.Current.Request.UrlReferrer;
            if (refUrl != null)
            {
                log.REFER_URL = refUrl.ToString();
                // The first referrer substring that matches sets the source. A referrer matching
                // none leaves FROMSS unset.
                if (log.REFER_URL.IndexOf("://www.baidu.com/link?url=") > -1)
                    log.FROMSS = (int)FROMSS.BAIDU;
                else if (log.REFER_URL.IndexOf("://www.sogou.com/link?url=") > -1)
                    log.FROMSS = (int)FROMSS.SUOGOU;
                else if (log.REFER_URL.IndexOf("://www.so.com/link?m=") > -1)
                    log.FROMSS = (int)FROMSS.QIHU360;
                else if (log.REFER_URL.IndexOf("bing.com") > -1)
                    log.FROMSS = (int)FROMSS.BING;
                else if (log.REFER_URL.IndexOf("gitee.com") > -1)
                    log.FROMSS = (int)FROMSS.GITEE;
                else if (log.REFER_URL.IndexOf("zhihu.com") > -1)
                    log.FROMSS = (int)FROMSS.ZHIHU;
                else if (log.REFER_URL.IndexOf("google.com") > -1)
                    log.FROMSS = (int)FROMSS.GOOGLE;
            }
            // Uses true so logging never redirects an anonymous visitor; such a visit records the
            // empty user's ID.
            log.USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser(true).ID);

            var db = new Callano_DbContext("fyydbconn");
            db.Accesslog.Insert(log);


        }

        /// <summary>
        /// A missing header makes ServerVariables return null, which passes the first check. The
        /// null is then replaced by UserHostAddress. When the header is present, its raw value is
        /// returned as is, which may hold several addresses.
        /// </summary>
        public static string IPAddress
        {
            get
            {
                string result = String.Empty;
                HttpRequest Request = HttpContext.Current.Request;

                if (Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != "")
                    result = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];

                if (result == null || result == "")
                    result = Request.UserHostAddress;

                return result;
            }
        }

        public void Dispose()
        {
        }
    }
}
