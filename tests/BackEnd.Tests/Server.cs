using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Dornelor;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit builds one Server for the "server" collection and disposes it after the last test.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<Server>
    {
    }

    /// <summary>
    /// The PRO console server started as the README starts it (out/CALLANO.NetServe.exe under Mono),
    /// with web.config's EMTOKEN/EMKEY pointed at an SMTP listener of the test's own.
    /// </summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// Five levels up from the test binaries reaches the repository, whose out/ holds the built
        /// server.
        /// </summary>
        public static readonly string OutDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "out"));
        /// <summary>
        /// Also sent as EMKEY. DesEncrypt turns its 4 chars into 8 UTF-16 bytes, the length a DES
        /// key needs.
        /// </summary>
        public const string MailKey = "k9Q2";
        /// <summary>
        /// Created by the field initializer, so its port is known before the constructor builds the
        /// token.
        /// </summary>
        public readonly SmtpListener Mail = new SmtpListener();
        /// <summary>
        /// The cookies of the signed-in user, kept as a browser keeps them.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly string Url;
        readonly Process _process;
        readonly StringBuilder _console = new StringBuilder();
        readonly string _webConfig = Path.Combine(OutDir, "business", "web.config");
        readonly string _webConfigText;

        public Server()
        {
            // The original text is kept so Dispose can put it back.
            _webConfigText = File.ReadAllText(_webConfig);
            // The '#'-separated fields carry the listener's port, so the server mails to this
            // process.
            string token = DesEncrypt(MailKey, "noreply@oktodo.test#127.0.0.1#" + Mail.Port + "#noreply#secret");
            // Only the exact empty-value elements are replaced. If they already hold values, the
            // file is written unchanged.
            File.WriteAllText(_webConfig, _webConfigText
                .Replace("<add key=\"EMTOKEN\" value=\"\" />", "<add key=\"EMTOKEN\" value=\"" + token + "\" />")
                .Replace("<add key=\"EMKEY\" value=\"\" />", "<add key=\"EMKEY\" value=\"" + MailKey + "\" />"));
            // The config must be written before start so the server reads the test values.
            _process = Mono("CALLANO.NetServe.exe", _console);
            // The port comes from the server's startup line. Waits up to two minutes for it.
            Url = "http://127.0.0.1:" + WaitFor(@"本机访问地址 http://localhost:(\d+)/login.html").Groups[1].Value;
        }

        /// <summary>
        /// Starts an exe of out/ under Mono as the README does; its output is gathered into output.
        /// </summary>
        public static Process Mono(string exe, StringBuilder output, string dir = null)
        {
            var info = new ProcessStartInfo("mono", exe)
            {
                WorkingDirectory = dir ?? OutDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            // Lets Mono resolve file paths regardless of case and backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            // Output arrives on pool threads, so appends and ConsoleText lock the same builder.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public string ConsoleText
        {
            get { lock (_console) return _console.ToString(); }
        }

        public Match WaitFor(string pattern, int from = 0)
        {
            // 1200 tries of 100 ms each is about two minutes.
            for (int i = 0; i < 1200; i++)
            {
                // Searching from an offset keeps an earlier match from answering a later wait.
                Match match = Regex.Match(ConsoleText.Substring(from), pattern);
                if (match.Success)
                {
                    return match;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("console never showed " + pattern + ":\n" + ConsoleText);
        }

        /// <summary>
        /// Types a command at the console's >> prompt and waits for what it prints.
        /// </summary>
        public string Command(string line, string expect)
        {
            // Taken before writing the command, so a quick reply cannot land before the offset.
            int from = ConsoleText.Length;
            _process.StandardInput.WriteLine(line);
            return WaitFor(expect, from).Value;
        }

        /// <summary>
        /// The IIS stand-in: one request handed to webhosting.HostObject over out/business.
        /// </summary>
        public static string Iis(string path, string query = "", string body = "", string cookie = "", string dir = null)
        {
            var output = new StringBuilder();
            // Each argument is quoted and inner quotes escaped, so an empty argument still keeps
            // its position.
            var process = Mono("IisHost.exe " + string.Join(" ", new[] { path, query, body, cookie }.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")), output, dir);
            process.WaitForExit();
            process.WaitForExit(1000);
            return output.ToString();
        }

        public HttpResponseMessage Send(string pathAndQuery, HttpContent content = null)
        {
            // GET when there is no content, POST otherwise.
            var request = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, Url + "/" + pathAndQuery) { Content = content };
            request.Headers.ConnectionClose = true;
            // a client (so a connection group) of its own per request: the server closes every connection after answering
            var http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip, CookieContainer = Cookies, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(2) };
            return http.SendAsync(request).Result;
        }

        public string Text(string pathAndQuery, HttpContent content = null)
        {
            return Send(pathAndQuery, content).Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// handler.ashx?optype=..., the form fields given as "KEY=value".
        /// </summary>
        public JObject Post(string optype, params string[] fields)
        {
            // Split at the first '=' only, so values may contain '='. A field without '=' throws.
            var form = fields.Select(f => new KeyValuePair<string, string>(f.Substring(0, f.IndexOf('=')), f.Substring(f.IndexOf('=') + 1)));
            string text = Text("handler.ashx?optype=" + optype, new FormUrlEncodedContent(form));
            // A reply that is not JSON throws here and fails the test.
            return JObject.Parse(text);
        }

        public JObject PostJson(string optype, string json)
        {
            return JObject.Parse(Text("handler.ashx?optype=" + optype, new StringContent(json, Encoding.UTF8, "application/json")));
        }

        /// <summary>
        /// A multipart upload as a browser sends it (the server reads the boundary unquoted).
        /// </summary>
        public HttpResponseMessage Upload(string pathAndQuery, string fileName, byte[] bytes)
        {
            const string boundary = "----oktodoTestBoundary";
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(bytes, 0, bytes.Length);
            body.Write(tail, 0, tail.Length);
            var content = new ByteArrayContent(body.ToArray());
            // Added without validation so the boundary stays unquoted.
            content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
            return Send(pathAndQuery, content);
        }

        public JObject Import(string optype, params string[] rows)
        {
            return JObject.Parse(Upload("handler.ashx?optype=" + optype, "import.xlsx", Excel(rows)).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// The same spreadsheet uploaded in two pieces, then joined and imported by the "..._ok" optype.
        /// </summary>
        public JObject ImportInPieces(string optype, params string[] rows)
        {
            byte[] bytes = Excel(rows);
            // For an odd length, the second piece takes the extra byte.
            int half = bytes.Length / 2;
            // The upload reply's url is used with its leading '/' removed. Pieces are joined by
            // '|' in order.
            string first = (string)JObject.Parse(Upload("handler.ashx?optype=upload", "1_import.xlsx", bytes.Take(half).ToArray()).Content.ReadAsStringAsync().Result)["url"];
            string second = (string)JObject.Parse(Upload("handler.ashx?optype=upload", "2_import.xlsx", bytes.Skip(half).ToArray()).Content.ReadAsStringAsync().Result)["url"];
            return Post(optype, "fnames=" + first.TrimStart('/') + "|" + second.TrimStart('/'), "fullname=import.xlsx", "affixguid=", "affixbizid=0");
        }

        /// <summary>
        /// An .xlsx made by the project's ExcelHelper: the first row names the columns, cells split by '|'.
        /// </summary>
        public static byte[] Excel(params string[] rows)
        {
            var table = new DataTable();
            // The first row gives the columns. A later row with more cells than columns makes
            // Rows.Add throw.
            foreach (string column in rows[0].Split('|'))
            {
                table.Columns.Add(column);
            }
            foreach (string row in rows.Skip(1))
            {
                table.Rows.Add(row.Split('|'));
            }
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var excel = new ExcelHelper(file))
            {
                excel.DataTableToExcel(table, "Sheet1", true);
            }
            return File.ReadAllBytes(file);
        }

        public static DataTable ReadExcel(byte[] bytes, string extension)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            File.WriteAllBytes(file, bytes);
            using (var excel = new ExcelHelper(file))
            {
                return excel.ExcelToDataTable(string.Empty, true);
            }
        }

        public void Logout()
        {
            // Also used with no one signed in, before registering or signing in.
            Send("handler.ashx?optype=logout").Dispose();
        }

        /// <summary>
        /// Registers a new user (which signs them in) and answers the e-mail.
        /// </summary>
        public string NewUser()
        {
            Logout();
            // A random 8-hex-digit name makes each address unique, 14 characters in all.
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@t.cn";
            // Registering signs the user in. Its password matches Login's default.
            Assert.True((bool)Post("register", "EMAIL=" + email, "PWD=abc123", "PWD2=abc123")["Success"]);
            return email;
        }

        public void Login(string name, string password = "abc123")
        {
            Logout();
            Assert.True((bool)Post("login", "YHM=" + name, "PWD=" + password)["Success"]);
        }

        /// <summary>
        /// The DICCODE of the signed-in user's dictionary entry (search_dic's DICTYPE names).
        /// </summary>
        public string Dic(string dictype, string name)
        {
            // First() throws if the signed-in user has no entry of that name.
            return (string)Post("search_dic", "DICTYPE=" + dictype)["Data"].First(d => (string)d["DICNAME"] == name)["DICCODE"];
        }

        /// <summary>
        /// The same DES scheme that PortalBIZ.Decrypt reverses.
        /// </summary>
        public static string DesEncrypt(string key, string text)
        {
            // The same bytes serve as key and IV.
            byte[] keyBytes = Encoding.Unicode.GetBytes(key);
            var memory = new MemoryStream();
            using (var crypto = new CryptoStream(memory, new DESCryptoServiceProvider().CreateEncryptor(keyBytes, keyBytes), CryptoStreamMode.Write))
            {
                byte[] bytes = Encoding.Unicode.GetBytes(text);
                crypto.Write(bytes, 0, bytes.Length);
            }
            // Read only after the using block, since disposing the CryptoStream writes the final
            // padded block.
            return Convert.ToBase64String(memory.ToArray());
        }

        public void Dispose()
        {
            try
            {
                // The finally block restores web.config and stops the listener even if Kill
                // throws.
                _process.Kill();
                _process.WaitForExit(10000);
            }
            finally
            {
                File.WriteAllText(_webConfig, _webConfigText);
                Mail.Dispose();
            }
        }
    }

    /// <summary>
    /// A minimal SMTP listener on 127.0.0.1 that keeps the messages it receives.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, read back through Port.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();

        public SmtpListener()
        {
            _listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    // Clients are served one at a time, each until it closes the connection.
                    using (TcpClient client = _listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 test");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go");
                                var data = new StringBuilder();
                                while ((line = reader.ReadLine()) != ".")
                                {
                                    data.AppendLine(line);
                                }
                                lock (Messages) Messages.Add(data.ToString());
                            }
                            // After DATA, line holds the closing "." and is answered with 250.
                            writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// The body of the last message, decoded from base64.
        /// </summary>
        public string LastBody()
        {
            string message;
            lock (Messages) message = Messages.Last();
            // Headers end at the first empty line. The body's line breaks are removed before
            // base64 decoding.
            string body = message.Substring(message.IndexOf("\n\n") + 2).Replace("\n", "");
            return Encoding.UTF8.GetString(Convert.FromBase64String(body));
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
