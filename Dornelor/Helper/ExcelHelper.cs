using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Dornelor
{
    /// <summary>
    /// Excel读写（.xls/.xlsx）
    /// </summary>
    public class ExcelHelper : IDisposable
    {
        private readonly string _fileName;
        private IWorkbook _workbook;

        public ExcelHelper(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Any name not ending in ".xlsx" (case-insensitive), including ".xls", is written in the
        /// older binary format.
        /// </summary>
        private bool IsXlsx
        {
            get { return _fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// 将DataTable写入Excel文件，返回写入的数据行数
        /// </summary>
        public int DataTableToExcel(DataTable data, string sheetName, bool isColumnWritten)
        {
            return DataTableToExcel(data, sheetName, null, isColumnWritten);
        }

        /// <summary>
        /// 带两行表头写入：header以“#”分隔各列组，组为“列名”或“组名 子列1,子列2,...”
        /// </summary>
        public int DataTableToExcel(DataTable data, string sheetName, string header, bool isColumnWritten)
        {
            // Each write starts a new workbook, and FileMode.Create below overwrites the whole
            // file, so earlier sheets are not kept.
            _workbook = IsXlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            ISheet sheet = _workbook.CreateSheet(sheetName);
            int rowIndex = 0;
            if (!string.IsNullOrEmpty(header))
            {
                IRow top = sheet.CreateRow(rowIndex++), sub = sheet.CreateRow(rowIndex++);
                int col = 0;
                foreach (string group in header.Split('#'))
                {
                    int space = group.IndexOf(' ');
                    string[] subs = space < 0 ? new string[0] : group.Substring(space + 1).Split(',');
                    top.CreateCell(col).SetCellValue(space < 0 ? group : group.Substring(0, space));
                    for (int j = 0; j < subs.Length; j++)
                    {
                        sub.CreateCell(col + j).SetCellValue(subs[j]);
                    }
                    if (subs.Length != 1)
                    {
                        // For "Name#Score Math,English", Name spans rows 0–1 in column 0 and Score
                        // spans columns 1–2 above Math and English. A group with exactly one
                        // sub-column is not merged.
                        sheet.AddMergedRegion(subs.Length == 0 ? new CellRangeAddress(0, 1, col, col) : new CellRangeAddress(0, 0, col, col + subs.Length - 1));
                    }
                    // A group without sub-columns still takes one column. Header widths are not
                    // checked against the DataTable's columns.
                    col += Math.Max(subs.Length, 1);
                }
            }
            if (isColumnWritten)
            {
                IRow columnRow = sheet.CreateRow(rowIndex++);
                for (int j = 0; j < data.Columns.Count; j++)
                {
                    columnRow.CreateCell(j).SetCellValue(data.Columns[j].ColumnName);
                }
            }
            foreach (DataRow dataRow in data.Rows)
            {
                IRow row = sheet.CreateRow(rowIndex++);
                for (int j = 0; j < data.Columns.Count; j++)
                {
                    // Every value is written as text; DBNull becomes an empty cell.
                    row.CreateCell(j).SetCellValue(Convert.ToString(dataRow[j]));
                }
            }
            using (FileStream fs = new FileStream(_fileName, FileMode.Create, FileAccess.Write))
            {
                _workbook.Write(fs);
            }
            // Counts data rows only, not header or column-name rows.
            return data.Rows.Count;
        }

        /// <summary>
        /// 读取Excel到DataTable，sheetName为空时读第一个工作表
        /// </summary>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            DataTable data = new DataTable();
            using (FileStream fs = new FileStream(_fileName, FileMode.Open, FileAccess.Read))
            {
                // The format is detected from the file content, not the extension. The stream is
                // closed as soon as loading returns.
                _workbook = WorkbookFactory.Create(fs);
            }
            // An unknown sheet name silently falls back to the first sheet.
            ISheet sheet = string.IsNullOrEmpty(sheetName) ? _workbook.GetSheetAt(0) : (_workbook.GetSheet(sheetName) ?? _workbook.GetSheetAt(0));
            IRow firstRow = sheet.GetRow(sheet.FirstRowNum);
            if (firstRow == null)
            {
                // A sheet with no first row gives a table with no columns.
                return data;
            }
            // The column count comes from the first row only (LastCellNum is the last index + 1).
            // Cells of later rows beyond it are dropped.
            int cellCount = firstRow.LastCellNum;
            for (int j = 0; j < cellCount; j++)
            {
                string name = isFirstRowColumn ? CellText(firstRow.GetCell(j)) : string.Empty;
                // Blank or repeated names become "Column" plus the 1-based position: "Id","","Id"
                // gives Id, Column2, Column3.
                data.Columns.Add(string.IsNullOrEmpty(name) || data.Columns.Contains(name) ? "Column" + (j + 1) : name);
            }
            int startRow = isFirstRowColumn ? sheet.FirstRowNum + 1 : sheet.FirstRowNum;
            for (int i = startRow; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                if (row == null)
                {
                    // Missing rows are skipped, so table rows need not line up with sheet row
                    // numbers.
                    continue;
                }
                DataRow dataRow = data.NewRow();
                for (int j = 0; j < cellCount; j++)
                {
                    dataRow[j] = CellText(row.GetCell(j));
                }
                data.Rows.Add(dataRow);
            }
            return data;
        }

        private static string CellText(ICell cell)
        {
            if (cell == null)
            {
                return string.Empty;
            }
            // Formula cells use their cached result; nothing is recalculated.
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    // Numbers use the current culture's ToString. Date-formatted numbers become
                    // "yyyy-MM-dd HH:mm:ss".
                    return DateUtil.IsCellDateFormatted(cell)
                        ? ((DateTime)cell.DateCellValue).ToString("yyyy-MM-dd HH:mm:ss")
                        : cell.NumericCellValue.ToString();
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                case CellType.String:
                    return cell.StringCellValue;
                // Blank and error cells read as empty strings.
                default:
                    return string.Empty;
            }
        }

        public void Dispose()
        {
            if (_workbook != null)
            {
                _workbook.Close();
                // Cleared so that a second Dispose does nothing.
                _workbook = null;
            }
        }
    }
}
