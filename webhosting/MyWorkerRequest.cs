using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.IO;
using System.Text;

namespace webhosting
{
    /// <summary>
    /// Worker request that captures the status, headers and body
    /// of an ASP.NET response
    /// </summary>
    public class MyWorkerRequest : SimpleWorkerRequest
    {
        #region Variables
        private readonly string _cookie;
        private string _contentType;
        private readonly byte[] _requestData;
        private string _statusCode;
        private MemoryStream _responseBytes = new MemoryStream();
        private List<KeyValue> _responseHeaders = new List<KeyValue>();
        #endregion

        #region Constructors
        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="page">This corresponds to the path to the page.  For 
        /// example "MainMenu.aspx/SubMenu1.htm.  Note that you can request 
        /// any extension here.</param>
        /// <param name="query">Query for the request without page name.
        /// Like: color=green&amp;car=mini</param>
        /// <param name="cookie">Cookie for the request</param>
        public MyWorkerRequest(string page, string query, string cookie, string contentType, byte[] requestData)
            : base(page, query, TextWriter.Null)
        {
            _cookie = cookie;
            _contentType = contentType;
            _requestData = requestData;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Gets the file path of the request
        /// </summary>
        /// <returns>Returns full file name</returns>
        public override string GetFilePath()
        {
            return base.GetFilePath();
        }




        /// <summary>
        /// Records the HTTP status code
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="statusDescription"></param>
        public override void SendStatus(int statusCode, string statusDescription)
        {
            // Stored as code and description, for example "200 OK". It stays null until the
            // runtime sends a status.
            this._statusCode = statusCode + " " + statusDescription;
            base.SendStatus(statusCode, statusDescription);
        }

        /// <summary>
        /// collects header info sent by the runtime
        /// </summary>
        /// <param name="index">KnownResponseHeaderIndex</param>
        /// <param name="value">Corresponding value</param>
        /// <seealso cref="HttpWorkerRequest.KnownResponseHeaderIndex"/>
        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentLength) return; //Mono在此发送长度，服务器按实际（压缩后）内容另行计算
            var name = GetKnownResponseHeaderName(index);
            // A Set-Cookie carrying "ContentDisposition" is turned into a Content-Disposition
            // header. Its value is the text after the first '=' up to the next ';'. For example,
            // "ContentDisposition=attachment; filename=a.txt" gives "attachment".
            if (index == HeaderSetCookie && value!=null && value.Contains("ContentDisposition"))
            {
                name = "Content-Disposition";
                var headerlist = value.Split(new[]{'='});
                if (headerlist.Length > 1)
                {
                    value = headerlist[1].Split(new char[] {';'})[0];
                }
            }
            this._responseHeaders.Add(new KeyValue { Key = name, Value = value });
            base.SendKnownResponseHeader(index, value);
        }



        /// <summary>
        /// collects reponse info sent by the runtime
        /// </summary>
        /// <param name="data">Byte array returned from the file</param>
        /// <param name="length">Number of bytes to write</param>
        public override void SendResponseFromMemory(byte[] data, int length)
        {
            //Stuff the data into a byte array
            this._responseBytes.Write(data, 0, length);
            base.SendResponseFromMemory(data, length);
        }


        /// <summary>
        /// to get the cookie and content type to the called ASP page
        /// </summary>
        /// <param name="index">KnownRequestHeaderIndex</param>
        /// <returns>Header information</returns>
        /// <seealso cref="HttpWorkerRequest.KnownRequestHeaderIndex"/>
        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderCookie:
                    return this._cookie;
                case HeaderContentType:
                    return _contentType;
                case HeaderContentLength:
                    // The length is taken from the preloaded body so the runtime reads exactly
                    // that many bytes.
                    return _requestData.Length.ToString();
            }
            return base.GetKnownRequestHeader(index);
        }

        /// <summary>
        /// Gets the response body
        /// </summary>
        /// <returns></returns>
        public string GetResponseBody()
        {
            var buffer = this._responseBytes.ToArray();
            // The body is always decoded as UTF-8, whatever charset the response declares.
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Gets the response bytes
        /// </summary>
        /// <returns></returns>
        public byte[] GetResponseBytes()
        {
            var buffer = this._responseBytes.ToArray();
            return buffer;
        }

        /// <summary>
        /// 有请求体即为POST
        /// </summary>
        public override string GetHttpVerbName()
        {
            return _requestData.Length > 0 ? "POST" : "GET";
        }

        /// <summary>
        /// With the whole body reported as preloaded, the runtime takes it from
        /// GetPreloadedEntityBody.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return _requestData;
        }
        /// <summary>
        /// Gets the HTTP Response header list
        /// </summary>
        /// <returns></returns>
        public List<KeyValue> GetResponseHeaders() => this._responseHeaders;

        public string GetStatusCode() => this._statusCode;
        #endregion
    }
}
