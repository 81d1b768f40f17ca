/*
 * Integration tests for BatchExportBLL.Export against the ErpServer that ErpStubFixture starts on
 * a free local port. The first test posts an order through ImportUtils.DoPost so the server holds
 * a known row. It then exports a report whose detailDataUrl points at the server's PageData path
 * and checks the .xls file the callback reports. The second test gives an empty report name,
 * answers the message box through Boxes.Answer, and checks that the export stops without reporting
 * anything.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// Shares the single ErpStubFixture with the other tests of the ErpStub collection; xunit runs
    /// the tests of one collection one after another, not in parallel.
    /// </summary>
    [Collection("ErpStub")]
    public class BatchExportTests
    {
        private readonly int port;

        public BatchExportTests(ErpStubFixture stub)
        {
            port = stub.Port;
        }

        /// <summary>
        /// 分页取回替身中的订单，写入导出的.xls：第0行标题，第1行表头，其下为数据
        /// </summary>
        [Fact]
        public void PagesAreWrittenIntoTheExportFile()
        {
            // A fresh eight-character code keeps this order apart from rows other tests left on
            // the shared server, so the Contains check below finds this one.
            string code = "E" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var orders = new DataTable();
            orders.Columns.Add("eshopbillcode");
            orders.Columns.Add("province");
            orders.Columns.Add("city");
            orders.Rows.Add(code, "四川省", "成都市");
            // The last argument is the flag ImportJobTests passes as 1 for a forced import; 0 here
            // means an ordinary import.
            var posted = ImportUtils.DoPost<BillResult>(JsonConvert.SerializeObject(new ImportOrderModel { ZT = "zt", Orders = orders }), QqdImportMethod.ERP_Order_Import, port, 0);
            Assert.False(posted.IsError);

            // The captions of detailFields become the header row and their order becomes the
            // column order, as the assertions below check.
            var postData = JsonConvert.SerializeObject(new
            {
                getPageParam = new { queryParams = new Dictionary<string, object>() },
                reportName = "订单",
                rowCount = 1,
                detailFields = new[] { new { dataField = "行号", caption = "行号" }, new { dataField = "eshopbillcode", caption = "网店订单编号" }, new { dataField = "city", caption = "市" } },
                cookie = "sid=1",
                detailDataUrl = string.Format("http://127.0.0.1:{0}/PageData", port),
                detailData = new { }
            });
            List<string> files = null;
            // The callback may be called more than once. list ?? files keeps the last non-null
            // file list, so a later call with a null list does not erase it.
            new BatchExportBLL().Export(postData, (process, list) => files = list ?? files);

            var file = Assert.Single(files);
            Assert.EndsWith(".xls", file);
            ISheet sheet;
            using (var fs = File.OpenRead(file))
            {
                sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
            }
            Assert.Equal("订单", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal(new[] { "行号", "网店订单编号", "市" }, sheet.GetRow(1).Cells.Select(c => c.StringCellValue));
            // Range(2, LastRowNum - 1) gives every row from 2 through LastRowNum; for example,
            // LastRowNum 4 gives rows 2, 3 and 4.
            var rows = Enumerable.Range(2, sheet.LastRowNum - 1).Select(i => sheet.GetRow(i)).ToList();
            Assert.Contains(rows, r => r.GetCell(1).StringCellValue == code && r.GetCell(2).StringCellValue == "成都市");
            // The 行号 column is numbered from 1 on the first data row.
            Assert.Equal("1", rows[0].GetCell(0).StringCellValue);
            // The export writes a real file to disk, so the test deletes it.
            File.Delete(file);
        }

        /// <summary>
        /// 一页写入失败（缺表格名称）：提示一次后导出停止，不报告进度与文件
        /// </summary>
        [Fact]
        public void AFailedPageStopsTheExport()
        {
            var postData = JsonConvert.SerializeObject(new
            {
                getPageParam = new { queryParams = new Dictionary<string, object>() },
                reportName = string.Empty,
                rowCount = 1000,
                detailFields = new[] { new { dataField = "eshopbillcode", caption = "网店订单编号" } },
                cookie = "sid=1",
                detailDataUrl = string.Format("http://127.0.0.1:{0}/PageData", port),
                detailData = new { }
            });
            var bll = new BatchExportBLL();
            int updates = 0;
            // Boxes.Answer counts the modal windows it closes with OK; a count of 1 means the
            // failure was reported exactly once.
            Assert.Equal(1, Boxes.Answer(System.Windows.Forms.DialogResult.OK, () => bll.Export(postData, (process, list) => updates++)));
            Assert.Equal(0, updates);
            // The failed export must not leave the BLL marked as running.
            Assert.False(bll.IsExecuting);
        }
    }
}
