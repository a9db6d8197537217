/*
 * Handles the portal's account and home-page requests: login, registration, logout, feedback,
 * email verification codes, password change, the dashboard, search and the publication list. Each
 * public method that takes only an HttpContext reads request fields, passes them to an overload
 * that returns a Result, and writes that Result as JSON. Most queries are scoped to the current
 * user from SessionBIZ, so they need a logged-in session. The dashboard chart methods read the
 * instance field _Count_Type, which FetchPortalObj sets from the request before calling them.
 * Verification codes pass through ForgotPwdTest, then a Send_* method, then ChangePwdTest, and
 * share state only through the user row and a static wrong-guess counter.
 */
using Fdb;
using Fdb.Common;
using Dornelor;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Net.Mail;

namespace Business
{
    /// <summary>
    /// Each instance builds its own database context and helper objects, and keeps its chart period
    /// in _Count_Type, so a new PortalBIZ always starts with the monthly period.
    /// </summary>
    public class PortalBIZ
    {
        /// <summary>
        /// Every query and update in this class goes through this context, which opens on the
        /// connection name passed to its constructor.
        /// </summary>
        public Callano_DbContext _Callano_DbContext = new Callano_DbContext("fyydbconn");
        public AccountBIZ _AccountBIZ = new AccountBIZ();
        public DicBIZ _DicBIZ= new DicBIZ();
        public ChartBIZ _ChartBIZ = new ChartBIZ();

        /// <summary>
        /// Chart period selector: 0 today, 1 current month, 2 current year, 3 all time. Any other
        /// value builds no date filter, which gives the same result as 3. It starts at 1 and is
        /// overwritten by FetchPortalObj when the request carries COUNT_TYPE.
        /// </summary>
        public int _Count_Type = 1;

        /// <summary>
        /// Returns a fixed constant; it is not computed from the stored documents.
        /// </summary>
        public int GetPubMaxYear()
        {
            return 2022;
        }

        public List<Doc> GetPubList(int year)
        {
            List<Doc> doc_list = new List<Doc>();
            // Takes the user row matched on USERTYPE 1. Its ID scopes both the document query and
            // the dictionary subquery.
            Users adminUser = _Callano_DbContext.Users.Fetch(new Users()
            {
                USERTYPE = 1
            });
            // With no such user there is nothing to scope the query to, so an empty list is
            // returned rather than null.
            if (adminUser == null)
            {
                return doc_list;
            }
            // Keeps that user's documents whose doctype equals the DICCODE of the user's
            // dictionary entry with the given name and whose addtime falls in the requested year,
            // newest first. If the subquery finds no entry, the comparison is against NULL and no
            // rows match.
            doc_list = _Callano_DbContext.Doc.FetchList("select * from doc where userid=" + adminUser.ID + " and doctype=(select diccode from dic where dicname='FYY版本升级' and userid=" + adminUser.ID + ") and year(addtime)=" + year + " order by addtime desc");
            return doc_list;
        }

        #region 登录/退出/注册/注销

        /// <summary>
        /// 预登陆
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void PreLoginHND(HttpContext context)
        {
            Result result = new Result();
            try
            {
                // Auto-login is tried only while the browser still sends the flag cookie that
                // LoginHND sets when NOLOGIN is 1.
                HttpCookie isNoLoginCookie = System.Web.HttpContext.Current.Request.Cookies["bralevan_is_no_login_cookie"];
                if (isNoLoginCookie != null)
                {
                    string txt = isNoLoginCookie.Value;
                    if (txt == "1")
                    {
                        // FetchCurrUser(true) resolves the user. The request counts as logged in
                        // only when a user with a positive ID comes back.
                        Users loginUser = SessionBIZ.FetchCurrUser(true);
                        if (loginUser != null && loginUser.ID > 0)
                        {
                            result.Success = true;
                            //必须有值，否则前端无法判断成功
                            result.OBJ = "1";
                        }
                    }
                    else
                    {
                        result.Success = false;
                    }
                }
                else
                {
                    result.Success = false;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                // The full exception text goes back to the client in ErrorString.
                result.ErrorString = "预登录异常：" + ex.ToString();
            }
            // The JSON reply is written after the try block, so the client gets an answer even
            // when an exception was caught.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));       
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void LoginHND(HttpContext context)
        {
            Users user = new Users();
            // YHM holds whatever the user typed, a login name or an email. The overload tries it
            // both ways.
            user.LOGINNAME = context.Request["YHM"];
            user.PASSWORD = context.Request["PWD"];
            Result result = new Result();
            try
            {
                // Only an empty name is rejected here. The password goes to the overload as typed
                // and is hashed there.
                if (String.IsNullOrEmpty(user.LOGINNAME))
                {
                    result.Success = false;
                    result.ErrorString = "用户名未捕获到";
                }
                else
                {
                    // The overload also sets the session and cookies when it succeeds.
                    result = LoginHND(context, user);
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString() + " " + ex.StackTrace;
            }
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        public Result LoginHND(HttpContext context, Users user)
        {
            // A NOLOGIN value of 1 asks for the long-lived flag cookie that PreLoginHND checks.
            string NOLOGIN = context.Request["NOLOGIN"];
            Result result = new Result();
            ExecuteResult executeResult = new ExecuteResult();
            Users args = new Users();
            // args is a second probe that puts the typed name into EMAIL, so an email address
            // works in place of a login name.
            args.EMAIL = user.LOGINNAME;
            // The typed password is hashed the same way RegisterHND and ChangePwdHND store it, so
            // the stored hash can be matched directly. Both probes carry the same hash.
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");
            args.PASSWORD = user.PASSWORD;

            //获取登录的员工记录
            user = this._Callano_DbContext.Users.Fetch(user);
            // The first lookup uses LOGINNAME with the hashed PASSWORD. Only when it finds nothing
            // is the email probe tried; if that also fails, one message covers both cases.
            if (user == null)
            {
                //参数2做Email登录验证
                user = this._Callano_DbContext.Users.Fetch(args);
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "账号或密码错误，请重新输入。";
                    return result;
                }
            }
            // A matching but inactive account is refused before any token is written.
            if (user.ISACTIVE == 0)
            {
                result.Success = false;
                result.ErrorString = "该账号暂未激活";
                return result;
            }
            
            // A login name equal to this literal gets OBJ set to "1" in the reply. Other users
            // leave OBJ as it is.
            if ("demo_owner".Equals(user.LOGINNAME)) {
                result.OBJ = "1";
            }

            //更新状态
            string AG_GUID = System.Guid.NewGuid().ToString().ToUpper();
            // One uppercase GUID is the token in the user row, the new UserToken row and the
            // cookie, so all three hold the same value.
            user.TOKEN = AG_GUID;
            // The old LASTLOGINTIME moves to BEFORELOGINTIME before it is overwritten.
            // FetchPortalObj shows that value as the previous login time.
            user.BEFORELOGINTIME = user.LASTLOGINTIME;
            user.LASTLOGINTIME = DateTime.Now;
            // The user row is written first. If this update fails, no token row, session or cookie
            // is created.
            executeResult = this._Callano_DbContext.Users.Update(user);
            if (!executeResult.Success)
            {
                result.Success = false;
                result.ErrorString = "更新用户状态失败！" + executeResult.ResultString;
                return result;
            }


            //----------------会话----------------
            //记录会话
            UserToken userToken = new UserToken();
            userToken.USERID = Dornelor.ConvertExt.ToInt(user.ID);
            userToken.TOKEN = AG_GUID;
            userToken.ADDTIME = DateTime.Now;
            // Each login adds a UserToken row. If this insert fails, the user row already carries
            // the new token, but no session or cookie is set.
            executeResult = this._Callano_DbContext.UserToken.Insert(userToken);
            if (!executeResult.Success)
            {
                result.Success = false;
                result.ErrorString = "登录令牌创建失败！" + executeResult.ResultString;
                return result;
            }

            // The session user and forms authentication are set only after both database writes
            // succeed.
            SessionBIZ.SessionUser = user;


            // The persistent forms-auth cookie uses the LOGINNAME of the fetched row. When the
            // email probe matched, this differs from what was typed.
            FormsAuthentication.SetAuthCookie(user.LOGINNAME,true);

            //添加token会话cookie
            HttpCookie _cookie = new HttpCookie("bralevan_cookie", AG_GUID);
            // HttpOnly keeps the token cookie out of reach of page scripts.
            _cookie.HttpOnly = true;

            if (NOLOGIN == "1")
            {
                HttpCookie _isNoLoginCookie = new HttpCookie("bralevan_is_no_login_cookie", "1");
                // The flag cookie, like the token cookie below, expires ten years from today's
                // midnight.
                _isNoLoginCookie.Expires = DateTime.Today.AddYears(10);
                context.Response.AppendCookie(_isNoLoginCookie);
            }

            _cookie.Expires = DateTime.Today.AddYears(10);
            // The token cookie is appended whether or not NOLOGIN was set. Only the flag cookie
            // depends on it.
            context.Response.AppendCookie(_cookie);


            result.Success = true;
            return result;
        }
        #endregion


        #region 用户注册
        public void RegisterHND(HttpContext context)
        {             
            Users user = new Users();
            user.EMAIL = context.Request["EMAIL"];
            user.PASSWORD = context.Request["PWD"];
            // PWD2 is the confirmation entry, which RegisterTest compares with PWD.
            string pwd2=context.Request["PWD2"];

            // The overload hashes user.PASSWORD in place, so after this call the object holds the
            // hash, not the typed password.
            Result result = RegisterHND(user, pwd2);
            if (result.Success)
            {
                // Puts the plain password back (validation ensured it equals PWD) so LoginHND can
                // hash it itself. Passing the stored hash would hash it twice, and the login would
                // not match.
                user.PASSWORD = pwd2;
                // A successful registration logs the user in straight away, and the login Result
                // replaces the registration Result in the reply.
                result=LoginHND(context,user);
            }

            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(result));
        }

        public Result RegisterHND(Users user, string pwd2)
        {
            Result result = new Result();
            // Any validation failure returns before anything is written.
            result = RegisterTest(user,pwd2);
            if (!result.Success)
            {
                return result;
            }

            ExecuteResult executeResult=new ExecuteResult();

            // The new account gets a GUID, a generated nickname, the hashed password, USERTYPE 0
            // and ISACTIVE 1. ISACTIVE 1 lets LoginHND accept the account at once.
            user.USERGUID = System.Guid.NewGuid().ToString();
            user.USERNAME = NickName.Fetch();
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");
            user.USERTYPE = 0;
            user.ISACTIVE = 1;
            // This DIYCODE becomes the user's module switch string. FetchLastest and the sl chart
            // methods read it character by character.
            user.DIYCODE = "111111101001000100010100101111111111111111111111111111111111111111111000";
            user.ADDTIME = DateTime.Now;
            user.EDITTIME = DateTime.Now;
            
            //添加用户
            executeResult = this._Callano_DbContext.Users.Insert(user);
            // Each step runs only if the one before it succeeded. The code in ErrorString marks
            // the step that failed: 01 insert, 02 update, 03 default dictionary, 05 own Person
            // row.
            if (executeResult.Success)
            {
                user.ID = executeResult.ID;
                // USERCODE is the current year followed by the new ID; for example, ID 57 gives
                // the four-digit year then "57". It needs the ID from the insert, so a second
                // update writes it.
                user.USERCODE = DateTime.Now.Year + "" + user.ID;
                executeResult = this._Callano_DbContext.Users.Update(user);
                if (executeResult.Success)
                {
                    //创建班级
                    executeResult =this._DicBIZ.CreateDefaultDic(user);
                    // CreateDefaultDic receives the user after USERCODE has been set.
                    if (!executeResult.Success)
                    {
                        result.ErrorString = "03";
                    }
                    else 
                    {
                        //创建与自己相关的人
                        Person selfPerson = new Person();
                        // The Person row linked to the account copies its nickname, USERCODE and
                        // email, with STATUS -2 and USERID set to the new ID.
                        selfPerson.PERSONNAME = user.USERNAME;
                        selfPerson.USERCODE = user.USERCODE;
                        selfPerson.EMAIL = user.EMAIL;
                        selfPerson.STATUS = -2;
                        selfPerson.ADDTIME = DateTime.Now;
                        selfPerson.EDITTIME = DateTime.Now;
                        selfPerson.USERID = Dornelor.ConvertExt.ToInt(user.ID);
                        executeResult = this._Callano_DbContext.Person.Insert(selfPerson);
                        if (!executeResult.Success)
                        {
                            result.ErrorString = "05";
                        }
                    }
                }
                else
                {
                    result.ErrorString = "02";
                }
            }
            else
            {
                result.ErrorString = "01";
            }

            // Success reflects whichever step ran last. If a step fails, the steps after it do not
            // run.
            result.Success = executeResult.Success;
            if (!executeResult.Success)
            {
                // For example, a failed Person insert gives "(05)" followed by the failure text.
                result.ErrorString = "(" + result.ErrorString + ")注册失败！请联系服务商！";
            }
            return result;
        }

        public Result RegisterTest(Users user,string pwd2)
        {
            Result result = new Result();

            //邮箱基础验证
            Regex regEmail = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (String.IsNullOrEmpty(user.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }
            // The length limit of 50 characters is checked before the pattern.
            if (user.EMAIL.Length > 50)
            {
                result.ErrorString = "邮箱不得超过50个字符！";
                result.Success = false;
                return result;
            }
            if (!regEmail.IsMatch(user.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }
            // Any existing row with the same EMAIL rejects the registration.
            if (this._Callano_DbContext.Users.Fetch(new Users()
            {
                EMAIL = user.EMAIL
            }) != null)
            {
                result.ErrorString = "邮箱已存在！";
                result.Success = false;
                return result;
            }

            #region
            //密码验证
            if (String.IsNullOrEmpty(user.PASSWORD))
            {
                result.ErrorString = "请输入密码！";
                result.Success = false;
                return result;
            }
            // The password must be 6 to 10 characters. For example, "abc12" (5) fails and "abc123"
            // (6) passes.
            if (user.PASSWORD.Length < 6 || user.PASSWORD.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                result.Success = false;
                return result;
            }

            // This pattern is anchored, so every character must be a letter, digit or underscore.
            Regex regPassword = new Regex(@"^[A-Za-z0-9_]+$");
            if (!regPassword.IsMatch(user.PASSWORD))
            {
                result.ErrorString = "密码必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }

            // The confirmation is compared last, so a mismatch is reported only once the first
            // entry meets all the rules.
            if (!user.PASSWORD.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                result.Success = false;
                return result;
            }
            #endregion

            result.Success = true;
            return result;
        }

        #endregion

        #region 注销
        public void LogoutHND(HttpContext context)
        {
            //清空会话
            SessionBIZ.SessionUser = null;
            // Server-side sign-in state is cleared first: the session user, then the forms-auth
            // ticket, then the ASP.NET session.
            FormsAuthentication.SignOut();
            context.Session.Abandon();
            HttpContext.Current.Session.Clear();
            HttpContext.Current.Session.RemoveAll();

            //清空cookie
            context.Response.Cookies.Remove("bralevan_cookie");
            // Removing from Response.Cookies only drops cookies queued in this response. The
            // browser's copies are cleared by the expired cookies added below.
            context.Response.Cookies.Remove("bralevan_is_no_login_cookie");

            HttpCookie _cookie = new HttpCookie("bralevan_cookie");
            _cookie.Value = "$$$$$$$$$$$$$"; //使原有的cookie失效
            // An expiry date in the past tells the browser to discard the token cookie.
            _cookie.Expires = DateTime.Now.AddDays(-1);
            context.Response.Cookies.Add(_cookie);

            HttpCookie _isNoLoginCookie = new HttpCookie("bralevan_is_no_login_cookie");
            _isNoLoginCookie.Value = "$$$$$$$$$$$$$"; //使原有的cookie失效
            // The auto-login flag cookie gets the same treatment, so PreLoginHND stops finding it.
            _isNoLoginCookie.Expires = DateTime.Now.AddDays(-1);
            context.Response.Cookies.Add(_isNoLoginCookie);

            // Logout ends with a redirect to the login page instead of a JSON reply.
            context.Response.Redirect("~/login.html");
        }
        #endregion

        #region 用户反馈
        public void FeedbackHND(HttpContext context)
        {
            Suggestion suggestion = new Suggestion();
            // XM is the sender-name field of the form.
            suggestion.USERNAME = context.Request["XM"];
            suggestion.EMAIL = context.Request["EMAIL"];
            suggestion.CONTENT = context.Request["CONTENT"];

            // The Result of the overload is written as JSON as it is, including any validation
            // message.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FeedbackHND(context,suggestion)));
                 
        }

        public Result FeedbackHND(HttpContext context, Suggestion suggestion)
        {
            Result result = new Result();

            // Validation failures return before the insert.
            result = FeedbackTest(suggestion);
            if (!result.Success)
            {
                return result;
            }

            ExecuteResult executeResult=new ExecuteResult();

            // ADDTIME is stamped just before the insert.
            suggestion.ADDTIME = DateTime.Now;
            executeResult=this._Callano_DbContext.Suggestion.Insert(suggestion);

            result.Success = executeResult.Success;
            // ResultString is copied even on success, so a successful reply may still carry text
            // in ErrorString.
            result.ErrorString = executeResult.ResultString;

            return result;
        }

        public Result FeedbackTest(Suggestion suggestion)
        {
            Result result = new Result();

            //姓名验证
            if (String.IsNullOrEmpty(suggestion.USERNAME))
            {
                result.ErrorString = "请输入姓名！";
                result.Success = false;
                return result;
            }
            //邮箱验证
            if (String.IsNullOrEmpty(suggestion.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }
            // Name and email are each capped at 20 characters, a tighter email limit than the 50
            // allowed at registration.
            if (suggestion.USERNAME.Length > 20)
            {
                result.ErrorString = "姓名不得超过20个字符！";
                result.Success = false;
                return result;
            }
            if (suggestion.EMAIL.Length > 20)
            {
                result.ErrorString = "邮箱不得超过20个字符！";
                result.Success = false;
                return result;
            }
            // This is the same unanchored email pattern used in RegisterTest and ForgotPwdTest.
            Regex regEmail = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!regEmail.IsMatch(suggestion.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }

            result.Success = true;
            return result;
        }

        #endregion        

        #region 修改密码 获取验证码,获取验证码验证邮箱，用于修改密码
        public void Send_Updatepwd_Checkemail(HttpContext context)
        {
            Users user = new Users();
            user.EMAIL = context.Request["EMAIL"];
            // Only EMAIL is read; the rest of the flow works on the stored row found by that
            // address.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(Send_Updatepwd_CheckemailHND(context, user)));
        }
        public Result Send_Updatepwd_CheckemailHND(HttpContext context, Users user)
        {
            Result result = new Result();

            // ForgotPwdTest checks the address, enforces the 30-minute gap, copies the row's ID
            // into user, and returns the LOGINNAME in OBJ.
            result = ForgotPwdTest(user);
            if (!result.Success)
            {
                return result;
            }

            //获取随机验证
            string username = result.OBJ;
            // The code has six digits, from 100000 to 999999.
            int randomNum = NextSecureNumber(100000, 1000000);
            user.EMAILTESTCODE = randomNum.ToString();
            user.EMAILTESTTIME = DateTime.Now;
            user.EDITTIME = DateTime.Now;
            
            //保存记录
            ExecuteResult executeResult = this._Callano_DbContext.Users.Update(user);
            // The code and send time are saved before the mail goes out. If sending fails later,
            // ForgotPwdTest still makes the user wait 30 minutes before the next attempt.
            result.Success = executeResult.Success;
            result.ErrorString = executeResult.ResultString;
            if (!result.Success)
            {
                return result;
            }

            //配置
            string[] item= Decrypt(SettingBIZ.EMTOKEN).Split(new char[]{'#'});
            // The decrypted setting must split on '#' into exactly five fields: sender address,
            // host, port, account and password, in that order. An empty setting decrypts to an
            // empty string, splits into one field and fails here.
            if (item.Length!= 5)
            {
                result.Success = false;
                result.ErrorString = "请正确配置！";
                return result;
            }

            //发送邮件
            string fromEmail = item[0];
            string recipientEmail = user.EMAIL;
            string subject = "OKTODO-密码找回验证";
            string body = "";
            string host = item[1];
            string port = item[2];
            // The port field must pass IsInt before Convert.ToInt32 is reached.
            if (!ValidateHelper.IsInt(port))
            {
                result.Success = false;
                result.ErrorString = "请正确配置端口号！";
                return result;
            }
            int portInt = Convert.ToInt32(port);
            string account = item[3];
            string fromPwd = item[4];
            //主体内容
            body = "<html><body>欢迎使用OKTODO！你正在修改用户名【" + username + "】的密码。验证码:" + randomNum + "&nbsp;(30分钟内有效)</body></html>";
            
            // The Result from MailHelper becomes the reply, so its error text reaches the client
            // when sending fails.
            result = MailHelper.Send(fromEmail, recipientEmail, subject, body, host, portInt, account, fromPwd);
            if (!result.Success)
            {
                return result;
            }
            result.Success = true;

            // SessionBIZ.Refresh is called only after a successful send.
            SessionBIZ.Refresh();
            return result;
        }
        #endregion

        #region 获取验证码,验证邮箱，用于修改邮箱
        public void Send_Checkemail(HttpContext context)
        {
            Users user = new Users();
            // Only EMAIL is read. The lookup uses the address already stored on an account.
            user.EMAIL = context.Request["EMAIL"];

            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(Send_CheckemailHND(context, user)));
        }
        public Result Send_CheckemailHND(HttpContext context, Users user)
        {
            Result result = new Result();

            result = ForgotPwdTest(user);
            if (!result.Success)
            {
                // Only the not-found message is reworded. It tells the user to save the address
                // first, because ForgotPwdTest looks up the stored EMAIL.
                if (!String.IsNullOrEmpty(result.ErrorString) && result.ErrorString.Contains("邮箱不存在"))
                {
                    result.ErrorString = "邮箱不存在！请先点击保存，然后发送验证码。";
                }

                return result;
            }

            //获取随机验证
            string username = result.OBJ;
            // Same code range and save-before-send order as the password flow, so both flows share
            // the 30-minute gap on the same row.
            int randomNum = NextSecureNumber(100000, 1000000);
            user.EMAILTESTCODE = randomNum.ToString();
            user.EMAILTESTTIME = DateTime.Now;
            user.EDITTIME = DateTime.Now;
            
            //保存记录
            ExecuteResult executeResult = this._Callano_DbContext.Users.Update(user);
            result.Success = executeResult.Success;
            result.ErrorString = executeResult.ResultString;
            if (!result.Success)
            {
                return result;
            }

            //配置
            string[] item = Decrypt(SettingBIZ.EMTOKEN).Split(new char[] { '#' });
            // The mail settings are decrypted and split the same way as in the password flow: five
            // '#' fields, or a configuration error.
            if (item.Length != 5)
            {
                result.Success = false;
                result.ErrorString = "请正确配置！";
                return result;
            }

            //发送邮件
            string fromEmail = item[0];
            string recipientEmail = user.EMAIL;
            string subject = "OKTODO-邮箱验证";
            string body = "";
            string host = item[1];
            string port = item[2];
            if (!ValidateHelper.IsInt(port))
            {
                result.Success = false;
                result.ErrorString = "请正确配置端口号！";
                return result;
            }
            int portInt = Convert.ToInt32(port);
            string account = item[3];
            string fromPwd = item[4];
            //主体内容
            body = "<html><body>欢迎使用OKTODO！你正在验证用户名【" + username + "】的注册邮箱。验证码:" + randomNum + "&nbsp;(30分钟内有效)</body></html>";

            // Only the subject and body differ from the password flow; the sender settings are the
            // same.
            result = MailHelper.Send(fromEmail, recipientEmail, subject, body, host, portInt, account, fromPwd);
            if (!result.Success)
            {
                return result;
            }
            result.Success = true;

            // Refresh runs only after the mail was sent.
            SessionBIZ.Refresh();

            return result;
        }

        /// <summary>
        /// Returns minValue plus a random 32-bit value taken modulo the span, so results lie in
        /// [minValue, maxValue). For example, 100000 and 1000000 give a span of 900000, and a draw
        /// of 1234567 becomes 1234567 % 900000 = 334567, returned as 434567. If maxValue equals
        /// minValue, the span is zero and the modulo throws.
        /// </summary>
        private static int NextSecureNumber(int minValue, int maxValue)
        {
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                // Four bytes from the cryptographic generator are read as one unsigned 32-bit
                // integer.
                byte[] buffer = new byte[4];
                rng.GetBytes(buffer);
                uint value = BitConverter.ToUInt32(buffer, 0);
                return minValue + (int)(value % (uint)(maxValue - minValue));
            }
        }
        #endregion

        #region 忘记密码
        /// <summary>
        /// Both send methods call this check before a new code is generated.
        /// </summary>
        public Result ForgotPwdTest(Users user)
        {
            Result result = new Result();

            //邮箱验证
            if (String.IsNullOrEmpty(user.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }
            // The same 50-character limit and unanchored pattern as at registration.
            if (user.EMAIL.Length > 50)
            {
                result.ErrorString = "邮箱不得超过50个字符！";
                result.Success = false;
                return result;
            }
            Regex regEmail = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!regEmail.IsMatch(user.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }

            //校验用户记录
            Users fetchUser=this._Callano_DbContext.Users.Fetch(new Users()
            {
                EMAIL = user.EMAIL
            });
            // An unknown address returns "邮箱不存在". Send_CheckemailHND looks for this exact text to
            // reword it.
            if (fetchUser == null)
            {
                result.ErrorString = "邮箱不存在！";
                result.Success = false;
                return result;
            }
            //邮箱验证频率
            if (fetchUser.EMAILTESTTIME != null)
            {
                // Rate limit: a new code can be sent only once 30 minutes have passed. For
                // example, a last send 12.5 minutes ago gives difMinute -17.5, and the user is
                // told to wait 17.5 minutes. ChangePwdHND sets EMAILTESTTIME to DateTime.MinValue,
                // which makes the span huge and lets a new code go out at once.
                TimeSpan span = DateTime.Now - fetchUser.EMAILTESTTIME.Value;
                double difMinute = span.TotalMinutes - 30;
                if (difMinute < 0)
                {
                    result.ErrorString ="请" + difMinute * -1 + "分钟后再发送！";
                    result.Success = false;
                    return result;
                }
            }
            
            // Copies the row ID onto the caller's object, which the callers then pass to
            // Users.Update.
            user.ID = fetchUser.ID;
            
            result.Success = true;
            // LOGINNAME is returned in OBJ so the mail body can show which account the code is
            // for.
            result.OBJ = fetchUser.LOGINNAME;
            return result;
        }
        #endregion

        #region 修改密码
        public void ChangePwdHND(HttpContext context)
        {
            Users user = new Users();
            user.EMAIL = context.Request["EMAIL"];
            user.PASSWORD = context.Request["PWD"];
            // CHECKCODE is the code the user received by mail.
            user.EMAILTESTCODE = context.Request["CHECKCODE"];
            string pwd2 = context.Request["PWD2"];

            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(ChangePwdHND(context, user,pwd2)));
        }

        public Result ChangePwdHND(HttpContext context, Users user, string pwd2)
        {
            Result result = new Result();

            // ChangePwdTest also sets user.ID, which the update below relies on.
            result=ChangePwdTest(user, pwd2);
            if(!result.Success)
            {
                return result;
            }

            ExecuteResult executeResult = new ExecuteResult();

            // The new password is hashed the same way LoginHND hashes the typed one, so the next
            // login matches.
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");
            // Clearing the code makes it single-use. Setting the send time to DateTime.MinValue
            // lets ForgotPwdTest send a new code without waiting.
            user.EMAILTESTCODE = "";
            user.EMAILTESTTIME = DateTime.MinValue;
            user.EDITTIME = DateTime.Now;
            
            // The update writes the new hash, the cleared code and time, and EDITTIME to the row
            // with the ID copied in ChangePwdTest.
            executeResult = this._Callano_DbContext.Users.Update(user);
            result.Success = executeResult.Success;
            result.ErrorString = executeResult.ResultString;
            return result;
        }


        /// <summary>
        /// Static, so the counts are shared by every PortalBIZ instance and request in the process.
        /// Keys have the form "ID#code", so each issued code is counted separately.
        /// </summary>
        private static readonly Dictionary<string, int> _WrongCodeCount = new Dictionary<string, int>();

        /// <summary>
        /// 验证码（用户ID#验证码）输错的次数
        /// </summary>
        private static int CountWrongCode(string key)
        {
            // Locked because concurrent requests increment the same dictionary.
            lock (_WrongCodeCount)
            {
                int count;
                // TryGetValue leaves count at 0 for a new key, so the first wrong guess stores 1.
                _WrongCodeCount.TryGetValue(key, out count);
                _WrongCodeCount[key] = ++count;
                return count;
            }
        }

        public Result ChangePwdTest(Users user, string pwd2)
        {
            Result result = new Result();

            //验证码验证
            if (String.IsNullOrEmpty(user.EMAILTESTCODE))
            {
                // The entered code is checked first. A blank entry never reaches the database
                // lookup.
                result.ErrorString = "请输入验证码！";
                result.Success = false;
                return result;
            }

            //验证验证码有效性
            Users fetchUser=this._Callano_DbContext.Users.Fetch(new Users()
            {
                EMAIL = user.EMAIL
            });
            if (fetchUser == null)
            {
                result.ErrorString = "邮箱不存在！";
                result.Success = false;
                return result;
            }
            // The ID is copied so that ChangePwdHND updates this row.
            user.ID = fetchUser.ID;
            // A blank stored code never matches. After a code has been cleared, every guess fails
            // until a new code is sent.
            if (String.IsNullOrEmpty(fetchUser.EMAILTESTCODE) || fetchUser.EMAILTESTCODE != user.EMAILTESTCODE)
            {
                //同一验证码输错5次即作废，需重新获取
                if (!String.IsNullOrEmpty(fetchUser.EMAILTESTCODE) && CountWrongCode(fetchUser.ID + "#" + fetchUser.EMAILTESTCODE) >= 5)
                {
                    // For example, user 42 with stored code 123456 is counted under "42#123456".
                    // On the fifth wrong guess the stored code is blanked, so a new code must be
                    // requested.
                    fetchUser.EMAILTESTCODE = "";
                    this._Callano_DbContext.Users.Update(fetchUser);
                }
                result.ErrorString = "验证码无效！";
                result.Success = false;
                return result;
            }

            // A correct code older than 30 minutes is refused, matching the validity stated in the
            // mail.
            TimeSpan span = DateTime.Now - fetchUser.EMAILTESTTIME.Value;
            if (span.TotalMinutes > 30)
            {
                result.ErrorString = "验证码已经失效！";
                result.Success = false;
                return result;
            }

            //密码验证
            if (String.IsNullOrEmpty(user.PASSWORD))
            {
                result.ErrorString = "请输入新密码！";
                result.Success = false;
                return result;
            }
            // The confirmation must be present before the length and character rules run.
            if (String.IsNullOrEmpty(pwd2))
            {
                result.ErrorString = "请输入确认密码！";
                result.Success = false;
                return result;
            }
            // The same 6-to-10 length and character rules as RegisterTest, so a changed password
            // can also be used to log in.
            if (user.PASSWORD.Length < 6 || user.PASSWORD.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                result.Success = false;
                return result;
            }

            Regex regPassword = new Regex(@"^[A-Za-z0-9_]+$");
            if (!regPassword.IsMatch(user.PASSWORD))
            {
                result.ErrorString = "密码必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }
            if (!user.PASSWORD.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                result.Success = false;
                return result;
            }

            result.Success = true;
            return result;
        }
        #endregion

        #region 禅意主页

        public int FetchMsgCount()
        {
            // Counts Message rows with STATUS 0 whose RECEIVER_ID is the current user. A null or
            // empty scalar gives 0.
            Object obj = this._Callano_DbContext.Message.FetchDataObject("select count(1) from Message where STATUS=0 and RECEIVER_ID=" + Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID));
            if (obj != null && !String.IsNullOrEmpty(obj.ToString()))
            {
                return Convert.ToInt32(obj);
            }
            return 0;
        }

        /// <summary>
        /// 查询今日计划（主动排序）
        /// </summary>
        /// <returns></returns>
        public List<PlanEx> FetchTodoPlan()
        {
            // Selects top-level rows (pid 0) whose start date, with the time cut off, is on or
            // before now, and whose PLANSTATUS is 1 or 2.
            string SQL = "select * from plan where pid=0 and STR_TO_DATE(DATE_FORMAT(starttime, '%Y-%m-%d'), '%Y-%m-%d')<='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' and (PLANSTATUS<>'-100' or PLANSTATUS is null) and (PLANSTATUS=1 or PLANSTATUS=2) ";

            // Scoped to the current session user, so this needs a logged-in session.
            SQL += " and userid=" + SessionBIZ.FetchCurrUser().ID;

            // Newest start time first, with id breaking ties.
            SQL += " order by starttime desc,id desc";

            List<Plan> resultList = this._Callano_DbContext.Plan.FetchList(SQL);

            List<PlanEx> resultExList = new List<PlanEx>();
            foreach (Plan plan in resultList)
            {
                // Each row is wrapped in a PlanEx for the portal reply.
                PlanEx exPlan = new PlanEx(plan);
                resultExList.Add(exPlan);
            }

            return resultExList;
        }
        /// <summary>
        /// 查询今日任务（主动排序+被动排序）
        /// </summary>
        /// <returns></returns>
        public List<PlanEx> FetchTodoTask()
        {
            // Same filter as FetchTodoPlan except pid > 0, which selects rows that have a parent
            // plan.
            string SQL = "select * from plan where pid>0 and STR_TO_DATE(DATE_FORMAT(starttime, '%Y-%m-%d'), '%Y-%m-%d')<='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' and (PLANSTATUS<>'-100' or PLANSTATUS is null) and (PLANSTATUS=1 or PLANSTATUS=2) ";
            
            SQL += " and userid=" + SessionBIZ.FetchCurrUser().ID;

            SQL += " order by starttime desc,id desc";

            List<Plan> resultList = this._Callano_DbContext.Plan.FetchList(SQL);

            List<PlanEx> resultExList = new List<PlanEx>();
            foreach (Plan plan in resultList)
            {
                PlanEx exPlan = new PlanEx(plan);
                resultExList.Add(exPlan);
            }

            return resultExList;
        }

        public List<Plan> FetchStarPlan()
        {
            // The current user's starred plans, newest first. Rows with PLANSTATUS -100 are left
            // out, as in the other plan queries here.
            string sql = "select * from Plan where star=1 and userid=" + SessionBIZ.FetchCurrUser().ID + " and (PLANSTATUS<>'-100' or PLANSTATUS is null) order by addtime desc";
            return this._Callano_DbContext.Plan.FetchList(sql);
        }
        public List<Events> FetchStarEvent()
        {
            // Events, accounts, documents and persons use the same star and user filter, but with
            // no status clause.
            string sql = "select * from Events where star=1 and userid=" + SessionBIZ.FetchCurrUser().ID + " order by addtime desc";
            return this._Callano_DbContext.Events.FetchList(sql);
        }
        public List<Account> FetchStarAccount()
        {
            string sql = "select * from Account where star=1 and userid=" + SessionBIZ.FetchCurrUser().ID + " order by addtime desc";
            return this._Callano_DbContext.Account.FetchList(sql);
        }
        public List<Doc> FetchStarDoc()
        {
            string sql = "select * from Doc where star=1 and userid=" + SessionBIZ.FetchCurrUser().ID + " order by addtime desc";
            return this._Callano_DbContext.Doc.FetchList(sql);
        }
        public List<Person> FetchStarPerson()
        {
            string sql = "select * from Person where star=1 and userid=" + SessionBIZ.FetchCurrUser().ID + " order by addtime desc";
            return this._Callano_DbContext.Person.FetchList(sql);
        }
        /// <summary>
        /// 日志字数
        /// </summary>
        /// <returns></returns>
        public int FetchDiaryCharNum()
        {
            // Adds up the character lengths of CONTENT2. With no rows, SUM yields NULL, and the
            // checks below turn that into 0.
            string sql = "select sum(char_length(CONTENT2)) as charcount from diary where userid=" + SessionBIZ.FetchCurrUser().ID;

            //指定条件
            Object resultObj = this._Callano_DbContext.Diary.FetchDataObject(sql);
            if (resultObj == null)
            {
                return 0;
            }
            if (String.IsNullOrEmpty(resultObj.ToString()))
            {
                return 0;
            }
            // The scalar comes back as an object and is parsed through its string form.
            return Convert.ToInt32(resultObj.ToString());
        }

        /// <summary>
        /// 总计工作时间
        /// </summary>
        /// <returns></returns>
        public string FetchPlanWorkTime()
        {
            // Sums WORKTIME over the user's plans that do not have status -100.
            string sql = "select sum(WORKTIME) from plan where userid=" + SessionBIZ.FetchCurrUser().ID + " and (PLANSTATUS<>'-100' or PLANSTATUS is null)";

            //指定条件
            Object resultObj = this._Callano_DbContext.Diary.FetchDataObject(sql);
            if (resultObj == null)
            {
                return "0";
            }
            if (String.IsNullOrEmpty(resultObj.ToString()))
            {
                return "0";
            }
            decimal result = Convert.ToInt32(resultObj.ToString());
            if (result == 0)
            {
                return "0";
            }
            // The sum is divided by 60 and shown with two decimals; for example, 150 becomes
            // "2.50". Null, empty or zero results return "0" without decimals.
            result = result / 60;

            return result.ToString("F2");
        }

        /// <summary>
        /// 统计授权账本的指定金额
        /// </summary>
        /// <param name="sum_type">1今日收入2今日支出3本月收入4本月支出5本年收入6本年支出7所有收入8所有支出</param>
        /// <returns></returns>
        public string FetchSumMoney(int sum_type)
        {
            string accountSql = String.Empty;
            NHashtable accountParams = new NHashtable();

            #region 选取账本
            // The current book is the ZBFL dictionary entry with ISSTAR=1. When there is none, a
            // message string is returned in place of an amount, and FetchPortalObj stores it in
            // the money fields as it is.
            Dic book = this._DicBIZ.FetchDicByWhere("ZBFL", "ISSTAR=1");
            if (book != null)
            {
                accountSql = " and BOOKCODE=@bookcode";
            }
            else
            {
                return "未选择当前账本！";
            }
            #endregion

            string sql = String.Empty;
            // Odd codes sum rows with bigtype 1 or the first GUID; even codes use bigtype 2 or the
            // second GUID. Codes 1 and 2 cover today, 3 and 4 this month, 5 and 6 this year, and 7
            // and 8 all time.
            switch (sum_type)
            {
                case 1:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and (bigtype=1 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                    break;
                case 2:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and (bigtype=2 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "a95612df-ce71-4edd-b821-d52807475431");
                    break;
                case 3:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and (bigtype=1 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                    break;
                case 4:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and (bigtype=2 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "a95612df-ce71-4edd-b821-d52807475431");
                    break;
                case 5:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and (bigtype=1 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                    break;
                case 6:
                    sql = "select sum(money) from account where year(whentime)=" + DateTime.Now.Year + " and (bigtype=2 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "a95612df-ce71-4edd-b821-d52807475431");
                    break;
                case 7:
                    sql = "select sum(money) from account where (bigtype=1 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "114e5589-8335-4c64-8b32-91f7e416cdb1");
                    break;
                case 8:
                    sql = "select sum(money) from account where (bigtype=2 or bigtype=@bigtype) and userid=" + SessionBIZ.FetchCurrUser().ID + accountSql;
                    accountParams.Add("bigtype", "a95612df-ce71-4edd-b821-d52807475431");
                    break;

            }
            //不计算入首页账单的账目
            sql = sql + " and (nojrsz is null or NOJRSZ=0)";

            // bookcode is bound after the switch, so every case shares the same book parameter
            // with accountSql.
            accountParams.Add("bookcode", book.DICCODE);

            //指定条件
            Object resultObj = this._Callano_DbContext.FetchBaseDbLogic().FetchDataObject(sql, accountParams);
            // The query runs through the base logic object because it needs the parameter table.
            if (resultObj == null)
            {
                return "0.00";
            }
            if (String.IsNullOrEmpty(resultObj.ToString()))
            {
                return "0.00";
            }
            decimal result = Convert.ToDecimal(resultObj.ToString());
            if (result == 0)
            {
                return "0.00";
            }
            // Amounts are stored in hundredths, so a sum of 12345 is returned as "123.45". Null,
            // empty or zero sums give "0.00".
            result = result / 100;

            return result.ToString("F2");
        }

        public int FetchDocCharNum()
        {
            // The same character sum as FetchDiaryCharNum, but over doc. The Diary accessor is
            // only used to run the raw SQL.
            string sql = "select sum(char_length(CONTENT2)) as charcount from doc where userid=" + SessionBIZ.FetchCurrUser().ID;

            //指定条件
            Object resultObj = this._Callano_DbContext.Diary.FetchDataObject(sql);
            if (resultObj == null)
            {
                return 0;
            }
            if (String.IsNullOrEmpty(resultObj.ToString()))
            {
                return 0;
            }
            return Convert.ToInt32(resultObj.ToString());
        }

        /// <summary>
        /// 查询最近操作
        /// </summary>
        /// <returns></returns>
        public List<TKey> FetchLastest()
        {
            List<TKey> resultList = new List<TKey>();

            // Each of the first six DIYCODE characters turns one module on when it is '1': 0
            // diary, 1 plan, 2 events, 3 account, 4 doc, 5 person. An empty DIYCODE gives an empty
            // list.
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE))
            {
                return resultList;
            }
            
            if (SessionBIZ.FetchCurrUser().DIYCODE[0] == '1')
            {
                foreach (Diary diary in FetchLastestDiary())
                {
                    TKey kv = new TKey();
                    // Each entry carries a module label, the row GUID, the view page and the edit
                    // time used for sorting.
                    kv.name = "【日志】" + diary.CONTENT2;
                    kv.value = diary.DIAGUID;
                    kv.type = "diaryview.html";
                    kv.time = diary.EDITTIME;
                    resultList.Add(kv);
                }
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[1] == '1')
            {
                foreach (Plan plan in FetchLastestPlan())
                {
                    TKey kv = new TKey();
                    kv.name = "【计划】" + plan.PLANNAME;
                    kv.value = plan.PLANGUID;
                    kv.type = "planview.html";
                    kv.time = plan.EDITTIME;
                    resultList.Add(kv);
                }
            }

            if (SessionBIZ.FetchCurrUser().DIYCODE[2] == '1')
            {
                foreach (Events events in FetchLastestEvents())
                {
                    TKey kv = new TKey();

                    if (String.IsNullOrEmpty(events.CONTENT2))
                    {
                        // Without CONTENT2, the name comes from the SJ dictionary: first the
                        // top-level entry for BIGTYPE, then its child for SMALLTYPE. If either
                        // lookup fails, the name stays unset and the entry is still added.
                        Dic dicBig = _DicBIZ.FetchDic("SJ", 0, events.BIGTYPE);
                        if (dicBig != null)
                        {
                            Dic dicSmall = _DicBIZ.FetchDic("SJ", Dornelor.ConvertExt.ToInt(dicBig.ID), events.SMALLTYPE);
                            if (dicSmall != null)
                            {
                                kv.name = "【习惯】" + dicSmall.DICNAME;
                            } 
                        }
                    }
                    else {
                        kv.name = "【习惯】" + events.CONTENT2;
                    }
                    

                    kv.value = events.EVEGUID;
                    kv.type = "eventview.html";
                    kv.time = events.EDITTIME;
                    resultList.Add(kv);
                }
            }

            if (SessionBIZ.FetchCurrUser().DIYCODE[3] == '1')
            {
                foreach (Account account in FetchLastestAccount())
                {
                    TKey kv = new TKey();
                    // MONEY is in hundredths, so 2550 shows as "25.50元" followed by the content.
                    kv.name = "【记账】" + Convert.ToDouble((double?)account.MONEY / 100).ToString("F2") + "元 " + account.CONTENT2;
                    kv.value = account.ACCGUID;
                    kv.type = "accountview.html";
                    kv.time = account.EDITTIME;
                    resultList.Add(kv);
                }
            }

            if (SessionBIZ.FetchCurrUser().DIYCODE[4] == '1')
            {
                foreach (Doc doc in FetchLastestDoc())
                {
                    TKey kv = new TKey();
                    kv.name = "【文档】" + doc.TITLE;
                    kv.value = doc.DOCGUID;
                    kv.type = "docview.html";
                    kv.time = doc.EDITTIME;
                    resultList.Add(kv);
                }
            }

            if (SessionBIZ.FetchCurrUser().DIYCODE[5] == '1')
            {
                foreach (Person person in FetchLastestPerson())
                {
                    TKey kv = new TKey();
                    kv.name = "【人员】" + person.PERSONNAME;
                    kv.value = person.PERGUID;
                    kv.type = "personview.html";
                    kv.time = person.EDITTIME;
                    resultList.Add(kv);
                }
            }

            // All modules are merged, sorted by edit time with the newest first, and cut to 11
            // entries. For example, 7 diary and 6 plan items give 13, and the two oldest are
            // dropped.
            resultList = resultList.OrderByDescending(p => p.time).ToList();

            if (resultList.Count >= 11)
            {
                resultList = resultList.Take(11).ToList();
            }

            return resultList;
        }
        /// <summary>
        /// 最近操作的日志
        /// </summary>
        /// <returns></returns>
        public List<Diary> FetchLastestDiary()
        {
            // Each of these helpers returns the user's rows edited in the last ten days, newest
            // first.
            string SQL = "select * from Diary where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            List<Diary> resultList = this._Callano_DbContext.Diary.FetchList(SQL);

            return resultList;
        }

        /// <summary>
        /// 最近操作的计划
        /// </summary>
        /// <returns></returns>
        public List<Plan> FetchLastestPlan()
        {
            // Plans with PLANSTATUS -100 are left out of the recent list.
            string SQL = "select * from Plan where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " and (PLANSTATUS<>'-100' or PLANSTATUS is null) order by edittime desc";

            List<Plan> resultList = this._Callano_DbContext.Plan.FetchList(SQL);

            return resultList;
        }

        /// <summary>
        /// 最近操作的习惯
        /// </summary>
        /// <returns></returns>
        public List<Events> FetchLastestEvents()
        {
            // Events use BIGTYPE > -100 as their exclusion instead of a status column.
            string SQL = "select * from Events where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " and BIGTYPE>-100 order by edittime desc";

            List<Events> resultList = this._Callano_DbContext.Events.FetchList(SQL);

            return resultList;
        }

        /// <summary>
        /// 最近操作的记账
        /// </summary>
        /// <returns></returns>
        public List<Account> FetchLastestAccount()
        {
            // Account rows have no exclusion clause, so every edited row in the window is listed.
            string SQL = "select * from Account where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            List<Account> resultList = this._Callano_DbContext.Account.FetchList(SQL);

            return resultList;
        }
        /// <summary>
        /// 最近操作的文档
        /// </summary>
        /// <returns></returns>
        public List<Doc> FetchLastestDoc()
        {
            string SQL = "select * from Doc where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            List<Doc> resultList = this._Callano_DbContext.Doc.FetchList(SQL);

            return resultList;
        }

        /// <summary>
        /// 最近操作的人员
        /// </summary>
        /// <returns></returns>
        public List<Person> FetchLastestPerson()
        {
            string SQL = "select * from Person where edittime>='" + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss") + "' and userid=" + SessionBIZ.FetchCurrUser().ID + " order by edittime desc";

            List<Person> resultList = this._Callano_DbContext.Person.FetchList(SQL);

            return resultList;
        }

        #region 图表
        /// <summary>
        /// 计划
        /// </summary>
        /// <returns>1#legend#[]</returns>
        public string Fetch_jh_legend_JSON()
        {
            // The legend is built from the JHZT dictionary alone, without any user data.
            return this._ChartBIZ.Create_Legend_JSON("JHZT");
        }
        /// <summary>
        /// 计划数据
        /// </summary>
        /// <returns>
        /// 1#series_data
        /// </returns>
        public string Fetch_jh_series_data_JSON()
        {
            string logicWhere = string.Empty;

            // Builds a date prefix on addtime that ends in " and ", so it can sit directly in
            // front of the fixed conditions. Case 3 leaves it empty.
            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and day(addtime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }

            // Counts the user's plans per PLANSTATUS in the chosen period. ChartBIZ maps those
            // codes through JHZT, and FetchPortalObj uses fields 1 and 2 of the '#'-separated
            // result.
            string logicSQL = "select PLANSTATUS as name,count(1) as value from plan p where "+ logicWhere + " (PLANSTATUS<>'-100' or PLANSTATUS is null) and userid=" + SessionBIZ.FetchCurrUser().ID + " group by PLANSTATUS";

            return this._ChartBIZ.Create_Series_Data_JSON(logicSQL, "JHZT", string.Empty);
        }

        /// <summary>
        /// 习惯数据
        /// </summary>
        /// <returns>
        /// 1#legend#[]#series_data
        /// </returns>
        public string Fetch_sj_series_data_JSON()
        {

            string logicWhere = string.Empty;

            // The same period switch, applied to whentime instead of addtime.
            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }


            // Counts events per BIGTYPE and passes PID=0 as the condition for the SJ dictionary.
            string logicSQL = "select BIGTYPE as name,count(1) as value from events where "+ logicWhere + " (bigtype <> '-100' or bigtype is null) and userid="+ SessionBIZ.FetchCurrUser().ID + " group by BIGTYPE";

            return this._ChartBIZ.Create_Series_Data_JSON(logicSQL, "SJ", "PID=0");
        }

        /// <summary>
        /// 账务数据
        /// </summary>
        /// <returns></returns>
        public string Fetch_zc_series_data_JSON()
        {

            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }

            #region 选取账本
            // The book comes from AccountBIZ.FetchCurrBook. Its DICCODE is bound below as
            // @bookcode.
            Dic book = this._AccountBIZ.FetchCurrBook();
            #endregion

            // Sums money per SMALLTYPE for bigtype '2' or the same GUID that FetchSumMoney uses
            // for even codes. Rows flagged in NOJRSZ are skipped, as in FetchSumMoney.
            string logicSQL = "select SMALLTYPE as name,sum(money) as value from account where "+logicWhere+ "bookcode=@bookcode and (bigtype='2' or bigtype='a95612df-ce71-4edd-b821-d52807475431') and userid="+ SessionBIZ.FetchCurrUser().ID + " and (nojrsz is null or NOJRSZ=0) group by SMALLTYPE";

            NHashtable logicParams = new NHashtable();
            logicParams.Add("bookcode", book.DICCODE);

            // The dictionary condition selects entries with PID 15 or with that same GUID as their
            // parent.
            return this._ChartBIZ.Create_Series_Data_JSON(logicSQL, "SZ", "(PID=15 or PDICGUID='a95612df-ce71-4edd-b821-d52807475431')", logicParams);
        }

        /// <summary>
        /// 各部分数据
        /// </summary>
        /// <returns></returns>
        public string Fetch_sl_x_data_JSON()
        {
            // An empty DIYCODE gives an empty string instead of a JSON array.
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE))
            {
                return String.Empty;
            }
            List<string> xList = new List<string>();
            // Labels follow the same six DIYCODE positions and order as Fetch_sl_series_data_JSON,
            // so the two arrays line up entry for entry.
            if (SessionBIZ.FetchCurrUser().DIYCODE[0] == '1')
            {
                xList.Add("日志");
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[1] == '1')
            {
                xList.Add("计划");
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[2] == '1')
            {
                xList.Add("习惯");
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[3] == '1')
            {
                xList.Add("记账");
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[4] == '1')
            {
                xList.Add("文档");
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[5] == '1')
            {
                xList.Add("人际");
            }
            return JsonHelper.SerializeObject(xList);
        }


        /// <summary>
        /// 各部分数据
        /// </summary>
        /// <returns></returns>
        public string Fetch_sl_series_data_JSON()
        {
            if (String.IsNullOrEmpty(SessionBIZ.FetchCurrUser().DIYCODE))
            {
                return String.Empty;
            }

             int count = 0;
            object countObj = null;
            List<int> series_data = new List<int>();

            #region new 旧SQL
            // Each module builds its own period prefix because the date column differs: date for
            // diary, addtime for plan, doc and person, and whentime for events and account.
            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(date)=" + DateTime.Now.Year + " and month(date)=" + DateTime.Now.Month + " and day(date)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(date)=" + DateTime.Now.Year + " and month(date)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(date)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[0] == '1')
            {
                // Diary rows are counted by user and period only.
                countObj = this._Callano_DbContext.Diary.FetchDataObject("select count(1) from diary where " + logicWhere + " userid=" + SessionBIZ.FetchCurrUser().ID);
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }


            #region 计划
            logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and day(addtime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion
            if (SessionBIZ.FetchCurrUser().DIYCODE[1] == '1')
            {
                // Only top-level plans (pid 0) are counted, leaving out status -100.
                countObj = this._Callano_DbContext.Plan.FetchDataObject("select count(1) from plan where " + logicWhere + " pid=0 and userid=" + SessionBIZ.FetchCurrUser().ID + " and (PLANSTATUS<>'-100' or PLANSTATUS is null)");
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }
            #region 习惯
            logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion
            if (SessionBIZ.FetchCurrUser().DIYCODE[2] == '1')
            {
                // Events are counted with the same bigtype exclusion used by the event charts.
                countObj = this._Callano_DbContext.Diary.FetchDataObject("select count(1) from events where " + logicWhere + " (bigtype <> '-100' or bigtype is null) and userid=" + SessionBIZ.FetchCurrUser().ID);
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }
            if (SessionBIZ.FetchCurrUser().DIYCODE[3] == '1')
            {
                #region 账务
                logicWhere = string.Empty;

                switch (this._Count_Type)
                {
                    #region 今日
                    case 0:
                        logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                        break;
                    #endregion

                    #region 本月
                    case 1:
                        logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";
                        break;
                    #endregion

                    #region 本年
                    case 2:
                        logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                        break;
                    #endregion

                    #region 全部
                    case 3:
                        logicWhere = "";
                        break;
                        #endregion

                }
                #endregion

                //查账目的时候必须带账本参数****************************
                #region 选取账本
                Dic book = this._AccountBIZ.FetchCurrBook();
                #endregion
                NHashtable logicParams = new NHashtable();
                logicParams.Add("bookcode", book.DICCODE);


                // Accounts are counted only in the current book, through FetchCount with the bound
                // parameter.
                countObj = this._Callano_DbContext.FetchBaseDbLogic().FetchCount("select count(1) from account where " + logicWhere + " bookcode=@bookcode and userid=" + SessionBIZ.FetchCurrUser().ID, logicParams);
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }

            #region 文档
            logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and day(addtime)=" + DateTime.Now.Day + " and ";
                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion
            if (SessionBIZ.FetchCurrUser().DIYCODE[4] == '1')
            {
                // Doc and person counts use the addtime prefix built just above each of them.
                countObj = this._Callano_DbContext.Diary.FetchDataObject("select count(1) from doc where " + logicWhere + " userid=" + SessionBIZ.FetchCurrUser().ID);
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }

            #region 人际
            logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and day(addtime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion
            if (SessionBIZ.FetchCurrUser().DIYCODE[5] == '1')
            {
                countObj = this._Callano_DbContext.Diary.FetchDataObject("select count(1) from person where " + logicWhere + " userid=" + SessionBIZ.FetchCurrUser().ID);
                if (countObj != null && !String.IsNullOrEmpty(countObj.ToString()))
                {
                    count = Convert.ToInt32(countObj.ToString());
                }
                series_data.Add(count);
            }
            #endregion

            // If every count is zero, the list is emptied, so the client receives [] instead of a
            // row of zeros.
            if (series_data.Count(p => p > 0) == 0)
            {
                series_data.Clear();
            }

            return JsonHelper.SerializeObject(series_data);
        }

        /// <summary>
        /// 习惯小类
        /// </summary>
        /// <returns></returns>
        public string Fetch_sjxl_x_code_JSON()
        {
            #region 周期
            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion

            // Counts events per BIGTYPE and SMALLTYPE pair. The three sjxl methods run this same
            // query and differ only in the ChartBIZ builder: codes, legend or series, each with
            // ISSTAR=1 as the dictionary condition.
            string logicSQL = "select BIGTYPE as pname,SMALLTYPE as name,count(1) as value from events where "+ logicWhere + " (bigtype <> '-100' or bigtype is null) and userid="+ SessionBIZ.FetchCurrUser().ID + " group by BIGTYPE,SMALLTYPE";

            // This variant returns the two-level codes for the x axis.
            return this._ChartBIZ.Create_Legend_TwoCode_JSON(logicSQL, "SJ", "ISSTAR=1");
        }

        /// <summary>
        /// 习惯小类
        /// </summary>
        /// <returns></returns>
        public string Fetch_sjxl_x_data_JSON()
        {
            #region 周期
            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion

            string logicSQL = "select BIGTYPE as pname,SMALLTYPE as name,count(1) as value from events where "+ logicWhere + " (bigtype <> '-100' or bigtype is null) and userid="+ SessionBIZ.FetchCurrUser().ID + " group by BIGTYPE,SMALLTYPE";

            // This variant returns the legend text.
            return this._ChartBIZ.Create_Legend_JSON(logicSQL, "SJ", "ISSTAR=1");
        }

        /// <summary>
        /// 习惯小类
        /// </summary>
        /// <returns></returns>
        public string Fetch_sjxl_series_data_JSON()
        {
            #region 周期
            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and day(whentime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and month(whentime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(whentime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion

            string logicSQL = "select BIGTYPE as pname,SMALLTYPE as name,count(1) as value from events where "+ logicWhere + " (bigtype <> '-100' or bigtype is null) and userid="+ SessionBIZ.FetchCurrUser().ID + " group by BIGTYPE,SMALLTYPE";

            // This variant returns the series values.
            return this._ChartBIZ.Create_zSeries_Data_JSON(logicSQL, "SJ", "ISSTAR=1");
        }

        /// <summary>
        /// 附件类型-图例
        /// </summary>
        /// <returns></returns>
        public string Fetch_wd_x_data_JSON()
        {
            // The attachment-type legend comes from the FJLX dictionary alone.
            return this._ChartBIZ.Create_Legend_JSON("FJLX");
        }

        /// <summary>
        /// 附件类型-图形
        /// </summary>
        /// <returns></returns>
        public string Fetch_wd_series_data_JSON()
        {
            #region 周期
            string logicWhere = string.Empty;

            switch (this._Count_Type)
            {
                #region 今日
                case 0:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and day(addtime)=" + DateTime.Now.Day + " and ";

                    break;
                #endregion

                #region 本月
                case 1:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and month(addtime)=" + DateTime.Now.Month + " and ";

                    break;
                #endregion

                #region 本年
                case 2:
                    logicWhere = "year(addtime)=" + DateTime.Now.Year + " and ";
                    break;
                #endregion

                #region 全部
                case 3:
                    //不累计
                    logicWhere = "";
                    break;
                    #endregion

            }
            #endregion

            // Counts the user's attachments per AFFIXTYPE in the period. FetchPortalObj splits the
            // result into three '#' fields.
            string logicSQL = "select AFFIXTYPE as name,count(1) as value from affix where "+ logicWhere + "userid="+ SessionBIZ.FetchCurrUser().ID + " group by AFFIXTYPE";

            return this._ChartBIZ.Create_zSeries_Data_JSON(logicSQL,"FJLX");
        }

        #endregion

        #endregion

        #region 搜索工具
        /// <summary>
        /// 禅意主页
        /// </summary>
        /// <param name="context"></param>
        public void SearchHND(HttpContext context)
        {
            string keyword = context.Request["KEYWORD"];
            string moduletype = context.Request["MODULETYPE"];
            // PAGEINDEX is optional; the overload treats a missing value as page 1.
            string pageindex = context.Request["PAGEINDEX"];

            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(SearchHND(keyword, moduletype, pageindex)));

        }
        public Result<SearchItem> SearchHND(string keyword, string moduletype, string pageindex)
        {
            // The page index defaults to 1, and each page holds 20 items. A non-numeric value
            // throws before the try block.
            int pageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);//当前索引
            int pageSize = 20;//页面大小

            Result<SearchItem> result = new Result<SearchItem>();
            result.Data = new List<SearchItem>();
            try
            {
                // Spaces become SQL wildcards, so "weekly report" is searched as "%weekly%report%"
                // and matches the words in that order with anything between them. A null keyword
                // throws here and comes back as a failed Result.
                keyword = keyword.Replace(" ", "%");

                #region 日志
                // MODULETYPE 0 searches all six modules; the values 1 to 6 pick a single module
                // each.
                if (moduletype == "0" || moduletype == "1")
                {
                    // The entity passed to FetchList carries the user ID and the pattern wrapped
                    // in '%'. How FetchList combines the fields is decided inside FetchList.
                    foreach (Diary d in this._Callano_DbContext.Diary.FetchList(new Diary()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        CONTENT2 = "%" + keyword + "%"
                    }))
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = d.DIAGUID;
                        item.Module = "日志";
                        item.Content = d.CONTENT2;
                        item.AddTime = Dornelor.ConvertExt.ToDateString(d.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                }
                #endregion
                #region 计划
                if (moduletype == "0" || moduletype == "2")
                {
                    List<Plan> plans1 = this._Callano_DbContext.Plan.FetchList(new Plan()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        PLANNAME = "%" + keyword + "%",
                        CONTENT2 = "%" + keyword + "%"
                    });
                    // Plans are filtered after loading, keeping only rows whose PLANSTATUS
                    // converts to more than -100.
                    foreach (Plan p in plans1.Where(p=>Dornelor.ConvertExt.ToInt(p.PLANSTATUS)>-100).ToList())
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = p.PLANGUID;
                        item.Module = "计划";
                        item.Content = p.CONTENT2;
                        // Plans without CONTENT2 show their name instead.
                        if (String.IsNullOrEmpty(item.Content))
                        {
                            item.Content = p.PLANNAME;
                        }
                        item.AddTime = Dornelor.ConvertExt.ToDateString(p.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                  
                }
                #endregion
                #region 习惯
                if (moduletype == "0" || moduletype == "3")
                {
                    foreach (Events d in this._Callano_DbContext.Events.FetchList(new Events()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        CONTENT2 = "%" + keyword + "%"
                    }))
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = d.EVEGUID;
                        item.Module = "习惯";
                        item.Content = d.CONTENT2;
                        item.AddTime = Dornelor.ConvertExt.ToDateString(d.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                }
                #endregion
                #region 账务
                if (moduletype == "0" || moduletype == "4")
                {
                    List<Account> accs=this._Callano_DbContext.Account.FetchList(new Account()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        CONTENT2 = "%" + keyword + "%"
                    });

                    int accNum = 0;
                    // A numeric keyword also searches by amount in hundredths; for example, "12.5"
                    // looks for MONEY 1250. Zero or negative values skip this lookup. An account
                    // found both by text and by amount appears twice.
                    if (ValidateHelper.IsNumber(keyword))
                    {
                        accNum =Convert.ToInt32(Convert.ToDecimal(keyword) * 100);
                        if (accNum > 0)
                        {

                            foreach (Account d in this._Callano_DbContext.Account.FetchList(new Account()
                            {
                                USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                                MONEY = accNum
                            }))
                            {
                                accs.Add(d);
                            }
                            
                            
                        }
                    }
                    foreach (Account d in accs)
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = d.ACCGUID;
                        item.Module = "记账";
                        item.Content = d.CONTENT2;
                        if (String.IsNullOrEmpty(item.Content))
                        {
                            // Accounts without text show their amount, so 1250 appears as "12.50".
                            item.Content = (Dornelor.ConvertExt.ToInt(d.MONEY) / 100.0).ToString("F2");
                        }
                        item.AddTime = Dornelor.ConvertExt.ToDateString(d.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                }
                #endregion
                #region 文档
                if (moduletype == "0" || moduletype == "5")
                {
                    foreach (Doc d in this._Callano_DbContext.Doc.FetchList(new Doc()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        TITLE = "%" + keyword + "%",
                        CONTENT2 = "%" + keyword + "%"
                    }))
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = d.DOCGUID;
                        item.Module = "文档";
                        item.Content = d.CONTENT2;
                        if (String.IsNullOrEmpty(item.Content))
                        {
                            item.Content = d.TITLE;
                        }
                        item.AddTime = Dornelor.ConvertExt.ToDateString(d.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                }
                #endregion
                #region 人际
                if (moduletype == "0" || moduletype == "6")
                {
                    foreach (Person d in this._Callano_DbContext.Person.FetchList(new Person()
                    {
                        USERID = Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID),
                        INTRO="%" + keyword + "%",
                        PERSONNAME="%" + keyword + "%"
                    }))
                    {
                        SearchItem item = new SearchItem();
                        item.GUID = d.PERGUID;
                        item.Module = "人际";
                        // Person results show the name, even when only INTRO matched.
                        item.Content = d.PERSONNAME;
                        item.AddTime = Dornelor.ConvertExt.ToDateString(d.ADDTIME, "yyyy-MM-dd HH:mm:ss");
                        result.Data.Add(item);
                    }
                }
                #endregion 

                // AddTime is the fixed-width yyyy-MM-dd HH:mm:ss string, so sorting the strings
                // gives the same order as sorting by time.
                result.Data = result.Data.OrderByDescending(p => p.AddTime).ToList();


                result.Success = true;
                result.PageSize = pageSize;
                // Total counts all matches before paging. Page 2 then skips 20 items and takes the
                // next 20.
                result.Total = result.Data.Count;
                result.Data = result.Data.Skip((pageIndex - 1) * pageSize).ToList();
                result.Data = result.Data.Take(pageSize).ToList();

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }
        #endregion

        #region 首页

        public void FetchPortalObjHND(HttpContext context)
        {
            // Dates in this reply are serialized as yyyy-MM-dd HH:mm.
            HttpHelper.ResponseJsonWrite(JsonHelper.SerializeObject(FetchPortalObj(context),"yyyy-MM-dd HH:mm"));
        }

        public Result<PortalOBJ> FetchPortalObj(HttpContext context)
        {
            string countType = context.Request["COUNT_TYPE"];

            Result<PortalOBJ> result = new Result<PortalOBJ>();

            try
            {
                if (!String.IsNullOrEmpty(countType))
                {
                    // COUNT_TYPE sets the period for every chart method called below, so it must
                    // be set before they run. A non-numeric value throws and is reported in the
                    // Result.
                    this._Count_Type = Convert.ToInt32(countType);
                }

                PortalOBJ portalObj = new PortalOBJ();

                // RegDays and BeforeLoginTime come from the session user. BeforeLoginTime is the
                // value LoginHND moved out of LASTLOGINTIME.
                portalObj.RegDays = SessionBIZ.FetchDaysFromRegDay();
                portalObj.BeforeLoginTime = ConvertHelper.getDbValueToShortDate(SessionBIZ.FetchCurrUser().BEFORELOGINTIME, "yyyy年MM月dd日 HH时mm分");
                portalObj.planlist = this.FetchTodoPlan();
                portalObj.tasklist = this.FetchTodoTask();

                portalObj.starplanlist = this.FetchStarPlan();
                portalObj.eventlist = this.FetchStarEvent();
                portalObj.accountlist = this.FetchStarAccount();
                portalObj.doclist = this.FetchStarDoc();
                portalObj.personlist = this.FetchStarPerson();

                portalObj.lastest_list = this.FetchLastest();

                // The jh result is split on '#' and parts 1 and 2 are used; sj, zc and wd use
                // parts 0 to 2. A string with fewer parts throws, and the whole reply fails.
                string[] jhArr=this.Fetch_jh_series_data_JSON().Split(new char[] { '#'});
                portalObj.jh_legend_json = jhArr[1];
                portalObj.jh_series_data_json = jhArr[2];

                string[] sjArr = Fetch_sj_series_data_JSON().Split(new char[] { '#' });
                portalObj.sj_legend_code_json = sjArr[0];
                portalObj.sj_legend_json = sjArr[1];
                portalObj.sj_series_data_json = sjArr[2];

                string[] zcArr = Fetch_zc_series_data_JSON().Split(new char[] { '#' });
                portalObj.zc_legend_code_json = zcArr[0];
                portalObj.zc_legend_json = zcArr[1];
                portalObj.zc_series_data_json = zcArr[2];

                // The x labels and series counts come from the same DIYCODE positions, so they
                // stay aligned.
                portalObj.sl_x_data_json = Fetch_sl_x_data_JSON();
                portalObj.sl_series_data_json = Fetch_sl_series_data_JSON();

                portalObj.sjxl_x_code_json = Fetch_sjxl_x_code_JSON();
                portalObj.sjxl_x_data_json = Fetch_sjxl_x_data_JSON();
                portalObj.sjxl_series_data_json = Fetch_sjxl_series_data_JSON();

                string[] wdArr = Fetch_wd_series_data_JSON().Split(new char[] { '#' });
                portalObj.wd_x_code_json = wdArr[0];
                portalObj.wd_x_data_json = wdArr[1];
                portalObj.wd_series_data_json = wdArr[2];

                portalObj.DiaryCharNum = this.FetchDiaryCharNum();
                portalObj.PlanWorkTime = this.FetchPlanWorkTime();
                // Codes 1 to 8 fill the income and spending figures for today, this month, this
                // year and all time, in income/spending pairs.
                portalObj.TodayIn = this.FetchSumMoney(1);
                portalObj.TodayPay = this.FetchSumMoney(2);
                portalObj.ThisMonthIn = this.FetchSumMoney(3);
                portalObj.ThisMonthPay = this.FetchSumMoney(4);
                portalObj.ThisYearIn = this.FetchSumMoney(5);
                portalObj.ThisYearPay = this.FetchSumMoney(6);
                portalObj.TotalIn = this.FetchSumMoney(7);
                portalObj.TotalPay = this.FetchSumMoney(8);
                // The balance comes from AccountBIZ in hundredths and is shown with two decimals.
                portalObj.TotalBalance=(this._AccountBIZ.CalcuBalance(Dornelor.ConvertExt.ToInt(SessionBIZ.FetchCurrUser().ID))/100.0).ToString("F2");
                portalObj.DocCharNum = this.FetchDocCharNum();
                portalObj.MsgCount = this.FetchMsgCount();
                result.Data = new List<PortalOBJ>();
                result.Data.Add(portalObj);

                // Reserve carries DIYCODE so the client can show the same modules the server
                // counted.
                result.Reserve = SessionBIZ.FetchCurrUser().DIYCODE;
                result.Success = true;

            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        #endregion

        #region 邮箱内容解密
        /// <summary>
        /// Reverses the DES encryption of the mail settings: Base64 text goes in, Unicode text
        /// comes out. Empty input returns an empty string without decrypting.
        /// </summary>
        private string Decrypt(string str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return String.Empty;
            }

            DESCryptoServiceProvider cryptoServiceProvider = new DESCryptoServiceProvider();
            // The Unicode bytes of EMKEY serve as both key and IV. DES takes an 8-byte key, which
            // a four-character EMKEY gives in UTF-16.
            byte[] key = Encoding.Unicode.GetBytes(SettingBIZ.EMKEY);
            byte[] buffer = Convert.FromBase64String(str);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoServiceProvider.CreateDecryptor(key, key), CryptoStreamMode.Write);
            cryptoStream.Write(buffer, 0, buffer.Length);
            // FlushFinalBlock decrypts the last block and removes the padding before the stream's
            // bytes are read.
            cryptoStream.FlushFinalBlock();
            return Encoding.Unicode.GetString(memoryStream.ToArray());
        }
        #endregion
    }
}
