using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("server")]
    public class ConsoleServerTests
    {
        readonly Server _server;

        public ConsoleServerTests(Server server)
        {
            _server = server;
        }

        [Fact]
        public void StartPrintsBannerDataFileBackupAndAddress()
        {
            // The data path is printed with backslashes, while the files are checked under the
            // root of this file system.
            string text = _server.ConsoleText;
            Assert.Contains("欢迎使用", text);
            Assert.Contains("数据存储路径 \\oktodo_pro_data\\oktodo.db", text);
            Assert.Contains("数据备份成功", text);
            Assert.Contains("初始化完成", text);
            Assert.True(File.Exists("/oktodo_pro_data/oktodo.db"));
            Assert.True(File.Exists("/oktodo_pro_bak/oktodo.db"));
        }

        [Fact]
        public void ConsoleAnswersAboutLoginAndClear()
        {
            Assert.Contains("此软件是OKTODO的PRO版", _server.Command("about", "此软件是OKTODO的PRO版"));
            // The login command prints the address with localhost instead of 127.0.0.1.
            Assert.Contains(_server.Url.Replace("127.0.0.1", "localhost") + "/login.html", _server.Command("login", "请复制链接到浏览器手动打开~~ \\S+"));
            _server.Command("clear", "");
            // The console must still answer after clear.
            Assert.Contains("此软件是OKTODO的PRO版", _server.Command("about", "此软件是OKTODO的PRO版"));
        }

        [Fact]
        public void SecondInstanceIsRefused()
        {
            var output = new StringBuilder();
            var second = Server.Mono("CALLANO.NetServe.exe", output);
            try
            {
                // Polls for up to 300 × 100 ms = 30 s, stopping as soon as the refusal text
                // appears.
                for (int i = 0; i < 300 && !output.ToString().Contains("谢谢"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Contains("请在已经打开的控制台窗口【oktodo】中输入login打开网页，谢谢！", output.ToString());
            }
            finally
            {
                // Killed in finally so the second instance never outlives the test.
                second.Kill();
            }
        }

        [Fact]
        public void WithoutAppcodeTheServerSaysSo()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "CALLANO.NetServe.exe", "webhosting.dll" })
            {
                File.Copy(Path.Combine(Server.OutDir, file), Path.Combine(dir, file));
            }
            // This config has no appSettings entries, so the app identifier is undefined.
            File.WriteAllText(Path.Combine(dir, "CALLANO.NetServe.exe.config"), "<configuration><appSettings /></configuration>");
            var output = new StringBuilder();
            var process = Server.Mono("CALLANO.NetServe.exe", output, dir);
            Assert.True(process.WaitForExit(60000));
            // The parameterless WaitForExit also waits for redirected output to be fully read
            // before it is checked.
            process.WaitForExit();
            Assert.Contains("未定义应用标识", output.ToString());
        }

        [Fact]
        public void ExportsWorkOnAFreshBuildBeforeAnyUpload()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Server.OutDir, "*.dll").Concat(new[] { Path.Combine(Server.OutDir, "IisHost.exe") }))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            // Assembles the business files into the fresh directory, as a new install would have
            // them.
            var build = Process.Start(new ProcessStartInfo("dotnet", "msbuild -nologo -nr:false -t:AssembleBusiness -p:OutDir=" + dir + "/ " + Path.Combine(Server.OutDir, "..", "CALLANO.NetServe", "CALLANO.NetServe.csproj")) { UseShellExecute = false });
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);

            string email = _server.NewUser();
            _server.Post("planadd", "JHMC=新装后导出", "ISLABEL=0");
            string token = (string)_server.PostJson("api_login", "{\"Name\":\"" + email + "\",\"Password\":\"abc123\"}")["TOKEN"];
            // The API token is accepted as the session cookie.
            string output = Server.Iis("/handler.ashx", "optype=planexport", "", "bralevan_cookie=" + token, dir);
            Assert.DoesNotContain("导出异常", output);
            // Single() requires the export to be the only file in that directory.
            string export = Directory.GetFiles(Path.Combine(dir, "business", "Affix", "file")).Single();
            Assert.Equal("新装后导出", Server.ReadExcel(File.ReadAllBytes(export), ".xlsx").Rows[0]["计划名称"]);
        }

        [Fact]
        public void StaticFilesComeWithTheirMimeTypeGzippedForText()
        {
            string dir = Path.Combine(Server.OutDir, "business", "static-test");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.css"), "body{color:red}");
            File.WriteAllBytes(Path.Combine(dir, "a.png"), new byte[] { 137, 80, 78, 71 });
            // HttpClient does not decompress by default, so the gzip encoding and the raw body
            // stay visible.
            var raw = new HttpClient();
            raw.DefaultRequestHeaders.ConnectionClose = true;
            HttpResponseMessage css = raw.GetAsync(_server.Url + "/static-test/a.css").Result;
            Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
            Assert.Contains("gzip", css.Content.Headers.ContentEncoding);
            Assert.Equal("body{color:red}", new StreamReader(new GZipStream(css.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress)).ReadToEnd());
            HttpResponseMessage png = _server.Send("static-test/a.png");
            Assert.Equal("image/png", png.Content.Headers.ContentType.MediaType);
            Assert.Empty(png.Content.Headers.ContentEncoding);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void EachClientKeepsItsOwnSignIn()
        {
            _server.NewUser();
            Assert.True((bool)_server.Post("fetch_portalobj")["Success"]);
            // No redirect following, so the Location header can be read. This client carries none
            // of the shared session's cookies.
            var stranger = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            stranger.DefaultRequestHeaders.ConnectionClose = true;
            Assert.Equal("/login.html", stranger.PostAsync(_server.Url + "/handler.ashx?optype=fetch_portalobj", new StringContent("")).Result.Headers.Location.OriginalString);
        }

        /// <summary>
        /// Writes bytes straight to the socket so malformed requests reach the server as written.
        /// ReadToEnd returns only once the server closes the connection.
        /// </summary>
        string Raw(string request)
        {
            using (var client = new TcpClient("127.0.0.1", new Uri(_server.Url).Port))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        [Fact]
        public void NoFileOutsideTheSiteAndNoCrashOnABadRequest()
        {
            // The ".." is percent-encoded. The reply is still 200 but must not contain the config
            // file.
            string outside = Raw("GET /%2e%2e/CALLANO.NetServe.exe.config HTTP/1.1\r\nHost: x\r\n\r\n");
            Assert.StartsWith("HTTP/1.1 200", outside);
            Assert.DoesNotContain("appcode", outside);
            Raw("GARBAGE\r\n\r\n");
            Raw("POST /handler.ashx?optype=prelogin HTTP/1.1\r\nContent-Length: many\r\n\r\n");
            // After the malformed requests, the server must still serve pages.
            Assert.Contains("<form", _server.Text("login.html"));
        }

        [Fact]
        public void MissingHtmlIsServedAsTheAspxPage()
        {
            _server.NewUser();
            Assert.Contains("action=\"diarylist.aspx\"", _server.Text("diarylist.html"));
            // Each "html:aspx" pair names a page whose HTML file is served by a differently named
            // aspx page.
            foreach (var alias in new[] { "todolist:planlist", "todoadd:planadd", "todoview:planview", "quadrant:planxiangxian", "calendar:plancld" })
            {
                Assert.Contains("action=\"" + alias.Split(':')[1] + ".aspx\"", _server.Text(alias.Split(':')[0] + ".html"));
            }
        }
    }
}
