/*
 * Intercepts requests at the start of the ASP.NET pipeline and dispatches them by path. Init hooks
 * BeginRequest, which sends POST requests under /api/ to the matching ApiBIZ handler and non-POST
 * /sso requests to the SSO handler; any other request continues down the normal pipeline. A
 * handler exception is turned into an empty 500 response. A separate throttle stores the caller's
 * IP plus an API code in a static dictionary and refuses repeat calls within five seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Web;
using System.Web.Routing;
using System.IO;

namespace Business
{
    public class PathInterceptor : IHttpModule
    {
        private ApiBIZ _ApiBIZ = new ApiBIZ();

        public void Init(HttpApplication context)
        {
            context.BeginRequest += OnBeginRequest;
        }

        private void OnBeginRequest(object sender, EventArgs e)
        {
            HttpContext httpCtx = ((HttpApplication)sender).Context;
            if (String.IsNullOrEmpty(httpCtx.Request.Path))
            {
                return;
            }
            // Lower-casing makes the prefix checks below case-insensitive, so "/API/Login" matches
            // too.
            string path = httpCtx.Request.Path.ToLower();
            HttpContext current = HttpContext.Current;
            // The status is set to 200 before dispatch, and the catch block replaces it with 500
            // on failure.
            current.Response.StatusCode = 200;
            try
            {
                // A POST path that matches none of these prefixes falls through with no action and
                // is left to the normal pipeline.
                if (current.Request.RequestType == "POST")
                {
                    // Order matters: "/api/loginbytoken" also starts with "/api/login", so it must
                    // be tested first or token logins would reach LoginHND.
                    if (path.StartsWith("/api/loginbytoken"))
                    {
                        _ApiBIZ.LoginByTokenHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/login"))
                    {
                        _ApiBIZ.LoginHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/addorupdate"))
                    {
                        _ApiBIZ.AddPlanHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/fetchlist"))
                    {
                        _ApiBIZ.FetchPlanHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/fetchhabbit"))
                    {
                        _ApiBIZ.FetchHabbitHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/addhabbit"))
                    {
                        _ApiBIZ.AddHabbitHND(current);
                        return;
                    }
                    if (path.StartsWith("/api/fetchdatamap"))
                    {
                        _ApiBIZ.FetchDataMapHND(current);
                        return;
                    }
                }
                else if (path.StartsWith("/sso"))
                {
                    _ApiBIZ.SSO(current);
                    current.ApplicationInstance.CompleteRequest(); //重定向即为结果，不再找/sso文件
                }
            }
            catch (Exception)
            {
                //接口出错时不返回半截结果，告知客户端服务器错误
                current.Response.Clear();
                current.Response.StatusCode = 500;
                current.ApplicationInstance.CompleteRequest();
            }
        }

        static ConcurrentDictionary<string, DateTime> _visitTimeDictionary = new ConcurrentDictionary<string, DateTime>();

        bool CheckRequest(int apiCode)
        {
            string ipAddress = PathInterceptor.IPAddress;
            DateTime time = DateTime.MinValue;
            bool canInvoke = true;
            string key = $"{ipAddress}_{apiCode}";
            if (_visitTimeDictionary.TryGetValue(key, out time))
            {
                TimeSpan span = DateTime.Now.Subtract(time);
                if (span.TotalSeconds < 5)
                {
                    canInvoke = false;
                }
            }
            // The timestamp is refreshed even when a call is refused, so retries keep extending
            // the block: calls at 0s, 3s and 7s give true, false, false, because 7s is only 4s
            // after the refreshed 3s entry.
            _visitTimeDictionary.AddOrUpdate(key, DateTime.Now, (k, oldValue) => DateTime.Now);
            return canInvoke;
        }

        public static string IPAddress
        {
            get
            {
                string nIp = string.Empty;
                //抓取用户IP
                HttpRequest request = HttpContext.Current.Request;
                if (request.ServerVariables["HTTP_X_FORWARDED_FOR"] != "")
                {
                    nIp = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                }
                // Falls back to the connection's own address when the forwarded header is missing
                // or empty.
                if (nIp == null || nIp == "")
                {
                    nIp = request.UserHostAddress;
                }
                return nIp;
            }
        }

        public void Dispose()
        {
        }
    }
}
