/*
 * Checks how SuiteBLL and RelationBLL send continuation rows as rows of their own. Sent writes a
 * sheet using the template's source column names and runs the given ConvertData through the
 * Converter delegate. It requires no error and 验证成功 on every shown row, then returns the chosen
 * fields of the single sent batch as strings.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Utils;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 续行（套餐的明细行、商品关联名称为空的行）：沿用上一行的键，作为自己的一行发送，上一行不被覆盖
    /// </summary>
    public class ContinuationRowTests
    {
        /// <summary>
        /// Matches the ConvertData signature of both SuiteBLL and RelationBLL so either can be
        /// passed to Sent; the ref arguments return the error text and the batches to send.
        /// </summary>
        private delegate DataTable Converter(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData);

        /// <summary>
        /// 转换一张表：每行都验证成功，返回发送的行
        /// </summary>
        private static IEnumerable<object[]> Sent(TableCfg cfg, int headerRow, Converter convert, string[] fields, params string[][] rows)
        {
            var param = new ImportParam { ZT = "zt", EShop = "shop", User = "u", LoginMark = "m" };
            var path = Sheets.Write(cfg.SheetName, headerRow, cfg.ColumnsData.Select(c => c.Source).ToArray(), rows);
            string err = string.Empty;
            List<ImportLigistModel> list = null;
            var shown = convert(param, cfg, XlsHelper.ReadExcel(path, cfg.SheetName, headerRow), ref err, ref list);

            Assert.Equal(string.Empty, err);
            Assert.All(shown.Rows.Cast<DataRow>(), r => Assert.Equal("验证成功", r["导入结果"]));
            // Single requires all rows to land in one ImportLigistModel, whose Orders table holds
            // the rows to send; values are compared as strings.
            return Assert.Single(list).Orders.Rows.Cast<DataRow>().Select(r => fields.Select(f => (object)r[f].ToString()).ToArray());
        }

        [Fact]
        public void ASuiteDetailRowIsItsOwnGoodsLine()
        {
            var bll = new SuiteBLL();
            // The second row leaves the suite code, name and the cells before G2 empty. It must be
            // sent as S100 家庭套餐 G2 1, taking the suite from the row above, while the first row
            // still sends G1 2.
            var sent = Sent(bll.GetTplCfg(new ImportParam()), 0, bll.ConvertData, new[] { "suitecode", "suitename", "goodscode", "qty" },
                new[] { "S100", "家庭套餐", "套", string.Empty, string.Empty, "G1", string.Empty, "2", "10" },
                new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "G2", string.Empty, "1", "5" });
            Assert.Equal(new[] { new object[] { "S100", "家庭套餐", "G1", "2" }, new object[] { "S100", "家庭套餐", "G2", "1" } }, sent);
        }

        [Fact]
        public void ARelationRowWithoutAGoodsNameKeepsTheNameAbove()
        {
            var bll = new RelationBLL();
            // Header row 1 here. The second row has no goods name, so it takes 组合商品A from the row
            // above and sends its own goods code G2 and qty 2.
            var sent = Sent(bll.GetTplCfg(new ImportParam()), 1, bll.ConvertData, new[] { "eshopgoodsname", "goodscode", "qty" },
                new[] { "组合商品A", "红", "MC1", string.Empty, "G1", string.Empty, "个", "1" },
                new[] { string.Empty, string.Empty, string.Empty, string.Empty, "G2", string.Empty, "个", "2" });
            Assert.Equal(new[] { new object[] { "组合商品A", "G1", "1" }, new object[] { "组合商品A", "G2", "2" } }, sent);
        }
    }
}
