using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Dornelor;
using PRIVALIN.Public;
using VelbeVik;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Calls the library directly, with no server fixture.
    /// </summary>
    public class DornelorTests
    {
        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ATableWrittenByExcelHelperReadsBackEqual(string extension)
        {
            var table = new DataTable();
            table.Columns.Add("日期");
            table.Columns.Add("内容");
            table.Rows.Add("2026-12-01", "第一行");
            // An empty cell must read back as empty, not be dropped.
            table.Rows.Add("", "第二行");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (var excel = new ExcelHelper(file))
            {
                // With the header written, the expected count of 2 equals the number of data rows.
                Assert.Equal(2, excel.DataTableToExcel(table, "表", true));
            }
            // A second helper reads the file back from disk, not from the workbook just written.
            using (var excel = new ExcelHelper(file))
            {
                DataTable read = excel.ExcelToDataTable(string.Empty, true);
                Assert.Equal(new[] { "日期", "内容" }, new[] { read.Columns[0].ColumnName, read.Columns[1].ColumnName });
                Assert.Equal("2026-12-01|第一行", string.Join("|", read.Rows[0].ItemArray));
                Assert.Equal("|第二行", string.Join("|", read.Rows[1].ItemArray));
            }
        }

        [Theory]
        [InlineData(2024, 2, 10, "甲辰年正月初一")]
        [InlineData(2023, 3, 22, "癸卯年闰二月初一")]
        [InlineData(2026, 12, 1, "丙午年十月廿三")]
        public void LunarDateInWords(int year, int month, int day, string expected)
        {
            Assert.Equal(expected, CnCanlendar_nongli.GetChineseDateTime(new DateTime(year, month, day)));
        }

        /// <summary>
        /// Two hex digits per byte; an odd trailing digit is dropped by the integer division.
        /// </summary>
        static byte[] Hex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        [Fact]
        public void DesOfAKnownBlockAndATripleDesRoundTrip()
        {
            byte[] cipher = new byte[8], plain = new byte[8];
            // A known-answer block: this key and plaintext must give exactly this ciphertext, and
            // decrypting must give the plaintext back.
            DesByte08.Encrypt(Hex("133457799BBCDFF1"), Hex("0123456789ABCDEF"), cipher);
            Assert.Equal(Hex("85E813540F0AB405"), cipher);
            DesByte08.Decryptor(Hex("133457799BBCDFF1"), cipher, plain);
            Assert.Equal(Hex("0123456789ABCDEF"), plain);

            byte[] source = Encoding.UTF8.GetBytes("三重DES往返");
            // The source is 15 UTF-8 bytes; 24 bytes is three 8-byte blocks.
            byte[] encrypted = new byte[24], decrypted = new byte[24];
            int length = 0;
            Des3Byte08.EncryptStr(source, encrypted, ref length);
            // The Base64 of the triple-DES output must equal EncryptHelper.Encrypt of the same
            // text.
            Assert.Equal(Convert.ToBase64String(encrypted, 0, length), EncryptHelper.Encrypt("三重DES往返"));
            Des3Byte08.DeccryptStr(encrypted, decrypted, ref length);
            // Only the first source.Length bytes are compared, since the buffer holds more than
            // the text.
            Assert.Equal("三重DES往返", Encoding.UTF8.GetString(decrypted, 0, source.Length));
        }

        [Fact]
        public void ThumbnailKeepsTheAspectAtTheGivenWidth()
        {
            string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png"), thumb = source.Replace(".png", "_th.png");
            using (var bitmap = new Bitmap(700, 300))
            {
                bitmap.Save(source);
            }
            // An empty string means success; a failure comes back as a message instead of an
            // exception.
            Assert.Equal(string.Empty, ImageHelper.CreateThumbnailImage(source, thumb, 350));
            using (var image = Image.FromFile(thumb))
            {
                // 700x300 scaled to width 350 keeps the 7:3 aspect, giving 350x150.
                Assert.Equal("350x150", image.Width + "x" + image.Height);
            }
            Assert.StartsWith("生成缩略图失败", ImageHelper.CreateThumbnailImage(source + ".missing", thumb, 350));
        }

        [Theory]
        [InlineData("12.5", true, false)]
        [InlineData("-3", true, true)]
        [InlineData("1.2.3", false, false)]
        [InlineData("", false, false)]
        public void NumberAndIntRules(string text, bool isNumber, bool isInt)
        {
            Assert.Equal(isNumber, ValidateHelper.IsNumber(text));
            Assert.Equal(isInt, ValidateHelper.IsInt(text));
        }

        [Fact]
        public void Md5HelpersGiveTheHexDigestAndHtmlIsEncoded()
        {
            // The same MD5 digest: lower-case hex from GetMD5Hash, upper-case from MD5Encrypt32.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".GetMD5Hash());
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5ExtClass.MD5Encrypt32("abc"));
            // A space becomes &nbsp; and CRLF becomes <br />.
            Assert.Equal("a&lt;b&gt;&nbsp;&amp;<br />c", ConvertHelper.StringToHtml("a<b> &\r\nc"));
        }

        [Fact]
        public void WordParagraphTableAndListNumbers()
        {
            // StyleSource holds a "Normal" style, so the paragraph's style id resolves.
            var docx = new DocxHelper { StyleSource = new OpenXmlElement[] { new Style { StyleId = "Normal" } } };
            var paragraph = new Paragraph(new ParagraphProperties(new ParagraphStyleId { Val = "Normal" }), new Run(new RunProperties(new Bold { Val = false }), new Text("正文")));
            // Bold with Val=false must not produce bold output.
            Assert.DoesNotContain("bold", docx.Paragraph2HTML(paragraph));
            // 10 is written 一十, not 十, and a zero inside 101 is spoken as 零.
            Assert.Equal("一十|一百零一|一百一十", string.Join("|", docx.NumberToChinese(10), docx.NumberToChinese(101), docx.NumberToChinese(110)));

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            using (var document = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body());
            }
            // A header row plus one data row, so the table must have 2 rows and pass the Open XML
            // validator with no errors.
            docx.AddTable(file, new List<string[]> { new[] { "1", "2" } }, new[] { "甲", "乙" });
            using (var document = WordprocessingDocument.Open(file, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(document).Select(e => e.Description + " " + e.Path.XPath));
                Assert.Equal(2, document.MainDocumentPart.Document.Body.Elements<Table>().Single().Elements<TableRow>().Count());
            }
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read and then released for the server to
        /// take.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void WebSocketReportsClientsThatCloseAndWinSocketKeepsEachClient()
        {
            int port = FreePort();
            var web = new Dornelor.WebSocket();
            var closed = new List<string>();
            var messages = new List<string>();
            web.Disconnected += (s, e) => { lock (closed) closed.Add(e.SocketSession.IP); };
            web.Recieved += (s, e) => { lock (messages) messages.Add(e.Message); };
            web.Start(port);
            // Two ways a client leaves: a masked close frame whose payload is XOR'd with the key
            // 1,2,3,4, and an empty write followed by closing the TCP connection.
            foreach (byte[] goodbye in new[] { new byte[] { 0x88, 0x82, 1, 2, 3, 4, 0x03 ^ 1, 0xE8 ^ 2 }, new byte[0] })
            {
                var client = new TcpClient("127.0.0.1", port);
                byte[] handshake = Encoding.ASCII.GetBytes("GET /chat HTTP/1.1\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\n\r\n");
                client.GetStream().Write(handshake, 0, handshake.Length);
                // Only the 12 bytes of the status line are read and checked.
                Assert.StartsWith("HTTP/1.1 101", Encoding.ASCII.GetString(new BinaryReader(client.GetStream()).ReadBytes(12)));
                client.GetStream().Write(goodbye, 0, goodbye.Length);
                if (goodbye.Length == 0)
                {
                    client.Close();
                }
            }
            // Polls for up to 100 × 100 ms = 10 s for both disconnects.
            for (int i = 0; i < 100 && closed.Count < 2; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(2, closed.Count);
            // The close frame must not be raised as a message.
            Assert.Empty(messages);

            port = FreePort();
            var win = new WinSocket();
            win.Start(port);
            // Neither client is closed, so the pool must hold both.
            var first = new TcpClient("127.0.0.1", port);
            var second = new TcpClient("127.0.0.1", port);
            for (int i = 0; i < 100 && win.SessionPool.Count < 2; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(2, win.SessionPool.Count);
        }
    }
}
