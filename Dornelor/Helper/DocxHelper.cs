/*
 * Reads and writes Word .docx packages through the Open XML SDK, and renders paragraphs of a
 * loaded document as HTML. One path turns an HTML string into a .docx by way of an altChunk import
 * part and hands the result, with the current HTTP response, to HttpHelper.StreamToWebClient.
 * Other methods open an existing file on disk and append text, tables or a drawing, or fill text
 * and table placeholders from an object's public properties by reflection. The HTML rendering path
 * depends on state the caller sets first: StyleSource for style lookup, NumberingSource loaded
 * into lists by NuberingInit, and DefaultFonts. BuildNumber then keeps a running DocNumList, so
 * each list number depends on every earlier call, made in document order. A private routine also
 * writes a minimal RTF copy beside a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

using System.Reflection;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;

using System.Collections;
using System.Text.RegularExpressions;
namespace Dornelor
{
    /// <summary>
    /// Instance state (StyleSource, NumberingSource, DefaultFonts and the numbering lists) serves
    /// only the HTML rendering methods. The file-editing methods take a path and open the document
    /// themselves, and the static HtmlToWord uses no instance state.
    /// </summary>
    public class DocxHelper
    {
        /// <summary>
        /// Numbering definition elements read by NuberingInit. Only elements whose local name is
        /// num or abstractNum are kept from it.
        /// </summary>
        public IEnumerable<OpenXmlElement> NumberingSource;

        /// <summary>
        /// Scanned linearly by GetStyle and BuildTitleStyle, where entries whose local name is
        /// "style" are cast to Style. It must be assigned before any HTML rendering call, since
        /// those methods enumerate it directly.
        /// </summary>
        public IEnumerable<OpenXmlElement> StyleSource;

        /// <summary>
        /// Its EastAsia font is substituted when a run's RunFonts has no Ascii name but carries an
        /// EastAsia hint, so it must be set whenever such runs can occur.
        /// </summary>
        public RunFonts DefaultFonts;

        #region HtmlToWord

        /// <summary>
        /// Builds the document in a MemoryStream. The HTML is stored UTF-8 encoded in an
        /// AlternativeFormatImportPart, and an AltChunk appended to the body references it, so the
        /// application opening the file converts the HTML. The package is then copied to a fresh
        /// stream and passed on with System.Web.HttpContext.Current.Response, which requires a
        /// current HTTP context.
        /// </summary>
        public static void HtmlToWord(string fileName, string html)
        {
            WordprocessingDocument package = WordprocessingDocument.Create(new MemoryStream(), WordprocessingDocumentType.Document);
            try
            {
                MainDocumentPart maindocumentpart = package.MainDocumentPart;
                // A freshly created package has no main part. One is added with an empty Document
                // and Body so that the import part and the AltChunk have somewhere to attach.
                if (maindocumentpart == null)
                {
                    maindocumentpart = package.AddMainDocumentPart();
                    new Document(new Body()).Save(maindocumentpart);
                }
                // The same id names both the import part's relationship and AltChunk.Id. The two
                // must match for the chunk to resolve to its content.
                string chunkid = "chunk1";
                AlternativeFormatImportPart formatImportPart = maindocumentpart.AddAlternativeFormatImportPart(AlternativeFormatImportPartType.Html, chunkid);
                using (Stream chunk = new MemoryStream(Encoding.UTF8.GetBytes(html)))
                {
                    formatImportPart.FeedData(chunk);
                    AltChunk altChunk = new AltChunk();
                    altChunk.Id = chunkid;
                    maindocumentpart.Document.Body.Append(altChunk); 
                }
                // Saved before copying, because WordprocessingDocumentToStream copies the parts as
                // they currently stand in the package.
                maindocumentpart.Document.Save();
                HttpHelper.StreamToWebClient(WordprocessingDocumentToStream(package), System.Web.HttpContext.Current.Response, fileName, "application/octet-stream", Encoding.UTF8);
            }
            finally
            {
                // Disposal sits in finally so the package is released even when building or
                // streaming the response throws.
                if (package != null)
                {
                    package.Dispose();
                }
            }
        }
        /// <summary>
        /// Creates a new WordprocessingDocument of the same type over its own MemoryStream and
        /// re-adds each top-level part under its original relationship id. The output document is
        /// disposed inside the using, so its package is written into mem before the stream is
        /// rewound.
        /// </summary>
        private static Stream WordprocessingDocumentToStream(WordprocessingDocument wordDoc)
        {
            var mem = new MemoryStream();
            using (WordprocessingDocument output = WordprocessingDocument.Create(mem, wordDoc.DocumentType))
            {
                foreach (var part in wordDoc.Parts)
                {
                    output.AddPart(part.OpenXmlPart, part.RelationshipId);
                }
                output.Package.Flush();
            }
            // The stream is rewound so the caller reads from the first byte. It stays open, and
            // the caller owns it.
            mem.Position = 0;
            return mem;
        }
        /// <summary>
        /// Reads mem.Length bytes from the current position into one array and writes them to a
        /// fixed file path, so the stream should be at position 0, as
        /// WordprocessingDocumentToStream returns it. Both streams are closed afterwards.
        /// </summary>
        public static void WriteToFile(Stream mem)
        {
            FileStream outs = new FileStream("e:\\test.docx", FileMode.Create, FileAccess.Write);
            byte[] ContentByte = new byte[mem.Length];
            mem.Read(ContentByte, 0, (int)mem.Length);
            outs.Write(ContentByte, 0, ContentByte.Length);
            outs.Close();
            mem.Close();
        }
        #endregion

        #region 编辑已存在的docx
        public string DocxName { get; set; }
        public string ImgPath { get; set; }
        /// <summary>
        /// 添加文字
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="str"></param>
        public void AddString(string filePath, string str)
        {
            // Opens the file for editing and appends one paragraph holding str in a single run.
            // Save writes the body change back before the using disposes the document.
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, true))
            {
                Paragraph para = new Paragraph();
                Run run = new Run();
                RunProperties runproper = new RunProperties();
                // Only the EastAsia slot is set, so Latin characters in str keep whatever font the
                // document's defaults give them.
                RunFonts font3 = new RunFonts()
                {
                    EastAsia = "DFKai-SB"
                };
                // FontSize is in half-points, so "52" renders as 26 pt.
                FontSize fontsize = new FontSize() { Val = "52" };
                DocumentFormat.OpenXml.Wordprocessing.Color color = new Color() { Val = "red" };
                runproper.Append(color);
                runproper.Append(fontsize);
                runproper.Append(font3);
                run.Append(runproper);
                run.Append(new Text(str));
                para.Append(run);
                doc.MainDocumentPart.Document.Body.Append(para);
                doc.MainDocumentPart.Document.Save();
            }
        }
        public void AddTable(string wordPath, List<string[]> lstData, string[] headerArray)
        {
            // Appends a table with triple borders around and between all cells: one header row
            // built from headerArray, then one row per lstData array. No explicit Save is called;
            // the body change is written when the using disposes the document, under the SDK's
            // default AutoSave.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(wordPath, true))
            {
                TableGrid tableGrid = new TableGrid();
                #region MyRegion

                // The grid gets as many columns as the longest data row; for example, rows of 3
                // and 5 values give 5 GridColumn entries, and shorter rows simply hold fewer
                // cells. An empty lstData makes Max throw InvalidOperationException.
                var columns = lstData.Max(x => x.Count());
                for (int i = 0; i < columns; i++)
                {
                    tableGrid.Append(
                        new GridColumn());
                }

                // Border Size is in eighths of a point, so 3 gives a 3/8 pt line on every edge and
                // inner line.
                TableProperties tableProperties = new TableProperties(
                          new TableBorders(
                             new TopBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 },
                             new LeftBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 },
                             new BottomBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 },
                             new RightBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 },
                             new InsideHorizontalBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 },
                             new InsideVerticalBorder { Val = new EnumValue<BorderValues>(BorderValues.Triple), Size = 3 }
                          ));

                Table table = new Table();
                // Table properties and grid are appended before any row, matching the child order
                // a table requires.
                table.AppendChild<TableProperties>(tableProperties);
                table.AppendChild<TableGrid>(tableGrid);

                TableRow tr = new TableRow();
                foreach (var item in headerArray)
                {
                    TableCell cell1 = new TableCell();
                    cell1.Append(new Paragraph(new Run(new Text(item))));
                    AddTableCellProperty(cell1);
                    tr.Append(cell1);
                }
                table.Append(tr);
                foreach (var item in lstData)
                {
                    tr = new TableRow();
                    foreach (var itemD in item)
                    {
                        TableCell cell = new TableCell();
                        cell.Append(new Paragraph(new Run(new Text(itemD))));
                        AddTableCellProperty(cell);
                        tr.Append(cell);
                    }
                    table.Append(tr);
                }

                wordDoc.MainDocumentPart.Document.Body.Append(table);
                #endregion
            }
        }
        /// <summary>
        /// Gives a cell a fixed width of 3192 dxa (twentieths of a point), about 2.2 inches. Three
        /// such cells total 9576 dxa, about 6.65 inches.
        /// </summary>
        private void AddTableCellProperty(TableCell TC)
        {
            TableCellProperties TCProper = new TableCellProperties();
            TableCellWidth TCWidth = new TableCellWidth() { Width = "3192", Type = TableWidthUnitValues.Dxa };
            TCProper.Append(TCWidth);
            TC.PrependChild(TCProper); //单元格属性须在内容之前
        }
        /// <summary>
        /// 创建表格
        /// </summary>
        public void CreateTable(string filePath)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filePath, true))
            {
                CreateTable(doc);
            }
        }
        /// <summary>
        /// Appends an empty table with one row of three cells, thick red borders on every edge and
        /// inner line, and automatic width, then returns true. Any exception while building or
        /// appending is swallowed and turned into false. The public CreateTable(string) overload
        /// ignores that result, and the change is written when its using disposes the document.
        /// </summary>
        private bool CreateTable(WordprocessingDocument WPD)
        {
            try
            {
                Table table = new Table();
                TableProperties tp = new TableProperties();
                // Width "0" with type Auto lets the table size itself from its content and the
                // three 3192-dxa grid columns below.
                TableWidth tw = new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto };
                TableBorders tborders = new TableBorders();
                TopBorder tpb = new TopBorder() { Val = BorderValues.Thick, Color = "Red" };
                BottomBorder bb = new BottomBorder() { Val = BorderValues.Thick, Color = "Red" };
                RightBorder rb = new RightBorder() { Val = BorderValues.Thick, Color = "Red" };
                LeftBorder lb = new LeftBorder() { Val = BorderValues.Thick, Color = "Red" };
                InsideHorizontalBorder ihb = new InsideHorizontalBorder() { Val = BorderValues.Thick, Color = "Red" };
                InsideVerticalBorder ivb = new InsideVerticalBorder() { Val = BorderValues.Thick, Color = "Red" };
                tborders.Append(tpb);
                tborders.Append(bb);
                tborders.Append(rb);
                tborders.Append(lb);
                tborders.Append(ihb);
                tborders.Append(ivb);
                tp.Append(tborders);
                tp.Append(tw);
                //Table Grid 是 Table 的规格 这里定义了 3 列

                TableGrid TG = new TableGrid();
                GridColumn GC1 = new GridColumn() { Width = "3192" };
                GridColumn GC2 = new GridColumn() { Width = "3192" };
                GridColumn GC3 = new GridColumn() { Width = "3192" };
                TG.Append(GC1);
                TG.Append(GC2);
                TG.Append(GC3);



                //TableRow TR 是 Table 中的行设置 

                TableRow TRow = new TableRow();

                TableCell TC1 = new TableCell();
                AddTableCellProperty(TC1);
                Paragraph Ph1 = new Paragraph();
                TC1.Append(Ph1);

                //////创建第二个单元格 

                TableCell TC2 = new TableCell();
                AddTableCellProperty(TC2);
                Paragraph Ph2 = new Paragraph();
                TC2.Append(Ph2);

                //////创建第三个单元格 

                TableCell TC3 = new TableCell();
                AddTableCellProperty(TC3);
                Paragraph Ph3 = new Paragraph();
                TC3.Append(Ph3);

                TRow.Append(TC1);
                TRow.Append(TC2);
                TRow.Append(TC3);

                // Properties, grid and then the row are appended in the order the table schema
                // requires.
                table.Append(tp);
                table.Append(TG);
                table.Append(TRow);
                WPD.MainDocumentPart.Document.Body.Append(table);
                return true;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 添加图片到word 
        /// </summary>
        /// <param name="filePath"></param>
        public void AddPictureIntoWord(string filePath, string picturePath)
        {
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(filePath, true))
            {


            }
        }
        /// <summary>
        /// Appends a paragraph holding one inline picture whose blip Embed is relationshipId, so
        /// that id must already name an ImagePart related to the main document part. The size is
        /// fixed in EMUs, 990000 by 792000. At 914400 EMU per inch that is about 1.08 by 0.87
        /// inches, or roughly 104 by 83 px at 96 dpi. The same values appear in both the inline
        /// Extent and the shape's Extents.
        /// </summary>
        private void AddImageToBody(WordprocessingDocument wordDoc, string relationshipId)
        {
            // Define the reference of the image. 
            #region MyRegion

            Drawing RunDrawing = new Drawing(

                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(

                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent() { Cx = 990000L, Cy = 792000L },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent()
                {
                    LeftEdge = 0L,
                    TopEdge = 0L,
                    RightEdge = 0L,
                    BottomEdge = 0L
                },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties()
                {
                    Id = (UInt32Value)1U,
                    Name = "Picture 1"
                },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks() { NoChangeAspect = true }),
                new DocumentFormat.OpenXml.Drawing.Graphic(
                new DocumentFormat.OpenXml.Drawing.GraphicData(

                new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties()
                { Id = (UInt32Value)0U, Name = "New Bitmap Image.jpg" },
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),

                new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                new DocumentFormat.OpenXml.Drawing.Blip(

                new DocumentFormat.OpenXml.Drawing.BlipExtensionList(

                new DocumentFormat.OpenXml.Drawing.BlipExtension()
                {
                    Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}"
                }
                ))

                { Embed = relationshipId, CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print },
                new DocumentFormat.OpenXml.Drawing.Stretch(
                new DocumentFormat.OpenXml.Drawing.FillRectangle())),

                new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                new DocumentFormat.OpenXml.Drawing.Transform2D(
                new DocumentFormat.OpenXml.Drawing.Offset() { X = 0L, Y = 0L },
                new DocumentFormat.OpenXml.Drawing.Extents()
                { Cx = 990000L, Cy = 792000L }),
                new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                new DocumentFormat.OpenXml.Drawing.AdjustValueList()
                )
                { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }))
                )
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })
                )
                {
                    // Zero distances leave no extra spacing between the inline picture and the
                    // surrounding text.
                    DistanceFromTop = (UInt32Value)0U,
                    DistanceFromBottom = (UInt32Value)0U,
                    DistanceFromLeft = (UInt32Value)0U,
                    DistanceFromRight = (UInt32Value)0U,
                    EditId = "50D07946"
                });

            // Append the reference to body, the element should be in a Run.
            wordDoc.MainDocumentPart.Document.Body.AppendChild(new Paragraph(new Run(RunDrawing)));

            #endregion

        }
        #endregion

        #region 根据对象属性替换文档关键字
        /// <summary>
        /// 替换文本
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="text"></param>
        /// <param name="entity"></param>
        public void ReplaceTextWithProperty<T>(Text text, T entity)
        {
            // Treats the whole trimmed text as a property name. For example, a Text of " Name "
            // looks up a public property Name on the runtime type of entity and is replaced by
            // that property's ToString(). Names match case-sensitively; text that names no
            // property is left unchanged, and a property whose value is null throws
            // NullReferenceException.
            var tp = entity.GetType();
            string key = text.Text.Trim();
            var pInfo = tp.GetProperty(key);
            if (pInfo == null) return;
            text.Text = pInfo.GetValue(entity, null).ToString();
        }
        /// <summary>
        /// 未调试
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="entity"></param>
        public void ReplaceTextWithProperty<T>(string filePath, T entity)
        {
            // Walks only paragraphs that are direct children of the body, so text inside tables,
            // headers or footers is not touched. It checks only the first Text of each run, so a
            // placeholder must fill a whole run on its own. Edits are written when the using
            // disposes the document.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(filePath, true))
            {
                var paragraphs = wordDoc.MainDocumentPart.Document.Body.Elements<Paragraph>();
                foreach (var item in paragraphs)
                {
                    foreach (var run in item.Elements<Run>())
                    {
                        var text = run.Elements<Text>().FirstOrDefault();
                        if (text == null) continue;
                        ReplaceTextWithProperty<T>(text, entity);
                    }
                }
            }
        }
        /// <summary>
        /// 替换表格
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filePath"></param>
        /// <param name="entityList"></param>
        public void ReplaceTableWithProperty<T>(string filePath, List<T> entityList)
        {
            // Fills the second table in the body (index 1), one new row per entity, and finally
            // removes row 1. This expects row 0 to be a header and row 1 the template. Example: a
            // header and a template with two entities become header, template, e1, e2, and then
            // header, e1, e2. Each cell must already hold a paragraph, a run and a Text, and the
            // row needs at least as many cells as the entity has properties.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(filePath, true))
            {
                var table = wordDoc.MainDocumentPart.Document.Body.Elements<Table>().ElementAt(1);
                foreach (var entity in entityList)
                {
                    // Clones whatever row is last. After the first insertion that is an already
                    // filled copy, which still works because every mapped cell is overwritten.
                    var row = table.Elements<TableRow>().Last().Clone() as TableRow;
                    int i = 0;
                    //设置每个cell
                    foreach (var p in entity.GetType().GetProperties())
                    {
                        // Cells are filled by position in the order GetProperties returns the
                        // properties: the first property goes into cell 0, the next into cell 1,
                        // and so on.
                        row.Elements<TableCell>()
                            .ElementAt(i).Elements<Paragraph>()
                            .First().Elements<Run>()
                            .First().Elements<Text>()
                            .First().Text = p.GetValue(entity, null).ToString();
                        i++;
                    }
                    var lastRow = table.Elements<TableRow>().Last();
                    table.InsertAfter(row, lastRow);
                }
                table.Elements<TableRow>().ElementAt(1).Remove();

            }
        }
        #endregion

        #region 根据范本文档复制文档 未调试
        /// <summary>
        /// 图片替换
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="pics"></param>
        private void InsertImagesFromOldDocToNewDoc(WordprocessingDocument source, WordprocessingDocument target, IEnumerable<Picture> pics)
        {
            // pics2 is a lazy query that yields the first Picture of every run in the source main
            // part that contains one, and it is re-evaluated for each element of pics. For each
            // requested picture matched by Equals, the image part behind its VML ImageData is
            // added to the target main part and filled from the source part's stream, and RelId is
            // set to the new part's id in the target.
            var pics2 = from run in source.MainDocumentPart.Document.Descendants<Run>()
                        where run.Descendants<Picture>().FirstOrDefault() != null
                        select run.Descendants<Picture>().FirstOrDefault();
            foreach (var pic in pics)
            {
                var pic2 = pics2.Where(x => x.Equals(pic)).FirstOrDefault();
                if (pic2 == null) continue;
                var imageData = pic2.Descendants<DocumentFormat.OpenXml.Vml.ImageData>().FirstOrDefault();
                var imagePart = source.MainDocumentPart.GetPartById(imageData.RelationshipId) as ImagePart;
                var newImagePart = target.MainDocumentPart.AddPart<ImagePart>(imagePart);
                newImagePart.FeedData(imagePart.GetStream());
                imageData.RelId = target.MainDocumentPart.GetIdOfPart(newImagePart);
                target.MainDocumentPart.CreateRelationshipToPart(newImagePart);
            }
        }
        #endregion
        #region 未整理至此
        /// <summary>
        /// Walks opeList depth first and turns each drawing it meets into an HTML img tag, with the
        /// image bytes inlined as a base64 data URI. A return inside the loop stops at the first
        /// drawing at one level, but a parent keeps looping and appends what each child subtree
        /// returns. Drawings under different siblings are therefore concatenated, and subtrees
        /// without drawings contribute empty strings.
        /// </summary>
        public string FindImage(MainDocumentPart mainPart, OpenXmlElementList opeList, ref int k)
        {
            string html = string.Empty;

            foreach (OpenXmlElement ope in opeList)
            {
                if (ope.LocalName.Equals("drawing"))
                {
                    // Only inline drawings are handled: the Inline, its Picture and the Blip's
                    // Embed must all be present for this chain of property accesses.
                    Inline inline = (ope as DocumentFormat.OpenXml.Wordprocessing.Drawing).Inline;
                    Extent extent = inline.Extent;
                    string embeds = inline.Graphic.GraphicData.GetFirstChild<DocumentFormat.OpenXml.Drawing.Pictures.Picture>().BlipFill.Blip.Embed.Value;
                    OpenXmlPart openXmlPart = mainPart.GetPartById(embeds);
                    Stream stream = openXmlPart.GetStream();

                    byte[] buff = new byte[stream.Length];
                    stream.Read(buff, 0, buff.Length);

                    // The size comes from the Extent's EMUs through ImageExtent.EMU_TO_PX, and
                    // ToString("0.") rounds it to a whole number, for example 103.9 to "104". The
                    // part's ContentType, such as image/png, becomes the media type of the data
                    // URI.
                    html = "<img style='width:" + ImageExtent.EMU_TO_PX(extent.Cx.Value).ToString("0.") + "px;height:" + ImageExtent.EMU_TO_PX(extent.Cy.Value).ToString("0.") + "px' src='data:" + HtmlText(openXmlPart.ContentType) + ";base64," + Convert.ToBase64String(buff) + "' />";

                    return html;
                }
                else
                {
                    html += FindImage(mainPart, ope.ChildElements, ref k);
                }

            }
            return html;
        }
        /// <summary>
        /// Parses with Convert.ToInt32, which accepts surrounding whitespace and a sign. Any
        /// failure returns false with result -1, while a null message converts to 0 and returns
        /// true.
        /// </summary>
        protected bool IsNumberic(string message, out int result)
        {
            result = -1;
            try
            {
                result = Convert.ToInt32(message);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region 中文编号
        /// <summary>
        /// Records one numbered paragraph seen by BuildNumber: its numId and level, the level
        /// definition and its text, its own counter NumVal, and ParentIndex. ParentIndex is the
        /// DocNumList index of the nearest earlier entry one level up in the same list, or -1 at
        /// level 0 or when no such entry exists.
        /// </summary>
        public class DocNum
        {
            public int NumId;

            public int LevelVal;

            public string Text;

            public int ParentIndex = -1;

            public int NumVal;

            public Level Level;
        }

        /// <summary>
        /// Grows by one entry for each numbered paragraph and is not cleared by any method here, so
        /// counters carry on across calls. Paragraphs must be passed in document order for the
        /// numbers to come out right.
        /// </summary>
        public List<DocNum> DocNumList = new List<DocNum>();

        /// <summary>
        /// Filled by NuberingInit from the num elements of NumberingSource; BuildNumber looks a
        /// numId up here.
        /// </summary>
        public List<NumberingInstance> NumberingInstanceList = new List<NumberingInstance>();

        /// <summary>
        /// Filled by NuberingInit from the abstractNum elements; BuildNumber reads the level
        /// definitions from here.
        /// </summary>
        public List<AbstractNum> AbstractNumList = new List<AbstractNum>();

        /// <summary>
        /// Builds the dotted decimal chain for DocNumList[index] by recursing through ParentIndex
        /// until an entry with -1 is reached. For a level-1 entry with NumVal 1 whose parent is a
        /// level-0 entry with NumVal 2, the result is "2.1".
        /// </summary>
        public string BuildNumber(int index)
        {
            DocNum currNum = DocNumList[index];
            if (currNum.ParentIndex == -1)
            {
                return currNum.NumVal.ToString();
            }
            else
            {
                string str = BuildNumber(currNum.ParentIndex);
                return str + "." + currNum.NumVal;
            }
        }

        /// <summary>
        /// Produces inline CSS for a paragraph's font family and size, or empty for null
        /// properties. Without a style id it reads the paragraph mark's run properties, using the
        /// Ascii font, or DefaultFonts.EastAsia when Ascii is empty and the hint is EastAsia. With
        /// a style id it scans StyleSource for the matching style and uses that style's EastAsia
        /// font and size. Sizes are copied as the raw w:sz value, so 24 becomes "font-size:24px;".
        /// </summary>
        public string BuildTitleStyle(ParagraphProperties paraProper)
        {
            string styleStr = string.Empty;
            if (paraProper == null) return string.Empty;
            ParagraphStyleId paragraphStyleId = paraProper.ParagraphStyleId;

            if (paragraphStyleId == null)
            {
                var paraMarkRunPro = paraProper.Descendants<ParagraphMarkRunProperties>().FirstOrDefault();
                if (paraMarkRunPro != null)
                {
                    RunFonts runFontsRun = paraMarkRunPro.Descendants<RunFonts>().FirstOrDefault();
                    if (runFontsRun != null)
                    {
                        styleStr = "font-family:" + HtmlText(runFontsRun.Ascii);
                        if (string.IsNullOrEmpty((string)runFontsRun.Ascii) && runFontsRun.Hint != null)
                        {
                            switch ((FontTypeHintValues)runFontsRun.Hint)
                            {
                                case FontTypeHintValues.EastAsia:
                                    styleStr = "font-family:" + HtmlText(DefaultFonts.EastAsia);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    FontSize fontSize = paraMarkRunPro.Descendants<FontSize>().FirstOrDefault();
                    if (fontSize != null)
                    {
                        if (!string.IsNullOrEmpty(styleStr)) styleStr += ";";
                        styleStr += "font-size:" + HtmlText((string)fontSize.Val) + "px;";
                    }
                }
                return styleStr;
            }

            foreach (var item in StyleSource)
            {
                if (item.LocalName.Equals("style"))
                {
                    Style style = (Style)item;

                    if (style.StyleId.Value == (string)paragraphStyleId.Val)
                    {
                        StyleRunProperties styleRunProperties = style.StyleRunProperties;

                        if (styleRunProperties != null)
                        {
                            RunFonts runFontsRun = styleRunProperties.Descendants<RunFonts>().FirstOrDefault();
                            if (runFontsRun != null)
                            {
                                styleStr = "font-family:" + HtmlText(runFontsRun.EastAsia);
                            }
                            FontSize fontSize = styleRunProperties.Descendants<FontSize>().FirstOrDefault();
                            if (fontSize != null)
                            {
                                if (!string.IsNullOrEmpty(styleStr)) styleStr += ";";
                                styleStr += "font-size:" + HtmlText((string)fontSize.Val) + ";";
                            }
                        }
                    }
                }
            }

            return styleStr;
        }
        /// <summary>
        /// Linear scan of StyleSource that returns the first style element whose StyleId equals
        /// styleID exactly, or null when none matches.
        /// </summary>
        public Style GetStyle(string styleID)
        {
            foreach (var item in StyleSource)
            {
                if (item.LocalName.Equals("style"))
                {
                    Style style = (Style)item;
                    if (style.StyleId.Value == styleID)
                    {
                        return style;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 文件中开始段落编号生成
        /// </summary>
        /// <param name="paraProper"></param>
        /// <returns></returns>
        public string BuildNumber(ParagraphProperties paraProper)
        {
            // Returns a paragraph's list label as an HTML span, or empty when the paragraph is not
            // numbered, and records each numbered paragraph in DocNumList. Font and size come from
            // the paragraph mark's properties, otherwise from its style, with the style's direct
            // BasedOn parent as fallback. The numId and level come from the paragraph's own numPr,
            // else from its style's numPr. The level definition is found through
            // NumberingInstanceList and AbstractNumList, so NuberingInit must run first.
            string styleStr = string.Empty;
            if (paraProper == null) return string.Empty;
            int levelVal = 0;
            int numId = -1;
            Style cur = null;
            Style par = null;
            RunFonts parRun = null;
            FontSize parfs = null;
            RunFonts curRun = null;
            FontSize curfs = null;
            ParagraphStyleId paragraphStyleId = paraProper.ParagraphStyleId;
            if (paragraphStyleId != null)
            {
                cur = GetStyle((string)paragraphStyleId.Val);
                if (cur != null)
                {
                    // Only one BasedOn step is followed; properties further up the style chain are
                    // not consulted.
                    par = cur.BasedOn == null ? null : GetStyle((string)cur.BasedOn.Val);
                    if (par != null)
                    {
                        var parRPro = par.StyleRunProperties;
                        if (parRPro != null)
                        {
                            parfs = parRPro.FontSize;
                            parRun = parRPro.RunFonts;
                        }
                    }

                }
            }

            var paraMarkRunPro = paraProper.ParagraphMarkRunProperties;
            if (paraMarkRunPro != null)
            {
                curRun = paraMarkRunPro.Descendants<RunFonts>().FirstOrDefault();
                curfs = paraMarkRunPro.Descendants<FontSize>().FirstOrDefault();
            }
            else if (cur != null)
            {
                var curRPro = cur.StyleRunProperties;
                if (curRPro != null)
                {
                    curfs = curRPro.FontSize;
                    curRun = curRPro.RunFonts;
                }
            }
            if (curfs == null)
                curfs = parfs;
            if (curRun == null)
                curRun = parRun;

            if (curRun != null)
            {

                styleStr += "font-family:" + HtmlText(curRun.Ascii) + ";";

            }
            if (curfs != null)
            {
                styleStr += "font-size:" + HtmlText((string)curfs.Val) + ";";
            }
            if (!string.IsNullOrEmpty(styleStr))
                styleStr = "style='" + styleStr + "'";
            if (paraProper.NumberingProperties == null)
            {
                #region 从样式表中找是否有number 格式
                // Without direct numbering properties, a paragraph with no style id has nothing to
                // inherit numbering from, so it gets no label.
                if (paragraphStyleId == null)
                    return string.Empty;
                if (cur != null)
                {
                    var paraPro = cur.StyleParagraphProperties;
                    if (paraPro != null)
                    {
                        var numPro = paraPro.NumberingProperties;
                        if (numPro != null)
                        {
                            var numID = numPro.NumberingId;
                            if (numID != null)
                            {
                                numId = (int)numID.Val;
                            }
                            var numLevel = numPro.NumberingLevelReference;
                            if (numLevel != null)
                            {
                                levelVal = (int)numLevel.Val;
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                NumberingLevelReference numberingLevelRef = paraProper.NumberingProperties.Descendants<NumberingLevelReference>().FirstOrDefault();
                if (numberingLevelRef != null)
                {
                    levelVal = (int)numberingLevelRef.Val;
                }

                NumberingId numberingId = paraProper.NumberingProperties.Descendants<NumberingId>().FirstOrDefault();
                if (numberingId != null)
                {
                    numId = (int)numberingId.Val;
                }
            }
            // -1 means neither the paragraph nor its style named a numbering instance.
            if (numId == -1) return string.Empty;

            DocNum newNum = new DocNum();
            newNum.NumVal = 1;
            newNum.NumId = numId;

            // Resolves numId to its abstractNum and then to the level whose ilvl matches. If no
            // level matches, Level stays null: the entry is still recorded and counted, but the
            // method returns an empty label.
            foreach (var numIns in NumberingInstanceList)
            {
                if (numIns.NumberID == numId)
                {
                    foreach (var item in AbstractNumList)
                    {
                        if (item.AbstractNumberId.Value == numIns.AbstractNumId.Val.Value)
                        {
                            foreach (var le in item.Descendants<Level>())
                            {
                                if (le.LevelIndex == levelVal)
                                {
                                    newNum.Level = le;
                                    newNum.LevelVal = levelVal;
                                    newNum.Text = (string)le.LevelText.Val;
                                    if (newNum.LevelVal == 0)
                                    {
                                        newNum.ParentIndex = -1;
                                    }
                                    else
                                    {
                                        // Searches backwards, so the parent is the most recent
                                        // earlier entry one level up with the same numId. For
                                        // paragraphs at levels 0, 1, 1, 0, 1, the fifth finds
                                        // index 3 rather than 0.
                                        for (int i = DocNumList.Count - 1; i > -1; i--)
                                        {
                                            DocNum num = DocNumList[i];
                                            if (num.LevelVal == newNum.LevelVal - 1 && num.NumId == newNum.NumId)
                                            {
                                                newNum.ParentIndex = i;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // NumVal starts at 1 and goes up once for each earlier entry with the same numId,
            // level and parent. Continuing the example, the five paragraphs get 1, 1, 2, 2, 1, so
            // BuildNumber on the fifth gives "2.1".
            foreach (var item in DocNumList)
            {
                if (item.NumId == newNum.NumId && item.LevelVal == newNum.LevelVal && newNum.ParentIndex == item.ParentIndex)
                {
                    newNum.NumVal++;
                }
            }

            // The entry is added before formatting, so that BuildNumber(DocNumList.Count - 1)
            // below refers to this paragraph.
            DocNumList.Add(newNum);
            string res = string.Empty;
            if (newNum.Level == null) return res;
            res = (string)newNum.Level.LevelText.Val;
            string val = newNum.NumVal.ToString();
            string numFmt = (string)newNum.Level.NumberingFormat.Val;
            // A bullet level shows its level-text glyph in the Wingdings face and ignores the
            // counter.
            if (numFmt == "bullet")
            {
                res = "<font face=\"Wingdings\">" + HtmlText((string)newNum.Level.LevelText.Val) + "</font>";
                return "<span " + styleStr + ">" + res + "</span>";
            }
            else if (numFmt == "chineseCountingThousand")
            {
                // For example, NumVal 12 becomes 一十二.
                val = NumberToChinese(newNum.NumVal);
            }
            else if (numFmt == "lowerLetter")
            {
                val = NumberToChar(newNum.NumVal, "lower");
            }
            else if (numFmt == "upperLetter")
            {
                val = NumberToChar(newNum.NumVal, "up");
            }
            // The count of % placeholders in the level text picks the path. With one placeholder,
            // "%" plus (level + 1) is replaced by this level's value, so "%1." at level 0 with
            // NumVal 3 gives "3.". With more placeholders, the label is rebuilt from the last
            // mc.Count segments of the decimal chain: "%1.%2" gives "2.1", without the level
            // text's literal characters and without the letter or Chinese forms held in val.
            Regex reg = new Regex("%");
            MatchCollection mc = reg.Matches((string)newNum.Level.LevelText.Val);
            if (mc.Count == 1)
            {
                res = res.Replace("%" + (newNum.LevelVal + 1), val);
            }
            else
            {

                string[] strs = BuildNumber(DocNumList.Count - 1).Split('.');
                res = string.Empty;
                for (int i = strs.Length - mc.Count; i < strs.Length; i++)
                {
                    if (!string.IsNullOrEmpty(res))
                    {
                        res += ".";
                    }
                    res += strs[i];
                }
            }
            return "<span " + styleStr + ">" + HtmlText(res) + "</span>";
        }

        #endregion
        /// <summary>
        /// Renders one paragraph as a p element. Paragraph CSS is gathered into pPr: zero margin,
        /// alignment from the paragraph's style, first-line indent, line spacing and the title
        /// font. The content is the list label from BuildNumber followed by one span per run
        /// carrying bold, font, size, colour, italic and underline. StyleSource must be set and
        /// NuberingInit must have run, and numbered paragraphs are added to DocNumList.
        /// </summary>
        public string Paragraph2HTML(Paragraph P)
        {
            Style cur = null;
            string align = "";
            if (P.ParagraphProperties != null)
            {
                ParagraphStyleId paragraphStyleId = P.ParagraphProperties.ParagraphStyleId;
                if (paragraphStyleId != null)
                {
                    cur = GetStyle((string)paragraphStyleId.Val);
                    if (cur != null)
                    {
                        var paraPro = cur.StyleParagraphProperties;
                        if (paraPro != null)
                        {
                            var jus = paraPro.Justification;
                            if (jus != null)
                            {
                                align = HtmlText((string)jus.Val);
                            }
                        }
                    }
                }
            }

            // Descendants returns the first Indentation anywhere inside the paragraph. Its
            // FirstLine is divided by 12, so 480 gives 40pt. Any failure, including a missing
            // FirstLine, is swallowed and the paragraph renders without an indent.
            Indentation indentation = P.Descendants<Indentation>().FirstOrDefault();
            string pPr = "style=\"margin:0pt;";
            if (!string.IsNullOrEmpty(align))
                pPr += "text-align:" + align + ";";
            if (indentation != null)
            {
                try
                {
                    int val = Convert.ToInt32(indentation.FirstLine.Value) / 12;
                    pPr += "text-indent:" + val + "pt;";//缩进
                }
                catch
                { }

            }
            SpacingBetweenLines spacing = P.Descendants<SpacingBetweenLines>().FirstOrDefault();
            if (spacing != null && spacing.Line != null)
            {
                // Line spacing uses the same integer division by 12, so a Line of 360 gives
                // line-height:30pt.
                int height = Convert.ToInt32(spacing.Line.ToString());
                pPr += "line-height:" + height / 12 + "pt;";
            }


            string HTML = string.Empty;
            string back = string.Empty;
            // Called for every paragraph, numbered or not, since it returns empty when there is no
            // numbering.
            HTML += BuildNumber(P.ParagraphProperties);
            string titleStyle = BuildTitleStyle(P.ParagraphProperties);

            // titleStyle is added to the paragraph's style here and again to every run span below.
            pPr += titleStyle;
            ///段落文本也许为多个Run; 
            foreach (Run R in P.Descendants<Run>().ToList())
            {
                // A run without properties contributes only its first Text, HTML-encoded, without
                // a span.
                RunProperties RP = R.RunProperties;
                if (RP == null)
                {
                    Text Tx = R.Descendants<Text>().FirstOrDefault();
                    if (Tx != null)
                        HTML += HtmlText(Tx.Text);
                    continue;
                }
                //加粗
                Bold bold = RP.Descendants<Bold>().FirstOrDefault();
                string bd = string.Empty;
                //文本类型
                if (bold != null)
                {
                    // A Bold with no val, or with val true, means bold; val false maps to normal.
                    bd = "font-weight:" + (bold.Val == null || bold.Val.Value ? "bold" : "normal");
                }
                RunFonts runFonts = RP.Descendants<RunFonts>().FirstOrDefault();
                string fontFamily = string.Empty;
                if (runFonts != null)
                {
                    fontFamily = "font-family:" + HtmlText(runFonts.Ascii);
                    if (string.IsNullOrEmpty((string)runFonts.Ascii) && runFonts.Hint != null)
                    {
                        switch ((FontTypeHintValues)runFonts.Hint)
                        {
                            case FontTypeHintValues.EastAsia:
                                fontFamily = "font-family:" + HtmlText(DefaultFonts.EastAsia);
                                break;
                            default:
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(bd))
                    {
                        bd += ";";
                    }
                    bd += fontFamily;
                }
                //文本大小
                FontSize fontSize = R.Descendants<FontSize>().FirstOrDefault();
                // The size is looked up anywhere in the run and written as the raw w:sz value in
                // px, so 28 gives font-size:28px.
                string FontSize = string.Empty;
                if (fontSize != null)
                {
                    FontSize = "font-size:" + HtmlText((string)fontSize.Val) + "px";
                    if (!string.IsNullOrEmpty(bd))
                    {
                        bd += ";";
                    }
                    bd += FontSize;
                }
                //文本颜色
                Color color = RP.Descendants<Color>().FirstOrDefault();
                string ColorS = string.Empty;
                if (color != null)
                {
                    // The colour value follows a '#', so FF0000 gives color:#FF0000.
                    ColorS = "color:#" + HtmlText((string)color.Val);
                    if (!string.IsNullOrEmpty(bd))
                    {
                        bd += ";";
                    }
                    bd += ColorS;
                }
                //文本内容
                string px = string.Empty;
                // Every Text in the run is concatenated, each HTML-encoded.
                foreach (Text Tx in R.Descendants<Text>().ToList())
                {
                    px += HtmlText(Tx.Text);
                }
                //是否是斜体
                Italic italic = RP.Descendants<Italic>().FirstOrDefault();
                if (italic != null)
                {
                    px = "<i>" + px + "</i>";
                }
                //处理文本下划线
                Underline underline = RP.Descendants<Underline>().FirstOrDefault();
                if (underline != null)
                {
                    // Underlined text that is not blank is wrapped in u, and its text is added to
                    // back. Blank underlined text gets one &nbsp; per character before Trim strips
                    // the original spaces, so three spaces become <u>&nbsp;&nbsp;&nbsp;</u>.
                    if (!string.IsNullOrEmpty(px.Trim()))
                    {
                        back += px;
                        px = "<u>" + px + "</u>";
                    }
                    else
                    {
                        for (int i = 0, k = px.Length; i < k; i++)
                        {
                            px += "&nbsp;";
                        }
                        px = "<u>" + px.Trim() + "</u>";
                    }
                }
                // bd and titleStyle are joined with ';', so a run with no formatting of its own
                // gets a leading ';' in its style.
                HTML += "<span style='" + bd + ";" + titleStyle + "'>" + px + "</span>";

            }

            //处理换行回车&nbsp 前后脚跟的部分等于做了两次等长的操作  
            string rever = ReverseB(HTML);
            // Removes the last occurrences of &nbsp; in the HTML, up to twice as many as there are
            // characters in back. Reversing the string makes the last occurrences the first ones
            // IndexOf finds, and reversing back restores the order. With back holding 2
            // characters, up to 4 are removed.
            for (int i = 0, k = back.Length; i < k * 2; i++)
            {
                int index = rever.IndexOf(";psbn&");
                if (index < 0) break;
                rever = rever.Remove(index, 6);
            }
            HTML = ReverseB(rever);

            // An empty paragraph still gets a non-breaking space, so the p element keeps a line.
            if (string.IsNullOrEmpty(HTML))
                HTML = "&nbsp;";

            // Left, right and center justification found anywhere in the paragraph is appended
            // after any alignment taken from the style, so it comes later in the CSS; other values
            // add nothing.
            Justification justification = P.Descendants<Justification>().FirstOrDefault();

            if (justification != null)
            {
                if ((JustificationValues)justification.Val == JustificationValues.Left)
                {
                    pPr += "text-align:left";
                }
                else if ((JustificationValues)justification.Val == JustificationValues.Right)
                {
                    pPr += "text-align:right";
                }
                else if ((JustificationValues)justification.Val == JustificationValues.Center)
                {
                    pPr += "text-align:center";
                }
            }
            pPr += "\"";
            HTML = "<p " + pPr + ">" + HTML + "</p>";
            return HTML;
        }

        /// <summary>
        /// Every document value passes through HttpUtility.HtmlEncode before it enters the markup.
        /// A null value ends up as empty text in the surrounding concatenation.
        /// </summary>
        private static string HtmlText(string value)
        {
            return System.Web.HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Reverses UTF-16 code units. Applying it twice gives back the original string, which
        /// Paragraph2HTML relies on.
        /// </summary>
        public string ReverseB(string text)
        {
            char[] strCharArray = text.ToCharArray();

            Array.Reverse(strCharArray);

            return new string(strCharArray);
        }
        /// <summary>
        /// Sorts NumberingSource into the two lookup lists by case-insensitive local name: num
        /// elements into NumberingInstanceList and abstractNum into AbstractNumList; anything else
        /// is ignored. Each call appends again, and it must run before
        /// BuildNumber(ParagraphProperties).
        /// </summary>
        public void NuberingInit()
        {

            foreach (var item in NumberingSource)
            {

                if (item.LocalName.ToLower().Equals("num"))
                {
                    NumberingInstance num = (NumberingInstance)item;
                    NumberingInstanceList.Add(num);
                }
                else if (item.LocalName.ToLower().Equals("abstractnum"))
                {
                    AbstractNum anum = (AbstractNum)item;
                    AbstractNumList.Add(anum);
                }
            }
        }
        #region docx2rtf
        /// <summary>
        /// 解析doc转成rtf
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool ConvertDoc2Rtf(string filePath)
        {
            //打开word文档
            using (WordprocessingDocument wd = WordprocessingDocument.Open(filePath, true))
            {
                // Writes an RTF version of the file next to it, with the same name and the .rtf
                // extension, keeping only text, underline and text colour, with one \par per
                // paragraph. flag becomes true only after the write; an exception propagates
                // rather than returning false.
                bool flag = false;
                // The header has no font table; the colour table, if any, goes between it and the
                // text.
                string RtfString = @"{\rtf1\ansi";
                string colorTableStr = null;
                int colorNo = 0;
                string RTFText = "";
                //提取word文档中的text
                foreach (Paragraph para in wd.MainDocumentPart.Document.Descendants<Paragraph>().ToList())
                {
                    // Paragraphs are taken with Descendants, so paragraphs nested in tables are
                    // converted too. A run without properties adds its first Text with no
                    // separator, while formatted runs add a trailing space.
                    foreach (Run run in para.Descendants<Run>().ToList())
                    {
                        if (run.RunProperties == null)
                        {
                            Text tx = run.Descendants<Text>().FirstOrDefault();
                            RTFText += tx.Text;
                            continue;
                        }
                        //提取run中的RunProperties对象
                        RunProperties runproper = run.RunProperties;
                        //颜色
                        Color color = runproper.Descendants<Color>().FirstOrDefault();
                        // Assumes each formatted run holds at least one Text element.
                        Text tx1 = run.Descendants<Text>().FirstOrDefault();

                        bool hascf = false;
                        // Each coloured run adds its own colour-table entry, even when the colour
                        // repeats, so colorNo always equals that entry's index. The table opens
                        // with an empty auto entry at index 0, so the first coloured run uses \cf1
                        // and the second \cf2. A red run followed by a blue one gives {\colortbl
                        // ;\red255\green0\blue0;\red0\green0\blue255;}.
                        if (color != null)
                        {
                            //生成字体颜色列表
                            if (colorTableStr != null)
                            {
                                colorTableStr += RTFColorTable(color);
                            }
                            else
                            {
                                colorTableStr = "\n{\\colortbl ;";
                                colorTableStr += RTFColorTable(color);
                            }
                            colorNo += 1;
                            RTFText += "\\cf" + colorNo.ToString() + " ";
                            hascf = true;
                        }

                        //text有下划线属性
                        Underline underline = runproper.Descendants<Underline>().FirstOrDefault();

                        if (underline != null)
                        {
                            RTFText += "\\ul " + tx1.Text + @"\ulnone";
                        }
                        else
                        {
                            RTFText += tx1.Text + " ";
                        }
                        // \cf0 switches back to the auto colour after a coloured run, so the
                        // colour does not spill into later text.
                        if (colorTableStr != null && hascf)
                        {
                            RTFText += "\\cf0 ";
                        }
                    }
                    RTFText += @"\par" + "\n";
                }
                // The colour table is closed here and placed before the text, as RTF requires it
                // to precede the \cf references.
                if (colorTableStr != null)
                {
                    colorTableStr += "}\n";
                    RtfString += colorTableStr + RTFText + "\n}";
                }
                else
                {
                    RtfString += RTFText + "\n}";
                }
                //rtf保存在文档旁，扩展名为.rtf
                File.WriteAllText(Path.ChangeExtension(filePath, ".rtf"), RtfString);
                flag = true;

                return flag;
            }
        }
        /// <summary>
        /// 解析RTF的通用方式Color,注意使用的值为16进制
        /// </summary>
        /// <param name="Color"></param>
        /// <returns></returns>
        private string RTFColorTable(Color Color)
        {
            // Takes the first run of three two-character hex pairs in the colour value and writes
            // them as RTF decimal components, so FF8000 gives \red255\green128\blue0;. A value
            // with no such run, such as auto, yields just ";", an empty entry that keeps the table
            // in step with colorNo.
            Regex REG = new Regex(@"([0-9 a-f A-F]{2})([0-9 a-f A-F]{2})([0-9 a-f A-F]{2})");
            Match MAT = REG.Match(Color.Val);
            string result = null;
            if (!MAT.Success)
            {
                return ";"; //自动颜色(auto)：颜色表中的空项
            }
            result += @"\red" + Hex2Dec(MAT.Groups[1].Value) + @"\green" + Hex2Dec(MAT.Groups[2].Value) + @"\blue" + Hex2Dec(MAT.Groups[3].Value) + ";";
            return result;
        }
        /// <summary>
        /// Maps hex digits to their values. The letters are keyed in upper case only, which is why
        /// Hex2Dec upper-cases its input first.
        /// </summary>
        private static Dictionary<char, int> map = new Dictionary<char, int> { 
{'A',10},
{'B',11},
{'C',12},
{'D',13},
{'E',14},
{'F',15},
{'9',9},
{'8',8},
{'7',7},
{'6',6},
{'5',5},
{'4',4},
{'3',3},
{'2',2},
{'1',1},
{'0',0}
};//存储16进制和10进制的比较关系
        /// <summary>
        /// 将16进制转为10进制
        /// </summary>
        /// <param name="Hex"></param>
        /// <returns></returns>
        private string Hex2Dec(string Hex)
        {
            // Reads exactly the first two characters as a hex number, the first times 16 plus the
            // second, so "1A" gives 16 + 10 = 26, returned as text. A character missing from map
            // throws KeyNotFoundException.
            char[] chrs = Hex.ToUpper().ToCharArray();
            int results = 0;
            for (int i = 0; i < 2; i++)
            {
                results += (i == 0 ? 16 * map[chrs[i]] : map[chrs[i]]);
            }
            return results.ToString();
        }
        #endregion
        /// <summary>
        /// Spells a non-negative int in Chinese numerals: the leading digit, then the unit for the
        /// total length (十, 百, 千, 万, then 十 and 百 again for 6 and 7 digits), then a recursive call
        /// on the remaining digits. Examples: 25 gives 二十五, 100 gives 一百 since trailing zeros are
        /// dropped, and 10 gives 一十. For six digits the recursion supplies 万: 123456 gives 一十
        /// followed by 二万三千四百五十六.
        /// </summary>
        public string NumberToChinese(int number)
        {
            string res = string.Empty;
            string ss = number.ToString();
            switch (ss.Substring(0, 1))
            {
                case "1":
                    res = "一";

                    break;
                case "2":
                    res = "二";


                    break;
                case "3":
                    res = "三";


                    break;
                case "4":
                    res = "四";

                    break;
                case "5":
                    res = "五";

                    break;
                case "6":
                    res = "六";

                    break;
                case "7":
                    res = "七";

                    break;
                case "8":
                    res = "八";

                    break;
                case "9":
                    res = "九";

                    break;
                // Covers a leading "0" and any first character that is not a digit 1 to 9.
                default:
                    res = "零";

                    break;
            }
            if (ss.Length > 1)
            {
                switch (ss.Length)
                {
                    case 2:
                        res += "十";
                        break;
                    case 3:
                        res += "百";
                        break;
                    case 4:
                        res += "千";
                        break;
                    case 5:
                        res += "万";
                        break;
                    case 6:
                        res += "十";
                        break;
                    case 7:
                        res += "百";
                        break;
                    default:
                        break;
                }
                // For 105 the rest "05" parses to 5. Its single digit is shorter than the two
                // remaining places, so one 零 is inserted, giving 一百零五.
                int rest = int.Parse(ss.Substring(1, ss.Length - 1));
                if (rest > 0) //末位的零不读，中间的零读一个“零”
                {
                    if (rest.ToString().Length < ss.Length - 1)
                    {
                        res += "零";
                    }
                    res += NumberToChinese(rest);
                }
            }
            return res;
        }
        /// <summary>
        /// 1=A  26=Z 依次类推
        /// </summary>
        /// <returns></returns>
        private string NumberToChar(int number, string lowerorup)
        {
            // Maps number to the character with code number + 64, so 1 gives A and 26 gives Z; 3
            // with "lower" gives c. Any lowerorup other than "lower" gives upper case. Outside 1
            // to 36 it returns a fixed Chinese message string instead of throwing.
            if (number >= 1 && number <= 36)
            {
                int value = number + 64;
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                byte[] byteArray = new byte[] { (byte)value };
                string strCharacter = asciiEncoding.GetString(byteArray);
                if (lowerorup == "lower")
                    return strCharacter.ToLower();
                else
                    return strCharacter;
            }
            else
                return "数字不在转换范围内";
        }


        #endregion
    }
}
