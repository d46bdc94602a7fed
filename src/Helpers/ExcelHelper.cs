using System.Data;
using System.IO;
using System.Linq;
using Callator.Huiwu.Core.Models;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Callator.Huiwu.Core.Helper
{
    /// <summary>
    /// Excel files for the participant import: the header-only template, the file picker, and
    /// reading the first sheet (first row = column names) into a DataTable.
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// Writes the table (header row, then the rows) to an .xls file.
        /// </summary>
        public static void WriteExcel(DataTable dt, string path)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            var header = sheet.CreateRow(0);
            for (int c = 0; c < dt.Columns.Count; c++)
                header.CreateCell(c).SetCellValue(dt.Columns[c].ColumnName);
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < dt.Columns.Count; c++)
                    row.CreateCell(c).SetCellValue(dt.Rows[r][c]?.ToString());
            }
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                book.Write(fs);
        }

        /// <summary>
        /// Asks for an .xls/.xlsx file; null when cancelled.
        /// </summary>
        public static string OpenExcelFileDialog()
        {
            var dialog = new OpenFileDialog { Filter = "Excel文件(*.xls;*.xlsx)|*.xls;*.xlsx" };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Reads the first sheet: its first row gives the column names, each later row a DataRow.
        /// </summary>
        public static Result<DataTable> ImportExcelFile(string path)
        {
            IWorkbook book;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                book = WorkbookFactory.Create(fs);
            var sheet = book.GetSheetAt(0);
            var header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null)
                return new Result<DataTable>(false, null, "文件中没有数据!", "");
            var dt = new DataTable();
            var formatter = new DataFormatter();
            foreach (var cell in header.Cells)
                dt.Columns.Add(formatter.FormatCellValue(cell));
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null || row.Cells.All(x => x.CellType == CellType.Blank)) continue;
                var dr = dt.NewRow();
                for (int c = 0; c < dt.Columns.Count; c++)
                    dr[c] = formatter.FormatCellValue(row.GetCell(header.FirstCellNum + c));
                dt.Rows.Add(dr);
            }
            return new Result<DataTable>(true, dt, "", "");
        }
    }
}
