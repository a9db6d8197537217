using System.IO;
using System.Text;
using System.Web;

namespace Dornelor
{
    public class HttpHelper
    {
        /// <summary>
        /// 以json作为本次请求的全部输出
        /// </summary>
        public static void ResponseJsonWrite(string json)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.ContentType = "application/json";
            response.Charset = "utf-8";
            response.Write(json);
            // CompleteRequest skips the rest of the pipeline without throwing, as Response.End
            // would. Code after this call still runs.
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="displayName">下载时显示的文件名</param>
        /// <param name="fullPath">文件完整路径</param>
        public static void DownLoadFile(string displayName, string fullPath)
        {
            using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                StreamToWebClient(fs, HttpContext.Current.Response, displayName, "application/octet-stream", Encoding.UTF8);
            }
        }

        /// <summary>
        /// 将流作为附件输出到浏览器
        /// </summary>
        public static void StreamToWebClient(Stream stream, HttpResponse response, string fileName, string contentType, Encoding encoding)
        {
            // Drops anything already buffered, so the file bytes are not preceded by page output.
            response.Clear();
            response.ContentType = contentType;
            response.ContentEncoding = encoding;
            // UrlEncode writes spaces as "+", which browsers keep literally in file names, so they
            // become "%20": "a b.pdf" gives "a%20b.pdf".
            response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName, encoding).Replace("+", "%20"));
            //PRO控制台服务器（webhosting.MyWorkerRequest）从名为ContentDisposition的cookie取下载文件名
            response.Cookies.Add(new HttpCookie("ContentDisposition", HttpUtility.UrlEncode(fileName, encoding).Replace("+", "%20")));
            // Copies from the stream's current position onward.
            stream.CopyTo(response.OutputStream);
            response.Flush();
            response.SuppressContent = true; //文件之后不再输出页面内容
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// 读取请求体文本
        /// </summary>
        public static string GetReqStringFromStream()
        {
            HttpRequest request = HttpContext.Current.Request;
            // Rewinds in case the body was already read earlier in the request.
            request.InputStream.Position = 0;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
