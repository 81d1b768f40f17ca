/*
 * Checks that LogisticCostBLL.ConvertData rejects the whole sheet when one row misses a required
 * cell. The error text is set, list stays null so nothing is sent, and each row still shows its
 * own validation result.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Utils;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    public class LogisticCostBLLTests
    {
        [Fact]
        public void RowWithEmptyRequiredCellIsRefusedAndNothingIsSent()
        {
            var param = new ImportParam { ZT = "zt", EShop = "shop", User = "u", LoginMark = "m" };
            var bll = new LogisticCostBLL();
            var cfg = bll.GetTplCfg(param);
            var path = Sheets.Write(cfg.SheetName, 0, cfg.ColumnsData.Select(c => c.Source).ToArray(),
                new[] { "顺丰速运", "SF1001", "1.5", "12", "2024-05-01" },
                new[] { "圆通速递", "YT3003", string.Empty, "6", "2024-05-03" });
            string err = string.Empty;
            List<ImportLigistModel> list = null;
            // The second row leaves the third column empty. Its result names that column 重量 and
            // says it cannot be empty, while the first row passes.
            var shown = bll.ConvertData(param, cfg, XlsHelper.ReadExcel(path, cfg.SheetName, 0), ref err, ref list);

            Assert.Equal("客户端验证未通过，导入失败。请修改错误数据后刷新重试！", err);
            Assert.Null(list);
            Assert.Equal("验证成功", shown.Rows[0]["导入结果"]);
            Assert.Equal("验证失败:【重量】列：不能为空；", shown.Rows[1]["导入结果"]);
        }
    }
}
