using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Tests in the "server" collection share one Server fixture, so xUnit runs them one after
    /// another rather than in parallel.
    /// </summary>
    [Collection("server")]
    public class DocTests
    {
        readonly Server _server;

        public DocTests(Server server)
        {
            _server = server;
            // Each test signs in as a new user, so searches, totals and .Single() see only the
            // rows this test made.
            _server.NewUser();
        }

        JObject Upload(string name, byte[] bytes, string query)
        {
            // The handler answers with JSON, which is read synchronously; extra form fields ride
            // in the query string.
            return JObject.Parse(_server.Upload("handler.ashx?optype=upload&" + query, name, bytes).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A blank PNG: only its width and height matter to the tests that use it.
        /// </summary>
        static byte[] Picture(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void UploadedPictureGetsAThumbnailAndDownloadsUnderItsName()
        {
            byte[] picture = Picture(800, 400);
            // issmall=1 asks for a thumbnail. The 800x400 picture is expected to report a width of
            // 350.
            JObject file = Upload("风景.png", picture, "issmall=1&affixguid=g1&affixbizid=5");
            Assert.Equal(350, (int)file["width"]);
            // Checks the thumbnail file on disk as well as the reported width.
            Assert.Equal(350, Image.FromFile(Path.Combine(Server.OutDir, "business", "Affix", "file", (string)file["thuname"])).Width);
            JToken affix = _server.Post("search_affix")["Data"].Single();
            Assert.Equal("风景.png|3", (string)affix["ORINAME"] + "|" + (string)affix["AFFIXTYPE"]);
            Assert.Equal(new[] { DateTime.Now.Year }, _server.Post("fetch_affix_year")["Data"].Select(y => (int)y["value"]));

            HttpResponseMessage download = _server.Send("download.aspx?id=" + (int)file["id"]);
            Assert.Equal(picture, download.Content.ReadAsByteArrayAsync().Result);
            // The non-ASCII file name reaches the header as percent-encoded UTF-8 bytes in
            // lower-case hex.
            Assert.Contains("%e9%a3%8e%e6%99%af.png", download.Content.Headers.ContentDisposition.ToString());
            // The posted affixdown route must return the same bytes as download.aspx.
            Assert.Equal(picture, _server.Send("handler.ashx?optype=affixdown", new FormUrlEncodedContent(new Dictionary<string, string> { { "ID", ((int)file["id"]).ToString() } })).Content.ReadAsByteArrayAsync().Result);

            Assert.True((bool)_server.Post("affixdel", "GUID=g1")["Success"]);
            // A second delete of the same GUID is reported as not found rather than as success.
            Assert.Equal("未找到！", (string)_server.Post("affixdel", "GUID=g1")["ErrorString"]);
        }

        [Fact]
        public void DownloadPageChecksItsParameters()
        {
            // With no query the page reports empty parameters; with a type but no matching file it
            // reports a missing file.
            Assert.StartsWith("参数空！", _server.Text("download.aspx"));
            Assert.StartsWith("文件不存在！", _server.Text("download.aspx?vertype=win"));
            string dir = Path.Combine(Server.OutDir, "business", "version");
            Directory.CreateDirectory(dir);
            // The page is expected to serve a file of this name under business/version when
            // vertype=and.
            File.WriteAllText(Path.Combine(dir, "FYYAND1.0.0.apk"), "apk");
            Assert.Equal("apk", _server.Text("download.aspx?vertype=and"));
        }

        [Fact]
        public void PiecesOfALargeFileAreJoined()
        {
            // Pieces carry an "N_" prefix. The returned url starts with '/', which upload_ok is
            // not given.
            string first = ((string)Upload("1_big.txt", new byte[] { 1, 2, 3 }, "")["url"]).TrimStart('/');
            string second = ((string)Upload("2_big.txt", new byte[] { 4, 5 }, "")["url"]).TrimStart('/');
            // The names are listed out of order, yet the result is 1..5, so the pieces are joined
            // in prefix order, not list order.
            JToken merged = _server.Post("upload_ok", "fnames=" + second + "|" + first, "fullname=big.txt", "affixguid=g2", "affixbizid=0");
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(Path.Combine(Server.OutDir, "business", "Affix", "file", (string)merged["currname"])));

            string outside = Path.Combine(Server.OutDir, "1_outside.txt");
            File.WriteAllText(outside, "outside");
            // A name that climbs out of the upload folder. The response is not checked; only that
            // the outside file is still there afterwards.
            _server.Send("handler.ashx?optype=upload_ok", new FormUrlEncodedContent(new Dictionary<string, string> { { "fnames", "../1_outside.txt" }, { "fullname", "outside.txt" }, { "affixguid", "g3" }, { "affixbizid", "0" } })).Dispose();
            Assert.True(File.Exists(outside));
            // An upload named .aspx gets no url back.
            Assert.Null((string)Upload("run.aspx", new byte[] { 60, 37 }, "")["url"]);
        }

        [Fact]
        public void AddViewSearchTreeAndDelete()
        {
            string type = _server.Dic("doc", "学习笔记");
            JObject added = _server.Post("docadd", "WDBT=C#笔记", "WDFL=" + type, "CONTENT=<p>泛型与委托</p>", "AUTHTYPE=1", "AFFIXGUID=fj2");
            // Data2[0] carries the GUID of the new document.
            string guid = (string)added["Data2"][0];
            Assert.Equal("请输入文档标题!", (string)_server.Post("docadd", "WDBT=", "WDFL=" + type, "CONTENT=x", "AUTHTYPE=1", "AFFIXGUID=")["ErrorString"]);
            // Posting with a GUID updates that document instead of adding one.
            Assert.True((bool)_server.Post("docadd", "GUID=" + guid, "WDBT=C#笔记", "WDFL=" + type, "CONTENT=<p>泛型与委托</p>", "AUTHTYPE=1")["Success"]);
            JToken doc = _server.Post("docview", "GUID=" + guid)["Data"][0];
            Assert.Equal("学习笔记|fj2", (string)doc["DOCTYPETEXT"] + "|" + (string)doc["AFFIXGUID"]);
            Assert.Equal(new[] { "C#笔记" }, _server.Post("search_doc", "KEYWORD=委托", "FW=1")["Data"].Select(d => (string)d["TITLE"]));
            JToken leaf = _server.Post("search_dic_doc")["Data"].Single(n => (int)n["TYPE"] == 1);
            Assert.Equal("C#笔记", (string)leaf["NAME"]);
            // A type name containing a single quote must still come back with Success.
            Assert.True((bool)_server.Post("search_dic_doc", "DOCTYPE=学习'笔记")["Success"]);
            Assert.Equal(new[] { DateTime.Now.Year }, _server.Post("fetch_doc_year")["Data"].Select(y => (int)y["value"]));
            Assert.True((bool)_server.Post("docdel", "GUID=" + guid)["Success"]);
            Assert.Equal(0, (int)_server.Post("search_doc", "FW=1")["Total"]);

            string mine = (string)_server.Post("docadd", "WDBT=我的", "WDFL=" + type, "CONTENT=x", "AUTHTYPE=1", "AFFIXGUID=")["Data2"][0];
            // After switching users, the previous user's document can't be edited.
            _server.NewUser();
            Assert.Equal("无权访问！", (string)_server.Post("docadd", "GUID=" + mine, "WDBT=改掉", "CONTENT=x", "AUTHTYPE=1")["ErrorString"]);
        }

        [Fact]
        public void ImportAndExportDocuments()
        {
            // Import takes a header row and data rows, pipe-separated. The category text must
            // match a dictionary name, or the error names the row.
            Assert.True((bool)_server.Import("docimport", "文档标题|文档分类|文档内容", "导入文档|工作文档|内容一")["Success"]);
            Assert.True((bool)_server.ImportInPieces("docimport_ok", "文档标题|文档分类|文档内容", "分片文档|生活记录|内容二")["Success"]);
            Assert.Equal(new[] { "分片文档" }, _server.Post("search_doc", "KEYWORD=分片", "FW=1")["Data"].Select(d => (string)d["TITLE"]));
            Assert.Equal(new[] { "导入文档" }, _server.Post("search_dic_doc", "DOCTYPE=" + _server.Dic("doc", "工作文档"))["Data"].Where(n => (int)n["TYPE"] == 1).Select(n => (string)n["NAME"]));
            Assert.Equal("第1行未匹配到文档分类文本！", (string)_server.Import("docimport", "文档标题|文档分类|文档内容", "坏|没有|x")["ErrorString"]);
            // The export is a .docx whose embedded HTML joins title and content with <br/>.
            Assert.Contains("导入文档<br/>内容一", Docx(_server.Send("handler.ashx?optype=docexport").Content.ReadAsByteArrayAsync().Result));
        }

        [Fact]
        public void PostedHtmlExportsAsWordAndPdf()
        {
            var html = new FormUrlEncodedContent(new Dictionary<string, string> { { "content", "<h1>标题</h1><p>导出PDF的正文</p>" } });
            Assert.Equal("<h1>标题</h1><p>导出PDF的正文</p>", Docx(_server.Send("handler.ashx?optype=exportdocx", html).Content.ReadAsByteArrayAsync().Result));
            // The content already sent is not reused; a fresh one is built for the second request.
            html = new FormUrlEncodedContent(new Dictionary<string, string> { { "content", "<h1>标题</h1><p>导出PDF的正文</p>" } });
            string pdf = Path.GetTempFileName();
            File.WriteAllBytes(pdf, _server.Send("handler.ashx?optype=exportpdf", html).Content.ReadAsByteArrayAsync().Result);
            // Needs pdftotext on the PATH; the "-" argument sends the text to standard output.
            var text = Process.Start(new ProcessStartInfo("pdftotext", pdf + " -") { UseShellExecute = false, RedirectStandardOutput = true }).StandardOutput.ReadToEnd();
            // Only non-blank, trimmed lines are compared, so layout spacing in the PDF doesn't
            // matter.
            Assert.Equal(new[] { "标题", "导出PDF的正文" }, text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>
        /// Returns the HTML that the exported .docx carries in word/afchunk.htm. A missing entry
        /// makes GetEntry return null and the test fail.
        /// </summary>
        static string Docx(byte[] bytes)
        {
            using (var zip = new ZipArchive(new MemoryStream(bytes)))
            {
                return new StreamReader(zip.GetEntry("word/afchunk.htm").Open()).ReadToEnd();
            }
        }
    }
}
