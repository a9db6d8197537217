/*
 * Runs a page request through the ASP.NET runtime inside a hosting application domain and returns
 * status, headers and body through ref parameters. Before running, it finds the longest form field
 * in the post body. If that field is over 1500 characters, its decoded text is stored in a
 * database context opened with "sqlite", keyed by a GUID, and the query gets the other fields plus
 * GUID and READLOCAL=TRUE. Otherwise the whole body is appended to the query. A MyWorkerRequest
 * then carries query, cookie, content type and raw body into HttpRuntime, and any exception
 * becomes status 500 with the exception text.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Web;
using System.Collections.Generic;
using Fdb;

namespace webhosting
{
    /// <summary>
    /// HostObject runs page requests in the hosting application domain
    /// </summary>
    [Serializable]
    public class HostObject : MarshalByRefObject
    {
        #region Functions

        /// <summary>
        /// Creates the lifetime service
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting object no lease, so it is not disconnected while
            // the domain lives.
            return null;
        }
        /// <summary>
        /// Processes the request.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="query">The query.</param>
        /// <param name="postBody">The post body.</param>
        /// <param name="cookie">The cookie.</param>
        /// <param name="requestBytes"></param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="output">The output.</param>
        /// <param name="responseHeaderList">The response header list.</param>
        public void ProcessRequest(string fileName, string query, string postBody, 
            string cookie, string contentType,
            byte[] requestBytes,
            ref string statusCode, ref string output,
            ref List<KeyValue> responseHeaderList, ref byte[] responseBytes)
        {
            try
            {
                // GetParameterValue looks up "guid" then "GUID" and gives empty when neither is
                // present, which later triggers a fresh GUID.
                var requestId = QueryStringHelper.GetParameterValue(postBody, "GUID");
                // Values are still URL-encoded here, so the 1500 limit counts encoded characters;
                // an empty body yields an empty key and value and takes the short branch.
                var longParamKeyValue = QueryStringHelper.GetLongestParameter(postBody);
                var newPostParams = string.Empty;

                var longKey = longParamKeyValue.Key;//Key 和 value 可能为 string empty
                var longValue = longParamKeyValue.Value;
                
                // Example: "a=1&text=<2000 chars>" without GUID gives query
                // "...&a=1&GUID=<new>&READLOCAL=TRUE", and the text goes to the database.
                if (longValue.Length <= 1500) {
                    query += "&" + postBody;
                }
                else { 
                   //保存 request 数据带库中
                   newPostParams = string.Join("&", QueryStringHelper.SplitQueryString(postBody)
                        .Where(kv => kv.Key != longKey)
                        .Select(kv => kv.Key + "=" + kv.Value));
                   
                    // A GUID already in the body is kept as is; one is created only when it is
                    // missing or empty.
                    if (string.IsNullOrEmpty(requestId))
                    {
                        requestId = Guid.NewGuid().ToString();

                        // Any empty GUID or guid field is removed before the new one is appended,
                        // so the query carries a single GUID.
                        newPostParams = string.Join("&", QueryStringHelper.SplitQueryString(newPostParams)
                        .Where(kv => kv.Key != "GUID" && kv.Key != "guid")
                        .Select(kv => kv.Key + "=" + kv.Value));
                        newPostParams += "&GUID=" + requestId;
                    }

                   query +=  "&" + newPostParams;
                   // Marks that the longest field was moved out of the query into the stored
                   // record.
                   query += "&READLOCAL=TRUE";

                   var dataDb = new Model.Callano_DbContext("sqlite");
                    // A record for a reused GUID is fetched and overwritten rather than created a
                    // second time.
                    var requestData = dataDb.RequestData.Fetch(new Model.RequestData {RequestId = requestId});
                    if (requestData == null)
                    {
                        requestData = new Model.RequestData();
                        requestData.RequestId = requestId;
                    }
                    // Stored decoded, while the remaining fields stay encoded in the query.
                    requestData.RequestContent = HttpUtility.UrlDecode(longValue) ;
                
                    var result = dataDb.RequestData.WriteToDb(requestData);
                    if (!result.Success)
                    {
                        // Returns before the page runs; headers and response bytes stay as the
                        // caller passed them.
                        statusCode = "500";
                        output = "长文本存本地库失败:" + result.ResultString;
                        return;
                    }
                }

                var workerRequest = new MyWorkerRequest(fileName, query, cookie,
                    contentType,requestBytes);
                var context = new HttpContext(workerRequest);
                // Makes HttpContext.Current non-null on this thread while the runtime handles the
                // request.
                HttpContext.Current = context;
                HttpRuntime.ProcessRequest(workerRequest);

                statusCode = workerRequest.GetStatusCode();
                responseHeaderList = workerRequest.GetResponseHeaders();
                // Body text is returned only for non-200 statuses such as error pages; successful
                // content is read from responseBytes.
                if (!statusCode.Contains("200"))
                {
                    output = workerRequest.GetResponseBody();
                }
                responseBytes = workerRequest.GetResponseBytes();
            }
            catch (Exception ex)
            {
                // Any failure, including one from the runtime, is reported as 500 with the full
                // exception text in output.
                statusCode = "500";
                output = ex.ToString();
            }


        }
        #endregion
    }
}
