/*
 * Builds a one-sheet .xls workbook in the temp directory from a header array and data rows, and
 * returns its path so tests can read it back.
 */
using NPOI.HSSF.UserModel;
using System;
using System.IO;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 测试用的Excel文件：表头在 headerRow 行（其上第一行为标题），其下为数据，空文本不建单元格
    /// </summary>
    public static class Sheets
    {
        public static string Write(string sheetName, int headerRow, string[] headers, params string[][] rows)
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(sheetName);
            if (headerRow > 0)
            {
                sheet.CreateRow(0).CreateCell(0).SetCellValue("标题");
            }
            // r = 0 writes the headers and r ≥ 1 writes rows[r - 1], so with headerRow 2 the
            // headers land on sheet row 2 and the first data row on row 3.
            for (int r = 0; r <= rows.Length; r++)
            {
                var cells = r == 0 ? headers : rows[r - 1];
                var row = sheet.CreateRow(headerRow + r);
                for (int c = 0; c < cells.Length; c++)
                {
                    if (!string.IsNullOrEmpty(cells[c]))
                    {
                        row.CreateCell(c).SetCellValue(cells[c]);
                    }
                }
            }
            // A GUID file name gives each call its own file; the file is not deleted here.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");
            using (var fs = File.Create(path))
            {
                workbook.Write(fs);
            }
            return path;
        }
    }
}
