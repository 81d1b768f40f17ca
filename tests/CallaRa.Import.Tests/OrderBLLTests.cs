/*
 * Drives the order import end to end against real .xls files built by Sheets.Write. Sheet rows go
 * through OrderBLL.GetTplCfg and ConvertData, which give ImportOrderModel lists plus a display
 * table whose 导入结果 column holds each row's verdict. Other tests save, list and reload a custom
 * column mapping through OrderBLL, and write then clear a result column through BaseBLL.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace CallaRa.Import.Tests
{
    public class OrderBLLTests
    {
        /// <summary>
        /// Order and Item return arrays aligned with these headers, so quantity is index 9 and unit
        /// price is index 10.
        /// </summary>
        public static readonly string[] Headers = { "网店订单编号", "买家账号", "省", "市", "区", "收货地址", "买家姓名", "买家手机", "网店商品名称", "数量", "单价" };

        public static string[] Order(string code, string province, string qty)
        {
            return new[] { code, "buyer", province, "成都市", "武侯区", "天府软件园", "张三", "13800000000", "商品A", qty, "3.5" };
        }

        /// <summary>
        /// Only goods, quantity and price are filled, and Sheets.Write creates no cells for the
        /// blanks, so the row has no order code of its own; the first test shows it counts as
        /// another detail of the order row above it.
        /// </summary>
        public static string[] Item(string goods, string qty, string price)
        {
            return new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, goods, qty, price };
        }

        /// <summary>
        /// Reads the sheet named by the template config, with its header at row 0, and runs
        /// ConvertData. err and list are reset first because ConvertData takes them by ref and
        /// reports through them.
        /// </summary>
        public static DataTable Convert(string path, out string err, out List<ImportOrderModel> list)
        {
            var param = new ImportParam { ZT = "zt", EShop = "shop", User = "u", LoginMark = "m", TplName = "系统默认", Path = path };
            var bll = new OrderBLL();
            var cfg = bll.GetTplCfg(param);
            err = string.Empty;
            list = null;
            return bll.ConvertData(param, cfg, XlsHelper.ReadExcel(path, cfg.SheetName, 0), ref err, ref list);
        }

        [Fact]
        public void GoodOrderWithTwoItemRowsBecomesOneOrder()
        {
            var path = Sheets.Write("订单字段明细", 0, Headers, Order("B001", "四川省", "2"), Item("商品B", "1", "10"));
            string err;
            List<ImportOrderModel> list;
            var shown = Convert(path, out err, out list);

            Assert.Equal(string.Empty, err);
            var orders = Assert.Single(list).Orders;
            var order = Assert.Single(orders.Rows.Cast<DataRow>());
            Assert.Equal("B001", order["eshopbillcode"]);
            // Traced: 2 × 3.5 from the order row plus 1 × 10 from the item row gives 7 + 10 = 17.
            Assert.Equal(17m, System.Convert.ToDecimal(order["billtotal"]));
            Assert.Equal(2, ((DataTable)order["details"]).Rows.Count);
            Assert.All(shown.Rows.Cast<DataRow>(), r => Assert.Equal("验证成功", r["导入结果"]));
        }

        [Fact]
        public void RowWithEmptyQtyIsRefusedAndNothingIsSent()
        {
            // The second row's empty quantity leaves its cell missing; one bad row blocks the
            // whole batch, yet the good row still reports success.
            var path = Sheets.Write("订单字段明细", 0, Headers, Order("B001", "四川省", "2"), Order("B002", "四川省", string.Empty));
            string err;
            List<ImportOrderModel> list;
            var shown = Convert(path, out err, out list);

            Assert.Equal("客户端验证未通过，导入失败。请修改错误数据后刷新重试！", err);
            Assert.Null(list);
            Assert.Equal("验证成功", shown.Rows[0]["导入结果"]);
            Assert.Contains("【数量】列：不能为空", shown.Rows[1]["导入结果"].ToString());
        }

        [Fact]
        public void CustomTemplateIsSavedListedAndLoaded()
        {
            var bll = new OrderBLL();
            // A new GUID as account key means GetCurrentTpl below returns only the template this
            // test saves.
            var zt = Guid.NewGuid().ToString("N");
            var tplPath = Sheets.Write("订单", 0, new[] { "单号", "账号", "件数", "备注" }, new[] { "B1", "a", "1", "x" });
            var fields = new List<string>();
            string err = string.Empty;
            var mapping = bll.ReadCustomTpl(tplPath, ref fields, ref err);
            Assert.Equal(new[] { string.Empty, "单号", "账号", "件数", "备注" }, fields);

            // Keys are SysFieldID values as text; every other mapping row gets null, which
            // LoadCustomTpl reads back as DBNull.
            var custom = new Dictionary<string, string> { { "1", "单号" }, { "2", "账号" }, { "15", "件数" } };
            foreach (DataRow row in mapping.Rows)
            {
                string name;
                row["CustomField"] = custom.TryGetValue(row["SysFieldID"].ToString(), out name) ? name : null;
            }
            // SaveCustomTpl returns null on success and a message string on refusal.
            Assert.Null(bll.SaveCustomTpl(mapping, fields, zt, "我的模板"));

            var tpl = Assert.Single(bll.GetCurrentTpl(zt, false, true));
            Assert.Equal("我的模板", tpl.TplName);
            var loadedFields = new List<string>();
            var loaded = bll.LoadCustomTpl(tpl.TplPath, ref loadedFields, ref err);
            Assert.Equal(fields, loadedFields);
            Assert.Equal("件数", loaded.Select("SysFieldID = '15'")[0]["CustomField"]);
            Assert.Equal(DBNull.Value, loaded.Select("SysFieldID = '3'")[0]["CustomField"]);
            Directory.Delete(Path.GetDirectoryName(tpl.TplPath), true);
        }

        [Fact]
        public void SavingWithoutARequiredFieldIsRefused()
        {
            var bll = new OrderBLL();
            var fields = new List<string>();
            string err = string.Empty;
            var mapping = bll.ReadCustomTpl(Sheets.Write("订单", 0, new[] { "单号" }, new[] { "B1" }), ref fields, ref err);
            // Only SysFieldID 1 is mapped, so another required field stays without a custom column
            // and the save is refused.
            mapping.Select("SysFieldID = '1'")[0]["CustomField"] = "单号";
            Assert.Equal("必填字段必须选择对应的自定义字段", bll.SaveCustomTpl(mapping, fields, "zt", "缺字段"));
        }

        [Fact]
        public void ResultsAreWrittenIntoTheSheetAndCleared()
        {
            var path = Sheets.Write("订单字段明细", 0, Headers, Order("B001", "四川省", "2"), Order("B002", "四川省", "1"));
            var results = new DataTable();
            results.Columns.Add("导入结果");
            results.Rows.Add("导入成功");
            results.Rows.Add("导入失败：订单已存在");
            var baseBLL = new BaseBLL();

            // ExportResult writes one result per data row, in order, as a new last column;
            // ClearImportResult then removes it so the headers match the original array exactly.
            Assert.Null(baseBLL.ExportResult(path, results, QqdImportMethod.ERP_Order_Import));
            var read = XlsHelper.ReadExcel(path, "订单字段明细", 0);
            Assert.Equal("导入结果", read.Columns[read.Columns.Count - 1].ColumnName);
            Assert.Equal(new object[] { "导入成功", "导入失败：订单已存在" }, read.Rows.Cast<DataRow>().Select(r => r["导入结果"]));

            Assert.Null(baseBLL.ClearImportResult(path, QqdImportMethod.ERP_Order_Import));
            read = XlsHelper.ReadExcel(path, "订单字段明细", 0);
            Assert.False(read.Columns.Contains("导入结果"));
            Assert.Equal(Headers, read.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }
    }
}
