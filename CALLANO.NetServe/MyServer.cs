using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Threading;
using System.Web.Hosting;
using webhosting;

namespace velrario
{
    /// <summary>
    /// Small HTTP server on a TcpListener. It serves files from the site folder and hands aspx and
    /// ashx requests to a HostObject in an ASP.NET application domain. Each connection gets its own
    /// thread and carries one request, and the client is closed after the response.
    /// </summary>
    public class MyServer
    {

        private HostObject _hostObject = null;
        private bool _isRunning = true;
        private TcpListener _tcpListener = null;
        private string _virtualDir;
        private string _physicalDir;
        private string _siteRoot; //站点目录的完整路径（带结尾分隔符），静态文件只从其中读取
        private string _appCode;
        private string _appver;
        /// <summary>
        /// 128 KB (131072 bytes). Header lines are parsed from the first read only, so the whole
        /// header must arrive in it.
        /// </summary>
        const int BUFFER_SIZE = 1024 * 128;
        /// <summary>
        /// Keyed by full file path. It is filled only in Init, from the top-level images folder. A
        /// cached entry is served without the site-root check.
        /// </summary>
        Dictionary<string, FileContent> _fileCache = new Dictionary<string, FileContent>();
        object _cacheLock = new object();
        bool _isInitComplete = false;

        public string _LocalUrl = string.Empty;

        /// <summary>
        /// Keys are lower-case extensions without the dot. The default Dictionary lookup is
        /// case-sensitive, so "PNG" falls back to "*".
        /// </summary>
        private Dictionary<string, string> MIMEType = new Dictionary<string, string>()
            {
                {"htm","text/html"},
                {"html","text/html"},
                {"aspx","text/html"},
                {"php","text/html"},
                {"xml","text/xml"},
                {"json","application/json"},
                {"ashx","application/json"},
                {"txt","text/plain" },
                {"js","application/x-javascript"},
                {"css","text/css" },
                { "bmp","image/bmp"},
                {"ico","image/ico"},
                {"png", "image/png" },
                {"gif","image/gif"  },
                {"jpg","image/jpeg"  },
                {"jpeg","image/jpeg"  },
                {"webp","image/webp"},

                {"zip","application/zip" },
                {"*","*/*"}
            };

        public MyServer(string appCode, string virtualDir, string physicalDir)
        {
            try
            {
                _appCode = appCode;
                _virtualDir = virtualDir;
                _physicalDir = physicalDir;
                // The trailing separator keeps the prefix check from matching a sibling folder.
                // For a root of "C:\site\", a path like "C:\site2\a.js" does not match.
                _siteRoot = Path.GetFullPath(physicalDir.Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
                _appver = System.Configuration.ConfigurationManager.AppSettings["appver"];
                Console.WriteLine("                       欢迎使用                           ");
                Console.WriteLine("  ....    .   .   .......      ....      .....        ....");
                Console.WriteLine(" .    .   .  .       .        .    .     .      .    .    .");
                Console.WriteLine(".      .  . .        .       .      .    .       .  .      .");
                Console.WriteLine(".      .  .          .       .      .    .       .  .      .");
                Console.WriteLine(".      .  . .        .       .      .    .       .  .      .");
                Console.WriteLine(".      .  .  .       .       .      .    .      .   .      .");
                Console.WriteLine("  ....    .   .      .         ....      .....        ....  "); 

                // Console spinner. The dots cycle ".", "..", "...", then reset. The flag is
                // checked again before each write so nothing is drawn after Init clears the line.
                Thread waitingThread = new Thread(() =>
               {
                   var index = 0;
                   var dot = string.Empty;
                   while (!_isInitComplete)
                   {
                       if (index % 3 == 0)
                       {
                           dot = string.Empty;
                       }
                       if (_isInitComplete)
                       {
                           return;
                       }
                       dot += ".";
                       ClearCurrentLine();
                       Console.Write("初始化中" + dot);
                       index++;

                       Thread.Sleep(1000);
                   }

               });
                waitingThread.Start();

                // Init runs on its own thread so the constructor returns at once. Init then stays
                // in the accept loop.
                Thread thd = new Thread(() => Init());
                thd.Start();
            }
            catch (Exception ex)
            {
                // Only failures to create or start the threads land here. Exceptions thrown inside
                // Init stay on its thread.
                WriteLine("线程启动失败!" + ex.ToString(), true, false);
            }
           



        }

        void Init()
        {
            //设置默认端口
            var portId = 0;
            // Tries ports 8001 to 8998 and keeps the first one whose Start succeeds. portId stays
            // 0 when none does.
            for (int i = 8001; i < 8999; i++)
            {
                try
                {
                    portId = i;
                    _tcpListener = new TcpListener(IPAddress.Any, i);
                    _tcpListener.Start();
                }
                catch
                {
                    portId = 0;
                    continue;
                }

                break;

            }
            if (portId == 0)
            {
                WriteLine("未找到可用端口", true, false);
                return;
            }


            
            try
            {
                // Creates the ASP.NET application domain rooted at the physical folder. Every aspx
                // and ashx request goes through it.
                _hostObject = (HostObject)ApplicationHost.CreateApplicationHost(typeof(HostObject), _virtualDir, _physicalDir);

                // Preloads only top-level files in images. A cache hit needs realPath to match
                // FullName exactly, which holds only when _physicalDir is a full path in the same
                // form.
                var dir = new DirectoryInfo(_physicalDir + "\\images");
                var files = dir.GetFiles();
                foreach (var f in files)
                {
                    var fileContent = new FileContent();
                    fileContent.ContentBytes = ReadStaticFile(f.FullName);
                    _fileCache[f.FullName] = fileContent;
                }


                // Set before the following console output so the spinner stops first.
                _isInitComplete = true;
                ClearCurrentLine();
                //数据初始化
                string disk = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('\\', '/');
                string dataDir = disk + "\\" + _appCode + "_pro_data";
                string bakDir = disk + "\\" + _appCode + "_pro_bak";
                string upFilesDir = disk + "\\" + _appCode+"_pro\\business\\Affix\\file";
                var dbFileName = _appCode + ".db";

                Console.WriteLine("数据存储路径 " + dataDir + "\\" + dbFileName);
                Console.WriteLine("数据备份路径 " + bakDir + "\\" + dbFileName);
                Console.WriteLine("文件上传路径 " + upFilesDir);
                
                if (!Directory.Exists(bakDir))
                {
                   Directory.CreateDirectory(bakDir);  
                }
                if (!Directory.Exists(dataDir))
                {
                    Directory.CreateDirectory(dataDir); 
                }

                //copy初始数据到数据存储路径
                try
                {
                    var initialDbPath = Path.Combine(dataDir, dbFileName);
                    // The template is copied only when no database exists, so existing data is
                    // never overwritten. A failure here stops Init before the server accepts
                    // requests.
                    if (!File.Exists(initialDbPath))
                    {
                        File.Copy(_physicalDir + "\\bin\\template.db", initialDbPath, false);
                        Console.WriteLine("新建初始数据文件成功");
                    }
                }
                catch (Exception ex)
                {
                    WriteLine("新建初始数据文件失败\r\n" + ex.ToString(), true, true);
                    return;
                }
                //数据备份
                try
                {
                    // Each start overwrites the previous backup. A failure is logged, but startup
                    // continues.
                    File.Copy(dataDir + "\\" + dbFileName, Path.Combine(bakDir, dbFileName), true);
                    Console.WriteLine("数据备份成功");
                }
                catch (Exception ex)
                {
                    WriteLine("数据备份失败\r\n" + ex.ToString(), true, true);
                }
                Console.WriteLine("初始化完成");

                _LocalUrl = "http://localhost:" + portId + "/login.html";
                Console.WriteLine("本机访问地址 " + _LocalUrl);
                string hostname = Dns.GetHostName();   //获取本机名

                IPHostEntry ipEntry = Dns.GetHostEntry(hostname); //用主机名得到IP列表
                // Lists only IPv4 addresses other than 127.0.0.1.
                for (int i = 0; i < ipEntry.AddressList.Length; i++)
                {
                    if (ipEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        var ip = ipEntry.AddressList[i].ToString();
                        if (!"127.0.0.1".Equals(ip))
                        {
                            var inUrl = "http://" + ip + ":" + portId + "/login.html";
                            Console.WriteLine("内网访问地址 " + inUrl);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(_appver))
                {
                    Console.WriteLine("软件版本 " + _appver);
                }
                
                Console.WriteLine(">>login    输入login并回车可以打开系统登录页面");
                Console.WriteLine(">>clear    输入clear并回车可以清除当前屏幕显示");
                Console.WriteLine(">>about    输入about并回车可以输出关于信息");
                Console.ResetColor();


                // Counts down 3, 2, 1 at one-second steps.
                var time = 3;
                while (time > 0)
                {
                    ClearCurrentLine();
                    Console.Write(time + "秒后为你打开系统...");
                    time--;

                    Thread.Sleep(1000);
                }
                ClearCurrentLine();

                try
                {
                    // On .NET Framework, Process.Start with a URL opens the default browser.
                    Process.Start(_LocalUrl);

                }
                catch
                {
                    Console.WriteLine("自动打开系统失败！请复制链接到浏览器手动打开~~");
                }
                Console.Write(">>");
            }
            catch (Exception ex)
            {
                // Stops the spinner, which otherwise keeps writing over the error output.
                _isInitComplete = true;
                ClearCurrentLine();
                WriteLine("初始化失败!\r\n" + ex.ToString(), true, true);
                return;
            }


            


            while (_isRunning)
            {
                try
                {
                    // Blocks until a client connects. Each client is handled on a new thread, and
                    // an exception there closes that client.
                    TcpClient tcpClient = _tcpListener.AcceptTcpClient();

                    Thread thd = new Thread(() =>
                    {
                        try
                        {
                            ProcessRequest(tcpClient);
                        }
                        catch (Exception ex)
                        {
                            tcpClient.Close();
                            WriteLine("请求处理失败!\r\n" + ex.ToString(), false, true);
                        }
                    });
                    thd.Start();
                }
                catch (Exception ex)
                {
                    WriteLine("服务处理失败!\r\n" + ex.ToString(), true, false);
                }
            }
        }
        /// <summary>
        /// Blanks the line by writing a full window width of spaces, then returns the cursor to the
        /// start of the same row.
        /// </summary>
        public static void ClearCurrentLine()
        {
            var currentLine = Console.CursorTop;
            Console.SetCursorPosition(0, Console.CursorTop);
            Console.Write(new string(' ', Console.WindowWidth)); // 覆盖当前行
            Console.SetCursorPosition(0, currentLine);
        }
        private void ProcessRequest(TcpClient tcpClient)
        {
            NetworkStream stream = tcpClient.GetStream();
            string method = "GET";

            byte[] requestBuffer = new byte[BUFFER_SIZE];
            byte[] requestHeaderData = new byte[0];
            byte[] requestBodyData = new byte[0];
            MemoryStream dataStream = new MemoryStream();
            int requestLength = stream.Read(requestBuffer, 0, requestBuffer.Length);
            dataStream.Write(requestBuffer, 0, requestLength);
            // The decoded text includes the zero bytes after requestLength. TrimEnd below removes
            // them, and an empty read ends handling.
            string requestContent = Encoding.UTF8.GetString(requestBuffer);//不能用dataStream取

            requestContent = requestContent.TrimEnd(new char[1]);

            if (string.IsNullOrEmpty(requestContent))
            {
                return;
            }

            // Only "POST", in any letter case, counts as POST. Every other method is handled like
            // GET.
            method = requestContent.Length >= 4 ? requestContent.Substring(0, 4) : requestContent;
            if (method.ToLower().Equals("post"))
            {
                method = "POST";
            }

            var reqProps = requestContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            var pathInfoLine = reqProps[0];
            var pathinfoArr = pathInfoLine.Split(' ');
            // Header names are matched by case-sensitive prefix, so a lower-case "content-type"
            // header is not found.
            var contentTypeKV = reqProps.FirstOrDefault(s => s.StartsWith("Content-Type")) ?? string.Empty;
            if (!string.IsNullOrEmpty(contentTypeKV))
            {
                contentTypeKV = contentTypeKV.Split(new char[] { ':' })[1].Trim();
            }
            //每个客户端带自己的cookie（会话与登录令牌）
            var cookieKV = reqProps.FirstOrDefault(s => s.StartsWith("Cookie:")) ?? string.Empty;
            if (!string.IsNullOrEmpty(cookieKV))
            {
                cookieKV = cookieKV.Substring("Cookie:".Length).Trim();
            }

            var contentLength = reqProps.FirstOrDefault(s => s.StartsWith("Content-Length"));
            int contentLengthValue = 0;
            if (!string.IsNullOrEmpty(contentLength))
            {
                // A non-numeric value throws here. The per-connection handler then closes the
                // client.
                contentLengthValue = Convert.ToInt32(contentLength.Split(new char[] { ':' })[1].Trim());
            }

            string requestStrValue = string.Empty;//显示内容如下

            #region 如果是上传
            bool hasFormData = false;
            if (contentTypeKV.Contains("multipart/form-data"))
            {
                hasFormData = true;
                // Boundary is the text after the first '='. "multipart/form-data; boundary=abc"
                // gives formEnd "--abc--\r\n".
                var boundary = contentTypeKV.Split(new char[] { '=' })[1];

                var formStart = "--" + boundary + "\r\n";
                var formEnd = "--" + boundary + "--\r\n";
                requestStrValue = Encoding.UTF8.GetString(dataStream.ToArray());
                // Reads until the closing boundary appears or the stream ends. All bytes read so
                // far are decoded again after each read.
                while (!requestStrValue.Contains(formEnd))
                {
                    if ((requestLength = stream.Read(requestBuffer, 0, requestBuffer.Length)) <= 0)
                    { break; }
                    dataStream.Write(requestBuffer, 0, requestLength);
                    requestStrValue = Encoding.UTF8.GetString(dataStream.ToArray());//字节转字符串

                    if (requestStrValue.Contains(formEnd))
                    {
                        break;
                    }
                }
            }
            #endregion

            // Holds every byte read so far: the header plus whatever body has arrived.
            requestHeaderData = dataStream.ToArray();
            string httpVersion = pathinfoArr[pathinfoArr.Length - 1];
            // "GET /a/b.png?x=1 HTTP/1.1" gives url "/a/b.png?x=1" and httpVersion "HTTP/1.1".
            string url = pathinfoArr[1];

            string path = url.Split('?')[0];
            // "/images/a.png" becomes "images\a.png".
            string paramPath = path.TrimStart(new char[] { '/' }).Replace("/", "\\");//去掉开头的斜杆
            string realPath = _physicalDir.TrimEnd('\\')
                   + "\\" + HttpUtility.UrlDecode(paramPath);//拼出文件的完整路径 URL解码
            string queryString = url.Contains('?') ? url.Split('?')[1] : string.Empty;



            // The extension is the text after the last dot, with its case kept.
            var extension = paramPath.LastIndexOf(".") > -1 ? paramPath.Substring(paramPath.LastIndexOf(".") + 1, paramPath.Length - paramPath.LastIndexOf(".") - 1) : string.Empty;

            #region 获取body内容
            string requestBody = string.Empty;
            if ("POST".Equals(method))
            {
                if (contentLengthValue > 0)
                {
                    // The body is everything after the first blank line. Reading continues until
                    // Content-Length bytes have arrived or the stream ends.
                    requestBodyData = GetRequestBodyData(requestHeaderData);

                    while (requestBodyData.Length < contentLengthValue)
                    {

                        //读取当前字节，这里要从字节数组末尾开始 否则会覆盖已读取到的字节数据
                        if ((requestLength = stream.Read(requestBuffer, 0, requestBuffer.Length)) <= 0)
                        { break; }
                        dataStream.Write(requestBuffer, 0, requestLength);
                        requestHeaderData = dataStream.ToArray();
                        requestBodyData = GetRequestBodyData(requestHeaderData);
                    }
                    // A multipart body is passed only as bytes, with an empty string.
                    requestBody = hasFormData ? string.Empty : Encoding.UTF8.GetString(requestBodyData);

                }

            }
            #endregion



            byte[] sendBufferData = new byte[0];
            string mime = string.Empty;

            #region 确认请求的是是htmlpage文件
            // A path with no extension becomes manageforapp.aspx with appcode set to that path, so
            // "/demo" gives "appcode=demo". For app code "oktodo", nothing is sent.
            if (string.IsNullOrEmpty(extension))
            {
                //若请求没有扩展名 跳转到首页
                if (_appCode.Equals("oktodo"))
                {
                    return;
                }
                queryString = "appcode=" + paramPath;
                paramPath = "manageforapp.aspx";
                extension = "aspx";
            }
            else
            {
                if ("html".Equals(extension))
                {
                    //这里做个修改，若本床请求的是html文件，但文件不存在；则判断是否是desk类型的请求，如果是的话，替换请求文件后缀为aspx
                    if (!File.Exists(realPath))
                    {
                        if (_appCode.Equals("oktodo"))
                        {
                            if (paramPath.ToLower().Equals("todolist.html"))
                            {
                                paramPath = "planlist.html";
                            }
                            else if (paramPath.ToLower().Equals("todoadd.html"))
                            {
                                paramPath = "planadd.html";

                            }
                            else if (paramPath.ToLower().Equals("todoview.html"))
                            {
                                paramPath = "planview.html";
                            }
                            else if (paramPath.ToLower().Equals("quadrant.html"))
                            {
                                paramPath = "planxiangxian.html";
                            }
                            else if (paramPath.ToLower().Equals("calendar.html"))
                            {
                                paramPath = "plancld.html";
                            }
                        }
                        paramPath = paramPath.Replace(".html", ".aspx");
                        extension = "aspx";
                        realPath = _physicalDir.TrimEnd('\\')
                       + "\\" + HttpUtility.UrlDecode(paramPath);//拼出文件的完整路径 URL解码
                    }
                }
            }
            #endregion

            if (!MIMEType.TryGetValue(extension, out mime))
            {
                mime = MIMEType["*"];
            }



            //特殊处理aspx后缀的
            var isAspx = false;
            var statusCode = "200 OK";


            var responseHeaderList = new List<KeyValue>();

            if ("aspx".Equals(extension) || "ashx".Equals(extension))
            {
                isAspx = true;
                var respStr = string.Empty;
                _hostObject.ProcessRequest(paramPath, queryString, requestBody, cookieKV,
                    contentTypeKV, requestBodyData, ref statusCode, ref respStr, ref responseHeaderList, ref sendBufferData);
                // Only a 200 response with an octet-stream Content-Type becomes a download. Any
                // status other than 200 or 302 is printed and logged.
                if (statusCode.Contains("200"))
                {
                    //下载excel
                    if (responseHeaderList.Count(p => p.Key.Equals("Content-Type") && p.Value.Contains("application/octet-stream")) > 0)
                    {
                        mime = "application/octet-stream";
                    }
                }
                else if (!statusCode.Contains("302"))
                {
                    WriteLine(respStr, true, true);
                }
            }
            else
            {
                FileContent fileContent;
                if (_fileCache.TryGetValue(realPath, out fileContent))
                {
                    sendBufferData = fileContent.ContentBytes;
                }
                else if (Path.GetFullPath(realPath.Replace('\\', Path.DirectorySeparatorChar)).StartsWith(_siteRoot, StringComparison.OrdinalIgnoreCase))//只读站点目录内的文件
                {
                    sendBufferData = ReadStaticFile(realPath);
                }
            }




            //发送响应报文
            try
            {
                Send(stream, responseHeaderList, httpVersion, mime, sendBufferData.Length, statusCode, sendBufferData, isAspx);
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                WriteLine("向浏览器发送响应报文失败\r\n请求报文:" + requestContent + "\r\n失败详情:" + ex.ToString(), false, true);
            }
        }

        private byte[] GetRequestBodyData(byte[] requestData)
        {
            // The blank line between header and body is CR LF CR LF.
            var splitData = new byte[4] { 13, 10, 13, 10 };//换行回车就是13 10
            var indexOfBlank = this.IndexOfBytes(requestData, splitData);
            var indexOfBody = indexOfBlank + 4;
            var bodyData = requestData.Skip(indexOfBody).Take(requestData.Length - indexOfBody).ToArray();
            return bodyData;

        }
        /// <summary>
        /// 读取静态文件
        /// </summary>
        /// <param name="realPath"></param>
        /// <returns></returns>
        private byte[] ReadStaticFile(string realPath)
        {
            // A missing file gives an empty array rather than an exception.
            if (!File.Exists(realPath))
            {
                return new byte[0];
            }
            FileStream fStream = new FileStream(realPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader br = new BinaryReader(fStream);
            byte[] fbytes = new byte[fStream.Length];
            int nReadSize = 0;
            while ((nReadSize = br.Read(fbytes, 0, fbytes.Length)) != 0)
            { }
            br.Close();
            fStream.Close();

            return fbytes;
        }

        /// <summary>
        /// A 302 always redirects to /login.html and forwards only Set-Cookie headers. Any other
        /// response gets gzip for html, js and css.
        /// </summary>
        public void Send(NetworkStream stream, List<KeyValue> responseHeaderList, string httpVersion, string mime, int len, string statusCode, byte[] contentBytes, bool isAspx)
        {
            var headMsg = string.Empty;

            if (statusCode.Contains("302"))
            {
                headMsg = "HTTP/1.1 302 Found\r\nLocation: /login.html\r\n";
                //登录、退出时设置或清除的cookie交给浏览器
                foreach (var k in responseHeaderList.Where(p => "Set-Cookie".Equals(p.Key)))
                {
                    headMsg = headMsg + k.Key + ":" + k.Value + "\r\n";
                }
                headMsg += "Content-Type: text/plain\r\nContent-Length: 0\r\n\r\n";
            }
            else
            {
                headMsg = headMsg + httpVersion + " " + statusCode + "\r\n";
                headMsg += "Server:MyServer\r\n";
                headMsg = headMsg + "Content-Type:" + mime + "\r\n";



                //判断是下载
                if (mime.Equals("application/octet-stream"))
                {
                    var fileName = responseHeaderList.FirstOrDefault(p => p.Key.Equals("Content-Disposition"));
                    if (fileName != null)
                    {
                        headMsg = headMsg + "Content-Disposition:attachment;filename=" + "\"" + fileName.Value + "\"" + "\r\n";
                    }
                }
                else
                {
                    // This mime list must match the one that triggers compression below. Otherwise
                    // the header and the body disagree.
                    if (mime.Equals("text/html") || mime.Equals("application/x-javascript") || mime.Equals("text/css"))
                    {
                        headMsg += "Content-Encoding:gzip\r\n";
                    }

                    //你就可以通过发送这个响应报头增加连续性和吞吐量(可以用文件断点续传)。参数bytes是roadmap。
                    headMsg += "Accept-Rabges:bytes\r\n";

                    //可变头
                    foreach (var k in responseHeaderList)
                    {
                        headMsg = headMsg + k.Key + ":" + k.Value + "\r\n";
                    }




                    //Cache-Control: 这里设置为浏览器和中间代理服务器都可以缓存静态文件，最大有效时间是3600秒（1个小时）
                    if (mime.Contains("text/html") || mime.Contains("application/json"))
                    { }
                    else
                    {
                        headMsg += "Cache-Control:public, max-age=3600\r\n";
                    }
                    //若返回的是text,html元素则开启gzip压缩
                    if (mime.Equals("text/html") || mime.Equals("application/x-javascript") || mime.Equals("text/css"))
                    {
                        using (MemoryStream msTo = new MemoryStream())
                        {
                            using (var gzip = new System.IO.Compression.GZipStream(msTo,
                                  System.IO.Compression.CompressionMode.Compress))
                            {
                                // 压缩报文
                                gzip.Write(contentBytes, 0, contentBytes.Length);
                            }
                            contentBytes = msTo.ToArray();
                        }
                    }
                }

                // Computed after compression, so the length matches the bytes actually sent.
                headMsg = headMsg + "Content-Length:" + contentBytes.Length + "\r\n\r\n";

            }

            //解决http响应报文头信息(用来分隔主体信息的CLRF的格式)为换行回车\r\n 响应报文主体的问题
            var headStrBytes = Encoding.UTF8.GetBytes(headMsg);

            stream.Write(headStrBytes, 0, headStrBytes.Length);//先返回头信息
            stream.Write(contentBytes, 0, contentBytes.Length);//再返回响应主体
        }
        /// <summary>
        /// isShow writes to the console, and isError appends a timestamped line to the log file.
        /// </summary>
        private void WriteLine(string message, bool isShow = true, bool isError = false)
        {
            if (isShow)
            {
                Console.WriteLine(message);
            }
            if (isError)
            {
                var logFile = LogHelper.WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
                if (isShow)
                {
                    Console.WriteLine("错误日志文件存放路径:" + logFile);
                }
            }
        }

        /// <summary>
        /// Returns the first index where pattern occurs, or -1. It also returns -1 when the pattern
        /// is longer than the source.
        /// </summary>
        private int IndexOfBytes(byte[] source, byte[] pattern)
        {
            //第一层表示从第0位开始到最后第n个位(n=patter.lengt-1)为止
            for (int i = 0; i <= source.Length - pattern.Length; i++)
            {
                bool match = true;
                for (int j = 0; j < pattern.Length; j++)
                {
                    if (source[i + j] != pattern[j])
                    {
                        match = false;
                        break;
                    }
                }

                if (match) return i;
            }

            return -1;
        }
    }

    public class FileContent
    {
        public byte[] ContentBytes { get; set; }
        public string Ver { get; set; }
    }
    
}
