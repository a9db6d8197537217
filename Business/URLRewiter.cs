/*
 * Serves requests for .html addresses in an ASP.NET site. A small fixed set of page names is sent
 * back as the matching static HTML file from the application root. Every other name is turned into
 * a .aspx page under a sub-folder chosen from the page name, and that page is run in place with
 * Server.Execute. Any exception in either path is replaced by one fixed error message.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace Business
{
    /// <summary>
    /// Handler 的摘要说明
    /// </summary>
    public class URLRewiter : IHttpHandler
    {
        /// <summary>
        /// [系统调用]
        /// </summary>
        public URLRewiter()
        {
        }

        /// <summary>
        /// [系统调用]重写URL
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // The try covers both branches, so a missing HTML file, a failed page execution or any
            // other exception ends in the message written in the catch.
            try
            {
                string sCurrPage = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];

                //直接返回页面
                if ("about.html".Equals(sCurrPage.ToLower()) || "index.html".Equals(sCurrPage.ToLower())
                    || "login.html".Equals(sCurrPage.ToLower()) || "register.html".Equals(sCurrPage.ToLower())
                    || "agreement.html".Equals(sCurrPage.ToLower()) || "versiondl.html".Equals(sCurrPage.ToLower())
                    || "test.html".Equals(sCurrPage.ToLower()) || "apidoc.html".Equals(sCurrPage.ToLower()))
                {
                    //返回HTML
                    context.Response.ContentType = "text/html";
                    // MapPath resolves the name against the application root, so these pages are
                    // always read from the root, whatever folder the request named.
                    string str = System.IO.File.ReadAllText(context.Server.MapPath("~/" + sCurrPage));
                    context.Response.Write(str);
                }
                else
                {
                    string sBase = string.Empty;
                    string sURL = context.Request.Url.AbsolutePath.Replace(".html", ".aspx"); //只改路径，查询串原样传给页面

                    if (sCurrPage.ToLower().Contains("preview.html"))
                    {
                        sBase = "/biz/";
                    }
                    else if (sCurrPage.ToLower().Contains("download.html"))
                    {//文件下载
                        sBase = "/";
                    }
                    else if (sCurrPage.ToLower().Contains("portal.html"))
                    {//门户
                        sBase = "/biz/";
                    }
                    else if (sCurrPage.ToLower().Contains("search.html"))
                    {//搜索
                        sBase = "/biz/";
                    }
                    else if (sCurrPage.ToLower().Contains("affixlist.html"))
                    {//附件列表
                        sBase = "/affix/";
                    }
                    else if (sCurrPage.ToLower().Contains("diary"))
                    {//日志
                        sBase = "/biz/diary/";
                    }
                    else if (sCurrPage.ToLower().Contains("todolist"))
                    {//计划-列表
                        sBase = "/biz/plan/";
                        sURL = Regex.Replace(sURL, "todolist", "planlist", RegexOptions.IgnoreCase);
                    }
                    else if (sCurrPage.ToLower().Contains("todoadd"))
                    {//计划-新增
                        sBase = "/biz/plan/";
                        sURL = Regex.Replace(sURL, "todoadd", "planadd", RegexOptions.IgnoreCase);
                    }
                    else if (sCurrPage.ToLower().Contains("todoview"))
                    {//计划-查看
                        sBase = "/biz/plan/";
                        sURL = Regex.Replace(sURL, "todoview", "planview", RegexOptions.IgnoreCase);
                    }
                    else if (sCurrPage.ToLower().Contains("quadrant"))
                    {//计划-四象限
                        sBase = "/biz/plan/";
                        sURL = Regex.Replace(sURL, "quadrant", "planxiangxian", RegexOptions.IgnoreCase);
                    }
                    else if (sCurrPage.ToLower().Contains("calendar"))
                    {//计划-日历
                        sBase = "/biz/plan/";
                        sURL = Regex.Replace(sURL, "calendar", "plancld", RegexOptions.IgnoreCase);
                    }
                    else if (sCurrPage.ToLower().Contains("plan"))
                    {//计划
                        // Reached only by names with "plan" that matched none of the earlier
                        // tests; these keep their own name.
                        sBase = "/biz/plan/";
                    }
                    else if (sCurrPage.ToLower().Contains("event"))
                    {//事件
                        sBase = "/biz/events/";
                    }
                    else if (sCurrPage.ToLower().Contains("account"))
                    {//账户
                        sBase = "/biz/account/";
                    }
                    else if (sCurrPage.ToLower().Contains("doc"))
                    {//文档库
                        sBase = "/biz/doc/";
                    }
                    else if (sCurrPage.ToLower().Contains("dic"))
                    {//字典库
                        sBase = "/biz/dic/";
                    }
                    else if (sCurrPage.ToLower().Contains("person"))
                    {//通讯录
                        sBase = "/biz/person/";
                    }
                    else
                    {//默认
                        sBase = "/biz/setting/";
                    }
                    // Joins "~", the chosen folder, the rewritten path and the original query
                    // string. Server.Execute runs that page inside the current request, so the
                    // browser address does not change.
                    context.Server.Execute("~" + sBase + sURL + context.Request.Url.Query);
                }
            }
            catch (Exception)
            {
                context.Response.Write("对不起，出现问题！请联系系统管理员。"); //异常详情不给访问者看
            }
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for each request,
                // not reuse one.
                return false;
            }
        }

    }
}
