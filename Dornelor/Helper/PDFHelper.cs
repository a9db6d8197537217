// 替身（stand-in）：原程序用HTML渲染引擎把HTML转成PDF，这里不重建渲染器，
// 只用PdfSharpCore把HTML的文字按段落排版成PDF（不含样式和图片），字体用带中、英文字形的 gbsn00lp.ttf（Debian 的 fonts-arphic-gbsn00lp）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace Dornelor
{
    public class PDFHelper
    {
        private const string FontFile = "/usr/share/fonts/truetype/arphic-gbsn00lp/gbsn00lp.ttf";

        /// <summary>
        /// 把html按段落排成PDF，作为附件下载
        /// </summary>
        public static void HtmlToPDF(string html)
        {
            // The timestamp is to the second, so two exports in the same second get the same name.
            string fileName = "文档导出_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
            using (MemoryStream stream = new MemoryStream(HtmlToPDFBytes(html)))
            {
                HttpHelper.StreamToWebClient(stream, HttpContext.Current.Response, fileName, "application/octet-stream", Encoding.UTF8);
            }
        }

        private static byte[] HtmlToPDFBytes(string html)
        {
            // The resolver is process-wide; this replaces any resolver of another type set
            // elsewhere.
            if (!(GlobalFontSettings.FontResolver is FileFontResolver))
            {
                GlobalFontSettings.FontResolver = new FileFontResolver();
            }
            // "CJK" is the only family the resolver knows. Every family, bold or italic, maps to
            // the one font file.
            XFont font = new XFont("CJK", 12, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
            using (PdfDocument document = new PdfDocument())
            {
                const double margin = 50;
                PdfPage page = document.AddPage();
                XGraphics gfx = XGraphics.FromPdfPage(page);
                double width = page.Width.Point - margin * 2, lineHeight = font.GetHeight() * 1.4, y = margin;
                foreach (string line in Lines(html, text => gfx.MeasureString(text, font).Width > width))
                {
                    // Checked before drawing, so a line never runs past the bottom margin.
                    if (y + lineHeight > page.Height.Point - margin)
                    {
                        page = document.AddPage();
                        gfx = XGraphics.FromPdfPage(page);
                        y = margin;
                    }
                    gfx.DrawString(line, font, XBrushes.Black, new XRect(margin, y, width, lineHeight), XStringFormats.TopLeft);
                    y += lineHeight;
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    document.Save(stream, false);
                    return stream.ToArray();
                }
            }
        }

        // 把html拆成段落，再按页面宽度折行
        private static IEnumerable<string> Lines(string html, Func<string, bool> tooWide)
        {
            // Script and style blocks are removed first, so their contents never become text.
            string text = Regex.Replace(html ?? string.Empty, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Closing block tags turn into line breaks before all tags are stripped.
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|h[1-6]|li|tr|table)>", "\n", RegexOptions.IgnoreCase);
            // Entities are decoded only after tags are removed, so "&lt;b&gt;" stays visible text.
            text = HttpUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            foreach (string raw in text.Split('\n'))
            {
                string paragraph = raw.Trim();
                if (paragraph.Length == 0)
                {
                    continue;
                }
                string line = string.Empty;
                // Wraps per character, which suits CJK text without spaces; English words may
                // split mid-word.
                foreach (char c in paragraph)
                {
                    // The length check keeps a single over-wide character on its own line instead
                    // of yielding an empty line.
                    if (line.Length > 0 && tooWide(line + c))
                    {
                        yield return line;
                        line = string.Empty;
                    }
                    line += c;
                }
                yield return line;
            }
        }

        private class FileFontResolver : IFontResolver
        {
            public string DefaultFontName
            {
                get { return "CJK"; }
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo("CJK");
            }

            public byte[] GetFont(string faceName)
            {
                // The font file is read from disk each time the font is requested.
                return File.ReadAllBytes(FontFile);
            }
        }
    }
}
