/*
 * Runs each import end to end against the ErpServer of ErpStubFixture. A BLL or plug-in converts a
 * sheet written by Sheets.Write, and ImportUtils.DoPost sends each batch to the server's port.
 * GetResultShow or GetResult then puts the server's answers into the 导入结果 column. Random tokens
 * keep rows apart from those other tests stored on the shared server: the first import of a value
 * succeeds and a repeat is refused. ImportControl is driven through reflection on its private
 * fields and handlers, with message boxes answered by Boxes.Answer.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 每个导入：BLL转换、发送到ERP替身、显示每行的导入结果（一行成功，一行被替身拒绝）
    /// </summary>
    [Collection("ErpStub")]
    public class ImportJobTests
    {
        private readonly int port;

        public ImportJobTests(ErpStubFixture stub)
        {
            port = stub.Port;
        }

        /// <summary>
        /// Every import uses template 系统默认 and the fixture's port.
        /// </summary>
        private ImportParam Param(string path)
        {
            return new ImportParam { ZT = "zt", EShop = "shop", User = "u", LoginMark = "m", TplName = "系统默认", Path = path, Port = port };
        }

        /// <summary>
        /// Five hex characters of a new Guid, so codes do not clash with those stored by earlier
        /// tests or runs on the same server.
        /// </summary>
        private static string Token()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 5);
        }

        /// <summary>
        /// Reads the 导入结果 column of a shown table as strings, in row order.
        /// </summary>
        private static string[] Results(DataTable shown)
        {
            return shown.Rows.Cast<DataRow>().Select(r => r["导入结果"].ToString()).ToArray();
        }

        /// <summary>
        /// 发送订单并显示结果，同 ImportControl.BatchSendDataToCallaRa 与 DoEnd
        /// </summary>
        private DataTable PostOrders(ImportParam param, TableCfg cfg, DataTable sheet, bool isForce)
        {
            string err = string.Empty;
            List<ImportOrderModel> list = null;
            // ConvertData fills list with the batches to send; err must be empty before anything
            // is posted.
            new OrderBLL().ConvertData(param, cfg, sheet, ref err, ref list);
            Assert.Equal(string.Empty, err);
            var result = new BillResult { Orders = new List<BillImportInfo>() };
            foreach (var item in list)
            {
                // Each batch is posted on its own and its answers appended, so the merged result
                // lists answers in sending order; IsError stays true once any batch reports an
                // error.
                var itemResult = ImportUtils.DoPost<BillResult>(JsonConvert.SerializeObject(item), QqdImportMethod.ERP_Order_Import, port, isForce ? 1 : 0);
                // A batch answer without Orders adds nothing instead of throwing.
                result.Orders.AddRange(itemResult.Orders ?? new List<BillImportInfo>());
                result.IsError |= itemResult.IsError;
            }
            // GetResultShow maps the merged answers back onto the sheet's rows, giving the table
            // shown to the user.
            return new OrderBLL().GetResultShow(cfg, sheet, result);
        }

        private string ImportOneOrder()
        {
            // Stores one order with a valid address and returns its code, so a test can refer to
            // an order the server already holds.
            string code = "L" + Token();
            var path = Sheets.Write("订单字段明细", 0, OrderBLLTests.Headers, OrderBLLTests.Order(code, "四川省", "1"));
            var param = Param(path);
            var cfg = new OrderBLL().GetTplCfg(param);
            Assert.Equal("导入成功", Results(PostOrders(param, cfg, XlsHelper.ReadExcel(path, cfg.SheetName, 0), false))[0]);
            return code;
        }

        [Fact]
        public void OrdersAreImportedAndForceImportTakesTheAddressRefusal()
        {
            // good has a province; noAddress has an empty province, which the server refuses
            // unless the import is forced.
            string good = "A" + Token(), noAddress = "B" + Token();
            var path = Sheets.Write("订单字段明细", 0, OrderBLLTests.Headers,
                OrderBLLTests.Order(good, "四川省", "2"), OrderBLLTests.Item("商品B", "1", "10"), OrderBLLTests.Order(noAddress, string.Empty, "1"));
            var param = Param(path);
            var cfg = new OrderBLL().GetTplCfg(param);
            var sheet = XlsHelper.ReadExcel(path, cfg.SheetName, 0);

            var shown = PostOrders(param, cfg, sheet, false);
            // The item row shares its order's result, so the three rows show two successes and
            // then the address refusal.
            Assert.Equal(new[] { "导入成功", "导入成功", "导入失败：地址信息异常" }, Results(shown));

            // 强制导入：同 ImportControl.BtnForce_Click，只发送未成功的行
            var retry = shown.Copy();
            // TempIndex records each row's position in shown, so a forced result can be traced
            // back to its original row.
            retry.Columns.Add("TempIndex", typeof(int));
            // Walking backwards lets RemoveAt drop succeeded rows without shifting rows not yet
            // visited. TempIndex is set before any removal, so the surviving row keeps its
            // original index, here 2.
            for (var i = retry.Rows.Count - 1; i >= 0; i--)
            {
                retry.Rows[i]["TempIndex"] = i;
                if (retry.Rows[i]["导入结果"].ToString().Contains("导入成功"))
                {
                    retry.Rows.RemoveAt(i);
                }
            }
            // The result column is dropped so the retry table has the same columns as the input
            // ConvertData first read.
            retry.Columns.Remove("导入结果");
            // isForce posts with flag 1, under which the server accepts the order without an
            // address.
            var forced = PostOrders(param, cfg, retry, true);
            Assert.Equal(new[] { "导入成功" }, Results(forced));
            Assert.Equal(2, forced.Rows[0]["TempIndex"]);

            // Forcing the same row again is refused as a duplicate, because the first forced post
            // stored it.
            Assert.Equal(new[] { "导入失败：订单已存在" }, Results(PostOrders(param, cfg, retry, true)));
        }

        /// <summary>
        /// 强制导入发送期间关闭窗口被拒绝，发送结束后结果显示在窗口中（同 BtnForce_Click 与 ImportControl_FormClosing）
        /// </summary>
        [Fact]
        public void ClosingIsRefusedWhileAForcedImportPosts()
        {
            // A single order with no province: the unforced post leaves it failed, so the grid
            // holds a row not yet imported for BtnForce_Click to resend.
            var path = Sheets.Write("订单字段明细", 0, OrderBLLTests.Headers, OrderBLLTests.Order("F" + Token(), string.Empty, "1"));
            var param = Param(path);
            var cfg = new OrderBLL().GetTplCfg(param);
            var shown = PostOrders(param, cfg, XlsHelper.ReadExcel(path, cfg.SheetName, 0), false);
            using (var control = new ImportControl())
            {
                // 发送线程结束时用 BeginInvoke 回到窗口，窗口句柄须已创建
                var handle = control.Handle;
                // Sets the fields the handlers read directly, giving them the file and template to
                // resend.
                Set(control, "currentParam", param);
                Set(control, "currentTpl", cfg);
                var grid = (DataGridView)Get(control, "GridImport");
                grid.DataSource = shown;
                // Cancel starts false; the closing handler must set it to true while the post is
                // running.
                var closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                Boxes.Answer(DialogResult.Yes, () =>
                {
                    Click(control, "BtnForce_Click", EventArgs.Empty);
                    // Called right after the click, while the post is still under way, which is
                    // when closing must be refused.
                    Click(control, "ImportControl_FormClosing", closing);
                    // DoEvents pumps messages so the sending thread's BeginInvoke can run and
                    // update the grid. The loop gives up after ten seconds, so a failed import
                    // fails the assertions instead of hanging.
                    var deadline = DateTime.Now.AddSeconds(10);
                    while (((DataTable)grid.DataSource).Rows[0]["导入结果"].ToString() != "导入成功" && DateTime.Now < deadline)
                    {
                        Application.DoEvents();
                    }
                });

                Assert.True(closing.Cancel);
                Assert.Equal("导入成功", ((DataTable)grid.DataSource).Rows[0]["导入结果"]);
                // isImporting is cleared once the result has been shown.
                Assert.False((bool)Get(control, "isImporting"));
            }
        }

        /// <summary>
        /// 刷新并重新导入时文件已不匹配模版：提示错误，窗口可以关闭（同 BtnFresh_Click）
        /// </summary>
        [Fact]
        public void ARefreshThatFailsLeavesTheFormClosable()
        {
            using (var control = new ImportControl())
            {
                // The sheet's only column is 其他, so it no longer matches the order template and
                // the refresh fails.
                Set(control, "currentParam", Param(Sheets.Write("订单字段明细", 0, new[] { "其他" }, new[] { "x" })));
                // Two message boxes are answered Yes during the refresh, and isImporting must end
                // false so the form can still be closed.
                Assert.Equal(2, Boxes.Answer(DialogResult.Yes, () => Click(control, "BtnFresh_Click", EventArgs.Empty)));
                Assert.False((bool)Get(control, "isImporting"));
            }
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null, and the
        /// call then throws NullReferenceException.
        /// </summary>
        private static object Get(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        private static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static void Click(object target, string handler, EventArgs e)
        {
            // Invokes a private handler with a null sender and the given event arguments, as the
            // form would on a click or close.
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, e });
        }

        [Fact]
        public void LogisticsAreKeptOnStoredOrders()
        {
            // The first row refers to an order just stored; the second uses a random code the
            // server has never seen.
            string stored = ImportOneOrder();
            var path = Sheets.Write("物流信息明细", 0, new[] { "网店订单编号", "全渠道订单编号", "物流公司", "物流单号" },
                new[] { stored, string.Empty, "顺丰", "SF1" }, new[] { "X" + Token(), string.Empty, "顺丰", "SF2" });
            var param = Param(path);
            var bll = new LogisticsBLL();
            var cfg = bll.GetTplCfg(param);
            var sheet = XlsHelper.ReadExcel(path, cfg.SheetName, 0);
            string err = string.Empty;
            List<ImportLigistModel> list = null;
            bll.ConvertData(param, cfg, sheet, ref err, ref list);
            Assert.Equal(string.Empty, err);

            var result = ImportUtils.DoPost<BillResult>(JsonConvert.SerializeObject(list.Single()), QqdImportMethod.ERP_Logistics_Import, port, 0);
            // OrderBLL.GetResultShow also lays out the logistics answers: success for the stored
            // order and 订单不存在 for the unknown one.
            Assert.Equal(new[] { "导入成功", "导入失败：订单不存在" }, Results(new OrderBLL().GetResultShow(cfg, sheet, result)));
        }

        /// <summary>
        /// 分批导入（同 ImportControl.RelationSendDataToCallaRa 与 DoRelationEnd）：同一行导入两次，第二次被拒绝
        /// </summary>
        [Theory]
        [InlineData(QqdImportMethod.ERP_Relation_Import)]
        [InlineData(QqdImportMethod.ERP_Goods_Import)]
        [InlineData(QqdImportMethod.ERP_Suite_Import)]
        [InlineData(QqdImportMethod.ERP_LogisticCost_Import)]
        [InlineData(QqdImportMethod.ERP_Store_Import)]
        [InlineData(QqdImportMethod.ERP_ConverSetRelation_Import)]
        [InlineData(QqdImportMethod.OMS_EShopGoods_Import)]
        public void BatchImportRefusesARowAlreadyStored(QqdImportMethod method)
        {
            // No path yet: the template config is needed first to know which headers to write.
            var param = Param(null);
            TableCfg cfg;
            int headerRow;
            // Each method has its own BLL and header row; the config for
            // ERP_ConverSetRelation_Import and OMS_EShopGoods_Import comes from TableCfg() instead
            // of GetTplCfg.
            switch (method)
            {
                case QqdImportMethod.ERP_Relation_Import: cfg = new RelationBLL().GetTplCfg(param); headerRow = 1; break;
                case QqdImportMethod.ERP_Goods_Import: cfg = new GoodsBLL().GetTplCfg(param); headerRow = 1; break;
                case QqdImportMethod.ERP_Suite_Import: cfg = new SuiteBLL().GetTplCfg(param); headerRow = 0; break;
                case QqdImportMethod.ERP_LogisticCost_Import: cfg = new LogisticCostBLL().GetTplCfg(param); headerRow = 0; break;
                case QqdImportMethod.ERP_Store_Import: cfg = new StoreBLL().GetTplCfg(param); headerRow = 0; break;
                case QqdImportMethod.ERP_ConverSetRelation_Import: cfg = new StoreRelationBLL().TableCfg(); headerRow = 1; break;
                // default covers OMS_EShopGoods_Import, the only InlineData value not handled
                // above.
                default: cfg = new EShopGoodsBLL().TableCfg(); headerRow = 1; break;
            }
            var headers = cfg.ColumnsData.Select(c => c.Source).ToArray();
            // One row of valid values built from the column types, with a fresh token so the first
            // post is not a duplicate.
            param.Path = Sheets.Write(cfg.SheetName, headerRow, headers, RowFor(cfg, Token()));
            var sheet = XlsHelper.ReadExcel(param.Path, cfg.SheetName, headerRow);

            string err = string.Empty;
            IEnumerable<ImportLigistModel> list;
            // These two BLLs fill List<ImportStoreRelationModel> and the rest fill
            // List<ImportLigistModel>. Both are handled as IEnumerable<ImportLigistModel>, which
            // compiles only because ImportStoreRelationModel is assignable to ImportLigistModel.
            switch (method)
            {
                case QqdImportMethod.ERP_ConverSetRelation_Import:
                case QqdImportMethod.OMS_EShopGoods_Import:
                    List<ImportStoreRelationModel> withShop = null;
                    if (method == QqdImportMethod.OMS_EShopGoods_Import) new EShopGoodsBLL().ConvertData(param, cfg, sheet, ref err, ref withShop);
                    else new StoreRelationBLL().ConvertData(param, cfg, sheet, ref err, ref withShop);
                    list = withShop;
                    break;
                default:
                    List<ImportLigistModel> rows = null;
                    if (method == QqdImportMethod.ERP_Relation_Import) new RelationBLL().ConvertData(param, cfg, sheet, ref err, ref rows);
                    else if (method == QqdImportMethod.ERP_Goods_Import) new GoodsBLL().ConvertData(param, cfg, sheet, ref err, ref rows);
                    else if (method == QqdImportMethod.ERP_Suite_Import) new SuiteBLL().ConvertData(param, cfg, sheet, ref err, ref rows);
                    else if (method == QqdImportMethod.ERP_LogisticCost_Import) new LogisticCostBLL().ConvertData(param, cfg, sheet, ref err, ref rows);
                    else new StoreBLL().ConvertData(param, cfg, sheet, ref err, ref rows);
                    list = rows;
                    break;
            }
            Assert.Equal(string.Empty, err);

            // The same batches are posted twice: the first pass must store the row, and the second
            // must be refused as already stored.
            foreach (var expected in new[] { "导入成功", "导入失败：数据已存在" })
            {
                var result = new RelationResult { Orders = new List<RelationImportInfo>() };
                int i = 0;
                foreach (var item in list)
                {
                    // SepIndex numbers the batches 0, 1, … in sending order, restarting on each
                    // pass.
                    item.SepIndex = i++;
                    var itemResult = ImportUtils.DoPost<RelationResult>(JsonConvert.SerializeObject(item), method, port, 0);
                    result.Orders.AddRange(itemResult.Orders ?? new List<RelationImportInfo>());
                    result.IsError |= itemResult.IsError;
                }
                // RelationBLL.GetResultShow lays out the merged answers for every method here;
                // there is one result for the one row.
                Assert.Equal(new[] { expected }, Results(new RelationBLL().GetResultShow(cfg, sheet, result)));
            }
        }

        /// <summary>
        /// 插件导入（同 ImportControl.GetResponse 与 SendData）：两行相同，第二行被拒绝
        /// </summary>
        [Theory]
        [MemberData(nameof(BusinessManagerTests.PlugIns), MemberType = typeof(BusinessManagerTests))]
        public void PlugInImportRefusesAnItemAlreadyStored(ApiName api)
        {
            // Resolves the plug-in by ApiName and writes two identical rows, using its
            // DataBeginRow as the header row index.
            var bus = BusinessManager.CreateInstance<IBusiness>(api);
            var cfg = bus.TableCfg;
            var row = RowFor(cfg, Token());
            var path = Sheets.Write(cfg.SheetName, cfg.DataBeginRow, cfg.ColumnsData.Select(c => c.Source).ToArray(), row, row);
            // GetParam takes the parameters as JSON and must return non-null; it is called before
            // ConvertTo reads the sheet.
            Assert.NotNull(bus.GetParam(JsonConvert.SerializeObject(Param(path))));
            var sheet = XlsHelper.ReadExcel(path, cfg.SheetName, cfg.DataBeginRow);

            string err = string.Empty;
            List<ImportResult> list = null;
            // ConvertTo puts both rows into a single batch, which Single below requires.
            bus.ConvertTo(sheet, ref err, ref list);
            Assert.Equal(string.Empty, err);

            QqdImportMethod method;
            // The ApiName's caption names its QqdImportMethod, the pairing EnumPairTests checks.
            Enum.TryParse(EnumDescription.GetFieldCaption(api), out method);
            var result = ImportUtils.DoPost<ResultBase>(JsonConvert.SerializeObject(list.Single()), method, port, 0);
            // Both rows are sent in one post: the first is stored and the second, identical to it,
            // is refused.
            Assert.Equal(new[] { "导入成功", "导入失败：数据已存在" }, Results(bus.GetResult(sheet, result)));
        }

        /// <summary>
        /// 按列配置生成一行有效数据：数值列为1，其余为文本
        /// </summary>
        private static string[] RowFor(TableCfg cfg, string token)
        {
            // DataType.None and String columns get the token, and every other type gets 1, so
            // typed columns pass validation.
            return cfg.ColumnsData.Select(c => c.DataType == DataType.None || c.DataType == DataType.String ? token : "1").ToArray();
        }
    }
}
