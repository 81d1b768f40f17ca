/*
 * Loads a whole workbook with NPOI's WorkbookFactory, which reads both .xls and .xlsx, and turns
 * one sheet into a table whose columns are all strings. The header row fixes the columns by cell
 * index, and every later row is read by the same indexes. GetText gives each cell's text in an
 * invariant format.
 */
using NPOI.SS.UserModel;
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace CallaRa.Import.Utils
{
    /// <summary>
    /// Excel读取
    /// </summary>
    public static class XlsHelper
    {
        /// <summary>
        /// 读取工作表：第 headerRow 行（从0开始）为列名，其下为数据。
        /// 空单元格为DBNull，整行为空的行跳过；工作表或列名行不存在时返回没有列的表。
        /// </summary>
        public static DataTable ReadExcel(string path, string sheetName, int headerRow)
        {
            var dt = new DataTable();
            IWorkbook workbook;
            // FileShare.ReadWrite allows reading a file that another program still has open. The
            // workbook is built before the stream closes.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            var sheet = workbook.GetSheet(sheetName);
            var header = sheet == null ? null : sheet.GetRow(headerRow);
            if (header == null)
            {
                return dt;
            }
            // 列名为空或重复的列不读取
            var columns = new DataColumn[Math.Max((int)header.LastCellNum, 0)];
            // LastCellNum is one past the last cell index, or -1 for a row without cells, hence
            // the Math.Max above. Slots of skipped columns stay null so that data indexes still
            // line up; for example, headers "A", blank, "A" give a column only at index 0.
            for (int i = 0; i < columns.Length; i++)
            {
                var name = GetText(header.GetCell(i));
                if (!string.IsNullOrEmpty(name) && !dt.Columns.Contains(name))
                {
                    columns[i] = dt.Columns.Add(name, typeof(string));
                }
            }
            // LastRowNum is the index of the last row, so <= includes it. Missing rows come back
            // as null.
            for (int r = headerRow + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                var newRow = dt.NewRow();
                bool hasData = false;
                for (int i = 0; i < columns.Length; i++)
                {
                    var text = GetText(row.GetCell(i));
                    // Cells beyond the header width, or under a skipped column, are dropped.
                    if (columns[i] != null && !string.IsNullOrEmpty(text))
                    {
                        newRow[columns[i]] = text;
                        hasData = true;
                    }
                }
                // A row with text only in skipped columns counts as empty.
                if (hasData)
                {
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// 单元格的文本
        /// </summary>
        private static string GetText(ICell cell)
        {
            if (cell == null)
            {
                return null;
            }
            // Formula cells use their cached result, so values are those last saved, not
            // recalculated.
            var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Numeric:
                    // A number counts as a date when the cell has a date format. Plain numbers
                    // print invariantly; for example, 12.5 gives "12.5" and 3.0 gives "3".
                    return DateUtil.IsCellDateFormatted(cell)
                        ? cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                        : cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
                case CellType.Boolean:
                    // This gives "True" or "False", which CheckDataType's Bool case accepts after
                    // lowercasing.
                    return cell.BooleanCellValue.ToString();
                default:
                    // Blank and error cells give null, so those fields stay DBNull.
                    return null;
            }
        }
    }
}
