/*
 * Tests that BaseBLL.ExportResult writes a 导入结果 column into a workbook made by Sheets.Write,
 * beside the header row that XlsHelper.ReadExcel reads, and that ClearImportResult removes it
 * again. Each test writes a sheet and calls the BaseBLL method with the QqdImportMethod of that
 * import. It expects null back, then rereads the file through XlsHelper to check the column names
 * and the value on each row. Results builds the table passed in, and ResultColumn pulls the result
 * column back out.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Utils;
using NPOI.SS.UserModel;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 导出结果与清除导出结果：结果写在导入读取的表头旁，对应到各自的行
    /// </summary>
    public class BaseBLLTests
    {
        /// <summary>
        /// Builds a one-column table whose rows, in order, are the results ExportResult writes onto
        /// the data rows under the header.
        /// </summary>
        private static DataTable Results(params string[] texts)
        {
            var dt = new DataTable();
            dt.Columns.Add("导入结果");
            foreach (var text in texts)
            {
                dt.Rows.Add(text);
            }
            return dt;
        }

        /// <summary>
        /// Rereads the sheet with the same header row index the test wrote. It checks that 导入结果
        /// became the last column, so results placed anywhere else fail here instead of returning
        /// misplaced values.
        /// </summary>
        private static object[] ResultColumn(string path, string sheet, int headerRow)
        {
            var read = XlsHelper.ReadExcel(path, sheet, headerRow);
            Assert.Equal("导入结果", read.Columns[read.Columns.Count - 1].ColumnName);
            return read.Rows.Cast<DataRow>().Select(r => r["导入结果"]).ToArray();
        }

        [Fact]
        public void ResultsGoBesideTheHeaderOfRowOne()
        {
            // Header row index 1, the same index ResultColumn later reads with; the two data rows
            // follow the header.
            var path = Sheets.Write("导出数据", 1, new[] { "商品编号", "SKU编号" }, new[] { "G1", "S1" }, new[] { "G2", "S2" });
            var baseBLL = new BaseBLL();

            Assert.Null(baseBLL.ExportResult(path, Results("导入成功", "导入失败：数据已存在"), QqdImportMethod.ERP_Goods_Import));
            // Results map to rows in order: the first result row lands on G1 and the second on G2.
            Assert.Equal(new object[] { "导入成功", "导入失败：数据已存在" }, ResultColumn(path, "导出数据", 1));

            // Clearing must leave only the two original columns and untouched data, which the
            // column-name and G1 checks confirm.
            Assert.Null(baseBLL.ClearImportResult(path, QqdImportMethod.ERP_Goods_Import));
            var read = XlsHelper.ReadExcel(path, "导出数据", 1);
            Assert.Equal(new[] { "商品编号", "SKU编号" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("G1", read.Rows[0]["商品编号"]);
        }

        /// <summary>
        /// 表头上方没有标题行（第一行为空）：第一条数据行也得到结果
        /// </summary>
        [Fact]
        public void ResultsStartAtTheFirstDataRowWithoutATitleRow()
        {
            var path = Sheets.Write("导出数据", 1, new[] { "商品编号", "SKU编号" }, new[] { "G1", "S1" }, new[] { "G2", "S2" });
            IWorkbook workbook;
            using (var fs = File.OpenRead(path))
            {
                workbook = WorkbookFactory.Create(fs);
            }
            // Removes row 0 so nothing sits above the header. The workbook is written back to the
            // file before ExportResult is called, because ExportResult works from the path.
            workbook.GetSheetAt(0).RemoveRow(workbook.GetSheetAt(0).GetRow(0));
            using (var fs = File.Create(path))
            {
                workbook.Write(fs);
            }

            // With row 0 gone, the results must still start on the first data row and must not be
            // shifted by one.
            Assert.Null(new BaseBLL().ExportResult(path, Results("导入成功", "导入失败：数据已存在"), QqdImportMethod.ERP_Goods_Import));
            Assert.Equal(new object[] { "导入成功", "导入失败：数据已存在" }, ResultColumn(path, "导出数据", 1));
        }

        /// <summary>
        /// 表头中间有空列：结果列在最后一列之后，清除时只删除结果列
        /// </summary>
        [Fact]
        public void AnEmptyHeaderColumnKeepsTheDataColumns()
        {
            // The middle header cell is empty, so the header has a gap between 商品编号 and SKU编号.
            var path = Sheets.Write("导出数据", 1, new[] { "商品编号", string.Empty, "SKU编号" }, new[] { "G1", string.Empty, "S1" });
            var baseBLL = new BaseBLL();

            Assert.Null(baseBLL.ExportResult(path, Results("导入成功"), QqdImportMethod.ERP_Goods_Import));
            Assert.Equal(new object[] { "导入成功" }, ResultColumn(path, "导出数据", 1));
            // SKU编号 keeping S1 shows the results went after the last header column, not into the
            // empty gap.
            Assert.Equal("S1", XlsHelper.ReadExcel(path, "导出数据", 1).Rows[0]["SKU编号"]);

            Assert.Null(baseBLL.ClearImportResult(path, QqdImportMethod.ERP_Goods_Import));
            var read = XlsHelper.ReadExcel(path, "导出数据", 1);
            // After clearing, only the two named columns remain and S1 is still under SKU编号, so no
            // data column was removed along with the result column.
            Assert.Equal(new[] { "商品编号", "SKU编号" }, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("S1", read.Rows[0]["SKU编号"]);
        }

        [Fact]
        public void StoreResultsKeepTheStoreSheet()
        {
            // Store sheets use header row 0 and the sheet 门店导入明细; results must be written into
            // that sheet and cleared from it.
            var path = Sheets.Write("门店导入明细", 0, new[] { "门店名称", "往来单位名称" }, new[] { "s1", "b1" }, new[] { "s2", "b2" });
            var baseBLL = new BaseBLL();

            Assert.Null(baseBLL.ExportResult(path, Results("导入失败：数据已存在", "导入成功"), QqdImportMethod.ERP_Store_Import));
            Assert.Equal(new object[] { "导入失败：数据已存在", "导入成功" }, ResultColumn(path, "门店导入明细", 0));
            Assert.Null(baseBLL.ClearImportResult(path, QqdImportMethod.ERP_Store_Import));
            Assert.False(XlsHelper.ReadExcel(path, "门店导入明细", 0).Columns.Contains("导入结果"));
        }

        /// <summary>
        /// 刷新并重新导入后再导出：已成功的行保留，其余行按顺序取新结果（明细行的单元格不连续）
        /// </summary>
        [Fact]
        public void SecondExportKeepsSuccessesAndFillsTheRest()
        {
            // B002 has an empty province, matching the address failure it is given in the first
            // export below.
            var path = Sheets.Write("订单字段明细", 0, OrderBLLTests.Headers,
                OrderBLLTests.Order("B001", "四川省", "2"), OrderBLLTests.Item("商品B", "1", "10"), OrderBLLTests.Order("B002", string.Empty, "1"));
            var baseBLL = new BaseBLL();
            Assert.Null(baseBLL.ExportResult(path, Results("导入成功", "导入成功", "导入失败：地址信息异常"), QqdImportMethod.ERP_Order_Import));

            // The second export passes a single result. Rows already marked 导入成功 keep their value,
            // and the one new result fills the remaining third row, so all three end as 导入成功.
            Assert.Null(baseBLL.ExportResult(path, Results("导入成功"), QqdImportMethod.ERP_Order_Import));
            Assert.Equal(new object[] { "导入成功", "导入成功", "导入成功" }, ResultColumn(path, "订单字段明细", 0));
        }
    }
}
