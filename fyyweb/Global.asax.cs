/*
 * Handles application-level events, and only Application_Error has a body: a 404 HttpException is
 * cleared and the client is sent to the login page, while other errors get default handling.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Routing;

using System.Timers;

namespace fyyweb
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)  //全局异常捕获, 404错误返回登录页
        {
            var error = Server.GetLastError() as HttpException;
            if (error != null && error.GetHttpCode() == 404)
            {
                // Clearing the error first stops ASP.NET from rendering its own error page.
                // Response.Redirect then ends the response.
                Server.ClearError();
                Response.Redirect("~/login.html");
            }
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

    }
}
