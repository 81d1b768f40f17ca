/*
 * Exports a paged report into one or more .xls files under the application's Temp folder, and can
 * zip a list of those files to a path the user picks. BatchExport opens a modal ExportControl with
 * the posted JSON. Export parses that JSON, posts one query per 500-row page to DetailDataUrl,
 * turns each returned row array into a field-keyed dictionary and passes the page to HandleExport.
 * On the first page CreateFile makes one file per 50000 rows, each with a title row and a header
 * row whose cell comments carry the DataField names; AppendFile then writes each page under that
 * header in the file that Next selects. The model is shared state across these calls: Next can
 * move model.TempFilePath to the next path in SplitTempFilePath, and IsExecuting turning false
 * stops the page loop.
 */
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;
using CallaRa.Import.Model;
using CallaRa.Import.Model.BatchExport;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Diagnostics;
using System.Text;

namespace CallaRa.Import.BLL
{
    public class BatchExportBLL
    {
        private const int maxRowNum    = 50000 - 2; //每个excel表格最大支持50000-2行数据（第1行和第2行不计算在内）
        private const int maxColumnNum = 256;       //每个excel表格最大支持256列数据
        private const int defaultPageSize = 500;    //导出时每页获取的数据量，默认500
        private const string sheetName    = "导出数据";

        /// <summary>
        /// Static, so it is shared by every instance: a dialog still open from any instance makes
        /// BatchExport refuse to start another.
        /// </summary>
        private static ExportControl control;
        /// <summary>
        /// Last percentage computed by HandleExport, floored to a whole number.
        /// </summary>
        private int process;
        private Action showControl;

        /// <summary>
        /// Set true for the whole modal dialog in BatchExport and for the page loop in Export; the
        /// failure paths in HandleExport and Export set it false, and Export checks it after every
        /// page to stop.
        /// </summary>
        public bool IsExecuting { set; get; }

        /// <summary>
        /// 异步导出——最外层调用
        /// </summary>
        /// <param name="postData"></param>
        /// <returns></returns>
        public string BatchExport(string postData)
        {
            // While the shared dialog is visible, an error JSON is returned instead of opening a
            // second window.
            if (control?.Visible ?? false)
            {
                return ConvertUtils.ToJson(ResultData.Error<BatchExportResult>("正在导出，请稍候..."));
            }

            // The delegate runs synchronously below: ShowDialog blocks until the dialog closes, so
            // the success JSON is returned only after the export window is gone, and IsExecuting
            // stays true for that whole time.
            showControl = new Action(delegate
            {
                IsExecuting = true;
                control = new ExportControl(postData);
                control.ShowDialog();
                control.Hide();
                control.Dispose();
                IsExecuting = false;
            });

            showControl();
            return ConvertUtils.ToJson(ResultData.Success<BatchExportResult>());
        }

        private void HandleExport(BatchExportModel model, Action<int, List<string>> doUpdateValue)
        {
            // Names the file by the current time down to milliseconds; it is used only when the
            // model carries no TempFilePath yet.
            string tempFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xls");
            var result = new BatchExportResult();

            // A null model leaves without calling doUpdateValue, so no progress is reported for
            // it.
            if (model == null)
            {
                IsExecuting = false;
                result = ResultData.Error<BatchExportResult>("参数解析错误！");
                return;
            }

            try
            {
                //优化内存占用，分批添加数据
                model.TempFilePath = model.TempFilePath ?? tempFilePath;

                // Check throws when ReportName is empty; the catch below turns that into a message
                // box and stops the export.
                Check(model);

                //先创建文件
                if (model.IsBegin || !File.Exists(model.TempFilePath))
                {
                    // In Export's first pass TempFilePath was null and now names a file that does
                    // not exist yet, so the files are created; later pages find the file and go
                    // straight to AppendFile.
                    CreateFile(model);
                }

                //再逐步添加数据
                AppendFile(model);

                result = ResultData.Success<BatchExportResult>();
                result.PageNo = model.PageNo;
                result.PageSize = model.PageSize;
                // Paths are URL-encoded here and URL-decoded again by Deserialize, so they
                // round-trip through posted JSON.
                result.TempFilePath = HttpUtility.UrlEncode(model.TempFilePath);
                result.SplitTempFilePath = model.SplitTempFilePath;
                if (result.SplitTempFilePath?.Any() ?? false)
                {
                    result.SplitTempFilePath = result.SplitTempFilePath.Select(x => HttpUtility.UrlEncode(x)).ToList();
                }
            }
            catch(Exception ex)
            {
                IsExecuting = false;
                result.CustomData = "导出失败，请稍后重试！";

                MessageBox.Show("导出失败，请稍后重试！", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                LogUtils.WriteLog(ex);
                // No progress or file list is reported for a failed page, and Export stops when it
                // sees IsExecuting false.
                return;
            }

            // This is the number of rows written so far, e.g. PageNo 3 with PageSize 500 gives
            // 1500, or 1120 on the last page with 120 items. RowCount 0 creates no file, so its page
            // has already failed above; the check only keeps the percentage from dividing by zero.
            var currCount = model.IsEnd ? (model.PageNo - 1) * model.PageSize + model.DetailData.ItemList.Count : model.PageNo * model.PageSize;
            // For example, 500 rows of RowCount 1200 gives 41.66, floored to 41; the last page
            // gives exactly 100.
            process = model.RowCount > 0 ? (int)Math.Floor((decimal)currCount / (decimal)model.RowCount * 100) : 100;
            // The file list is passed only with the last page and null before it, so a non-null
            // list marks the end of the export.
            doUpdateValue(process, model.IsEnd ? model.SplitTempFilePath : null);
        }

        /// <summary>
        /// 去除日期标记
        /// </summary>
        /// <returns></returns>
        private string HoverTreeClearMark(string input)
        {
            // Rewrites markers such as new Date(1000) to the bare number 1000, in any letter case
            // and with spaces allowed before the digits, so the time-field conversion in Export
            // can parse the value as a plain number.
            input = Regex.Replace(input, @"new Date\(\s*(\d+)\)", "$1", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            return input;
        }

        /// <summary>
        /// 同步导出
        /// </summary>
        /// <param name="postData"></param>
        /// <param name="doUpdateValue"></param>
        public void Export(string postData, Action<int, List<string>> doUpdateValue)
        {
            IsExecuting = true;
            string tempFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xls");
            // Deserialize forces PageNo 1 and PageSize 500, and returns null on any bad input
            // after showing its own message.
            BatchExportModel model = Deserialize(postData);
            BatchExportResult result = new BatchExportResult();

            if (model == null || model.GetPageParam == null)
            {
                IsExecuting = false;
                result = ResultData.Error<BatchExportResult>("参数解析错误！");
                return;
            }

            do
            {
                //获取当前页面数据
                model.GetPageParam.QueryParams["PageNo"] = model.PageNo;
                model.GetPageParam.QueryParams["PageSize"] = model.PageSize;
                model.GetPageParam.QueryParams["IsExport"] = true;//指定为导出
                // First and Count state the same page as an offset and length: PageNo 3 with
                // PageSize 500 gives First 1000 and Count 500, while QueryParams carries it again
                // by name.
                model.GetPageParam.First = (model.PageNo - 1) * model.PageSize;
                model.GetPageParam.Count = model.PageSize;

                LogUtils.WriteLog("请求导出数据接口，每页：{0}条", model.PageSize);
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var json = ImportUtils.Post(model.DetailDataUrl, model.Cookie, ConvertUtils.ToJson(model.GetPageParam));
                stopwatch.Stop();
                LogUtils.WriteLog("请求导出数据接口，耗时：{0}", stopwatch.Elapsed);

                // An empty string from Post is taken to mean the page has expired: the user is
                // told, and the loop ends with IsExecuting false without calling doUpdateValue.
                if (json == string.Empty)
                {
                    IsExecuting = false;
                    MessageBox.Show("当前页面已失效，请关闭窗口后重试！", "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                json = HoverTreeClearMark(json);
                GetPageData itemData = JsonConvert.DeserializeObject<GetPageData>(json);

                List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
                var i = 0;
                // Rows arrive as positional arrays; Fields gives the name for each position, so
                // item[j] belongs to Fields[j].
                foreach (var item in itemData.ItemList.Rows)
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    var j = 0;
                    foreach (var field in itemData.ItemList.Fields)
                    {
                        dict[field] = item[j];

                        //时间
                        if ((new string[] { "AllocatePrintDate",
                                            "LogisticsPrintDate", 
                                            "SendPrintDate", 
                                            "ECreateTime", 
                                            "PayTime", 
                                            "CreateTime", 
                                            "DeliveryTime2",
                                            "SignTime", 
                                            "DeliveryTime", 
                                            "ArrivalTime", 
                                            "SendDate", 
                                            "WeightDate", 
                                            "PromiseCollectTime", 
                                            "PromiseSignTime", 
                                            "InspectionDate", 
                                            "PickDate",
                                            "FAuditDate",
                                            "AuditDate",
                            }).Contains(field)
                            && item[j] != null
                            && !item[j].Equals(""))
                        {
                            // The value is epoch milliseconds added to the Unix epoch converted to
                            // local time, so 86400000 gives one day after it. A value that is not
                            // a whole number makes long.Parse throw, and Export does not catch
                            // that.
                            var time = long.Parse(item[j].ToString());
                            dict[field] = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(time);
                        }

                        //布尔
                        if (item[j] != null)
                        {
                            // Runs after the time check and for every field, so a text value of
                            // true or false in any letter case becomes √ or ×; AppendFile maps
                            // these marks back to 1 and 0 when a field has ItemData.
                            if (item[j].ToString().ToLower().Equals("false") || item[j].ToString().ToLower().Equals("true"))
                            {
                                dict[field] = Convert.ToBoolean(item[j].ToString()) ? "√" : "×";
                            }
                        }

                        j++;
                    }
                    dataList.Add(dict);
                    i++;
                }

                // The converted rows replace DetailData.ItemList, which HandleExport, Next and
                // AppendFile then read to count and write this page.
                model.DetailData.ItemList = dataList;

                HandleExport(model, doUpdateValue);
                // HandleExport clears IsExecuting on failure, so the loop ends without requesting
                // more pages.
                if (!IsExecuting)
                {
                    return;
                }
                // With RowCount 1200 and PageSize 500, pages 1 to 3 run; after page 3 PageNo is 4
                // and 1500 is not below 1200. RowCount 0 still runs page 1, since the test comes
                // after the body.
                model.PageNo++;
            }
            while ((model.PageNo - 1) * model.PageSize < model.RowCount);
            IsExecuting = false;
        }

        internal void SaveFile(List<string> tempFiles)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = "请选择文件保存位置";
            sfd.Filter = "Zip文件|*.zip";
            sfd.DefaultExt = ".zip";
            sfd.FileName = DateTime.Now.ToString("yyyy_MM_dd-HH_mm_ss") ?? "";
            // Cancelling does nothing; on OK the files are zipped, the zip is copied over the
            // chosen path and opened with its default program. Any failure is logged and rethrown
            // wrapped with a user-facing message.
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string localFilePath = sfd.FileName;
                try
                {
                    //避免进程正在运行，通过文件副本打开的方式
                    File.Copy(FileUtils.ZipFiles(tempFiles.ToArray()), localFilePath, true);
                    System.Diagnostics.Process.Start(localFilePath);
                }
                catch (Exception ex)
                {
                    LogUtils.WriteLog(ex);
                    throw new Exception("保存文件异常，请稍后重试！", ex);
                }
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="model"></param>
        private void AppendFile(BatchExportModel model)
        {
            // Next must run before the file is opened: it may switch model.TempFilePath to the
            // next split file, and it returns that file's index, used below to rebase row indices.
            var offset = Next(model);

            using (var file = File.OpenRead(model.TempFilePath))
            {
                try
                {
                    IWorkbook wk;
                    try
                    {
                        // Reads the whole workbook into memory; the page is added to it and the
                        // entire file is rewritten, so each page costs a full read and write of
                        // the current file.
                        wk = WorkbookFactory.Create(file);
                    }
                    catch (Exception ex)
                    {
                        LogUtils.WriteLog(ex, ex.ToString());
                        throw new Exception("Excel文件格式有误，请先保存一次文件！");
                    }
                    // Data always goes to the first sheet of the current file.
                    ISheet sheet = wk.GetSheetAt(0);

                    //表格列标哦
                    IRow columnRow = sheet.GetRow(1);

                    // Header row 1 fixes the column order: each header cell's comment holds the
                    // DataField written into that column.
                    for (int i = 0; i < model.DetailData.ItemList.Count; i++)
                    {
                        int j = 0;
                        // The index is the row's position overall, plus 2 for the title and header
                        // rows, minus 50000 per earlier file. For example, offset 1, PageNo 101,
                        // PageSize 500 and i 0 give 50000 + 2 - 50000 = 2, the first data row of
                        // the second file. Indices outside 0 to 50001 are skipped rather than
                        // written.
                        int rowIndex = (model.PageNo - 1) * model.PageSize + i + 2 - offset * 50000;
                            if (!(rowIndex >= 0 && rowIndex <= 50001))
                            continue;

                        IRow row = sheet.CreateRow(rowIndex);
                        Dictionary<string, object> item = model.DetailData.ItemList[i];
                        foreach (ICell cell in columnRow.Cells)
                        {
                            var newCell = row.CreateCell(j);
                            string value = string.Empty;

                            // CreateHeader attaches a comment to every header cell it makes, and
                            // this read relies on that.
                            string dataField = cell.CellComment.String.String;

                            // Row numbers restart at 1 in each file: the 50001st row overall is
                            // numbered 1 in the second file.
                            if (dataField == "行号")
                            {
                                value = ((model.PageNo - 1) * model.PageSize + i + 1 - offset * 50000).ToString();
                            }

                            // A field absent from the row leaves the cell empty, or holding the
                            // row number for that column.
                            if (item.Keys.Contains(dataField))
                            {
                                value = (item[dataField] ?? string.Empty).ToString();

                                DetailField detailField = model.DetailFields.FirstOrDefault(x => x.DataField == dataField);
                                if (detailField != null)
                                {
                                    if (detailField.ItemData?.Any() ?? false)
                                    {
                                        int key;
                                        // ItemData maps integer codes to display text. √ and ×
                                        // become keys 1 and 0, other text is parsed as an integer,
                                        // and text that does not parse becomes key 0 because
                                        // TryParse outputs 0 on failure. A key not in ItemData
                                        // blanks the cell.
                                        int.TryParse(value == "√" ? "1" : value == "×" ? "0" : value, out key);
                                        if (detailField.ItemData.ContainsKey(key))
                                        {
                                            value = detailField.ItemData[key];
                                        }
                                        else
                                        {
                                            value = string.Empty;
                                        }
                                    }
                                }
                            }

                            newCell.SetCellValue(value);
                            j++;
                        }
                    }

                    // The workbook is serialized whole to memory and then written over the current
                    // file path.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        wk.Write(ms);
                        ms.Flush();
                        SaveToFile(ms, model.TempFilePath);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }           
        }

        /// <summary>
        /// 获取文件中的sheet数量
        /// </summary>
        /// <param name="tempFilePath"></param>
        /// <returns></returns>
        private int GetSheetNum(string tempFilePath)
        {
            // An empty file counts as 0 sheets without being parsed as a workbook.
            int sheetNum = 0;
            using (var file = new FileStream(tempFilePath, FileMode.OpenOrCreate, FileAccess.Read))
            {
                if (file.Length > 0)
                {
                    sheetNum = WorkbookFactory.Create(file).NumberOfSheets;
                }
            }
            return sheetNum;
        }

        /// <summary>
        /// 写入标题、表头数据
        /// </summary>
        /// <param name="model"></param>
        private void CreateFile(BatchExportModel model)
        {
            // Creates the Temp folder on first use.
            if (!Directory.Exists(Path.GetDirectoryName(model.TempFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(model.TempFilePath));
            }

            // Taken once for the first path and applied to every split file: true starts fresh
            // workbooks, false reopens the existing files.
            var isCreate = !File.Exists(model.TempFilePath);

            // Each file holds 50000 data rows below its title and header rows, as AppendFile and
            // Next fill them. For example, RowCount 120000 / 50000 rounds up to 3 files. The first
            // file keeps model.TempFilePath and the rest get new timestamped names that end in
            // their index. With RowCount 0 no file is recorded.
            var splitNum = (int)Math.Ceiling(model.RowCount / 50000m);
            var filePath = model.TempFilePath;
            for (var i = 0; i < splitNum; i++)
            {
                if (i > 0)
                {
                    // These paths are under the Temp folder, so they pass IsInTempFolder when they
                    // are posted back.
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + i + ".xls");
                }
                // Every file gets the same title and header, with column widths measured from the
                // rows of the first page.
                CreateHeader(isCreate, filePath, i, model.ReportName, model.DetailFields, model.DetailData.ItemList);


                // Paths build up on the model; Next later walks this list by index to move to the
                // next file.
                model.SplitTempFilePath = model.SplitTempFilePath ?? new List<string>();
                model.SplitTempFilePath.Add(filePath);
            }
        }

        /// <summary>
        /// excel创建模板表头
        /// </summary>
        /// <param name="isCreate"></param>
        /// <param name="tempFilePath"></param>
        /// <param name="sheetNum"></param>
        /// <param name="title"></param>
        /// <param name="detailFields"></param>
        /// <param name="itemList"></param>
        private void CreateHeader(bool isCreate, string tempFilePath, int sheetNum, string title, List<DetailField> detailFields, List<Dictionary<string, object>> itemList)
        {
            IWorkbook wk = null;
            try
            {
                // With isCreate false the existing file is read back so its title and header can
                // be reused; if reading fails the error is only logged and wk stays null.
                if (isCreate)
                {
                    wk = new HSSFWorkbook();
                }
                else
                {
                    //追加数据
                    using (var file = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read))
                    {
                        wk = WorkbookFactory.Create(file);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
            }

            // maxColumnNum caps the header at 256 columns; maxRowNum only limits how many of this
            // page's rows are sampled for widths.
            detailFields = detailFields.Take(maxColumnNum).ToList();
            itemList = itemList.Take(maxRowNum).ToList();

            // The first file's sheet is named sheetName; file i above 0 gets sheetName followed by
            // i.
            ISheet sheet = GetSheet(wk, sheetName + (sheetNum == 0 ? "" : sheetNum.ToString()), isCreate);
            IRow titleRow = sheet.GetRow(0);
            if (titleRow == null) titleRow = sheet.CreateRow(0);
            ICell titleCell = titleRow.CreateCell(0);
            titleRow.HeightInPoints = 20;
            ICellStyle style = wk.CreateCellStyle();
            IFont font = wk.CreateFont();
            font.Boldweight = (short)FontBoldWeight.Bold;//加粗  
            font.FontHeightInPoints = 16;
            style.SetFont(font);
            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            titleCell.CellStyle = style;
            titleCell.SetCellValue(title);
            sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, 16));//合并列，设定标题显示范围为1至17列

            IRow columnRow = sheet.GetRow(1);
            if (columnRow == null) columnRow = sheet.CreateRow(1);
            // Header cells are built only when row 1 has none, so a reopened file keeps its
            // existing header and widths.
            if (columnRow.Cells.Count == 0)
            {
                ICellStyle headerStyle = wk.CreateCellStyle();
                IFont headerFont = wk.CreateFont();

                headerFont.Boldweight = (short)FontBoldWeight.Bold;//加粗  
                headerFont.FontHeightInPoints = 10;
                headerStyle.SetFont(headerFont);
                headerStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;

                int j = 0;

                // Each column's width comes from the largest byte length, in code page 936, over
                // all sampled rows; the row-number column is skipped here and sized from its
                // caption only.
                var length = new int[detailFields.Count];
                for (var rowIndex = 0; rowIndex < itemList.Count; rowIndex++)
                {
                    for (var colIndex = 0; colIndex < detailFields.Count; colIndex++)
                    {
                        string field = detailFields[colIndex].DataField ?? string.Empty;
                        if (field == "行号") continue;
                        if (itemList[rowIndex].ContainsKey(field))//特殊情况下会出要此情况
                        {
                            var value = itemList[rowIndex][field];
                            var currentLength = Encoding.GetEncoding(936).GetBytes(value?.ToString() ?? string.Empty).Length;
                            if (currentLength > length[colIndex])
                            {
                                length[colIndex] = currentLength;
                            }
                        }
                    }
                }
                foreach (DetailField detailField in detailFields)
                {
                    string field = detailField.DataField ?? string.Empty;
                    string caption = field == "行号" ? "行号" : detailField.Caption ?? string.Empty;
                    ICell cell = columnRow.CreateCell(j);
                    cell.CellStyle = headerStyle;
                    cell.SetCellValue(caption);

                    //添加备注指定表头对应的dataField
                    HSSFComment cellComment = (HSSFComment)((HSSFPatriarch)sheet.CreateDrawingPatriarch()).CreateCellComment(new HSSFClientAnchor(0, 0, 0, 0, 1, 2, 4, 16));
                    // The comment text is the DataField, which AppendFile reads to pick the
                    // dictionary key for each column; the row-number column carries its own marker
                    // instead.
                    cellComment.String = new HSSFRichTextString(field);
                    cellComment.Author = "system";
                    cell.CellComment = cellComment;

                    // length is indexed by j here and by colIndex above; both step once per
                    // DetailField, so they stay in step.
                    length[j] = Math.Max(length[j], Encoding.GetEncoding(936).GetBytes(caption).Length);
                    // NPOI widths are in 1/256 of a character, at most 255 characters. A 3-character
                    // Chinese caption is 6 bytes, so (6+1)*256*2 = 3584, or 14 characters.
                    sheet.SetColumnWidth(j, Math.Min((length[j] + 1) * maxColumnNum * 2, 255 * 256));

                    j++;
                }
            }

            using (MemoryStream ms = new MemoryStream())
            {
                wk.Write(ms);
                ms.Flush();
                SaveToFile(ms, tempFilePath);
            }
        }

        /// <summary>
        /// A new workbook is empty, so the sheet is created directly; otherwise a sheet of that
        /// name is reused, or added if missing.
        /// </summary>
        private ISheet GetSheet(IWorkbook wk, string sheetName, bool isCreate = false)
        {
            if (isCreate)
            {
                return wk.CreateSheet(sheetName);
            }
            else
            {
                ISheet sheet = wk.GetSheet(sheetName);
                if (sheet == null) sheet = wk.CreateSheet(sheetName);
                return sheet;
            }
        }

        /// <summary>
        /// 返回文件序号
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private int Next(BatchExportModel model)
        {
            //求当前规则下的分页值
            int result = 0;
            // Rows written once this page is in, counted the same way as in HandleExport.
            var currRowNo = model.IsEnd ? (model.PageNo - 1) * model.PageSize + model.DetailData.ItemList.Count : model.PageNo * model.PageSize;
            if (currRowNo > 0)
            {
                // Example with PageSize 500 on file index 0: page 100 gives currRowNo 50000,
                // lastCount 0 and result 1 - 1 = 0, so the file stays. Page 101 gives 50500;
                // (50000 - 500) % 50000 is -500 in C#, below PageSize, so result is 1 + 1 = 2.
                var prevRowNo = model.SplitTempFilePath.IndexOf(model.TempFilePath) * 50000; //前一个文件最大行
                var lastCount = (50000 - (currRowNo - prevRowNo)) % 50000;
                var lastNum = currRowNo / 50000;
                result = lastCount == 0 ? lastNum - 1 : lastCount >= model.PageSize ? lastNum : lastNum + 1;
            }

            //求文件序号
            if (result > 0)
            {
                // A result that differs from the current index moves at most one step, to the next
                // path in the list. For page 101 above, index 0 differs from 2, so TempFilePath
                // becomes SplitTempFilePath[1] and 1 is returned. On page 102, prevRowNo is 50000,
                // lastCount 49000 and result 1, equal to the index, so 1 is returned again.
                if (model.SplitTempFilePath.IndexOf(model.TempFilePath) == result)
                {
                    return result;
                }
                else 
                {
                    var nextIndex = model.SplitTempFilePath.IndexOf(model.TempFilePath) + 1;
                    if (model.SplitTempFilePath.Count > nextIndex)
                    {
                        model.TempFilePath = model.SplitTempFilePath[nextIndex];
                        return nextIndex;
                    }
                    // With no later file, the current index is returned and TempFilePath is left
                    // unchanged.
                    return nextIndex - 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// new版
        /// </summary>
        /// <param name="wk"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private ISheet GetSheet(IWorkbook wk, BatchExportModel model)
        {
            // Picks a sheet index from the rows written once this page is in: currRowNo 1000 with
            // PageSize 500 leaves 49000 free in the first 50000, so index 0.
            var sheetIndex = 0;
            var currRowNo = model.IsEnd ? (model.PageNo - 1) * model.PageSize + model.DetailData.ItemList.Count : model.PageNo * model.PageSize;

            //求sheet下标
            if (currRowNo > 0)
            {
                // For currRowNo 50500 this is 49500, not below PageSize 500, so the index is
                // lastNum, which is 1.
                var lastCount = 50000 - currRowNo % 50000; //最后一页容量
                var lastNum = currRowNo / 50000;
                sheetIndex = lastCount >= model.PageSize ? lastNum : lastNum + 1;
            }
            return wk.GetSheetAt(sheetIndex);
        }

        private void SaveToFile(MemoryStream ms, string fileName)
        {
            // FileMode.Create truncates an existing file, so the file ends up holding exactly the
            // new workbook bytes.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                byte[] data = ms.ToArray();
                fs.Write(data, 0, data.Length);
                fs.Flush();
                data = null;
            }
        }

        private BatchExportModel Deserialize(string postData)
        {
            // Empty input returns null with no message.
            if (string.IsNullOrEmpty(postData)) return null;
            try
            {
                // A JSON null yields a null model; the next line then throws, and it ends in the
                // catch like any other parse failure.
                var model = JsonConvert.DeserializeObject<BatchExportModel>(postData);
                // Posted PageSize and PageNo are ignored; every export starts at page 1 with 500
                // rows per page.
                model.PageSize = defaultPageSize;
                model.PageNo = 1;

                if (!string.IsNullOrEmpty(model.TempFilePath))
                {
                    // HandleExport URL-encodes these paths, so decoding here restores them before
                    // the folder check.
                    model.TempFilePath = HttpUtility.UrlDecode(model.TempFilePath);
                }
                if (model.SplitTempFilePath?.Any() ?? false)
                {
                    model.SplitTempFilePath = model.SplitTempFilePath.Select(x => HttpUtility.UrlDecode(x)).ToList();
                }

                // Any non-empty path outside the Temp folder, in TempFilePath or
                // SplitTempFilePath, rejects the whole input; the thrown exception only routes
                // control to the catch.
                if (!string.IsNullOrEmpty(model.TempFilePath) && !IsInTempFolder(model.TempFilePath))
                {
                    throw new Exception();
                }
                if (model.SplitTempFilePath?.Any(x => !string.IsNullOrEmpty(x) && !IsInTempFolder(x)) ?? false)
                {
                    throw new Exception();
                }

                if (model.GetPageParam == null)
                {
                    throw new Exception();
                }
                return model;
            }
            catch (Exception ex)
            {
                // Every rejection shows the same message and is logged; callers only see null.
                MessageBox.Show("参数错误，请关闭窗口后重试", "全渠道服务工具");
                LogUtils.WriteLog(ex);
            }
            return null;
        }

        private static bool IsInTempFolder(string path)
        {
            // Both paths go through GetFullPath, so relative parts such as .. are resolved before
            // comparing. The trailing separator stops a sibling folder such as Temp2 from
            // matching, and case is ignored.
            string baseDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 入参校验
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private void Check(BatchExportModel model)
        {
            var result = new BatchExportResult();
            // Only ReportName is checked; HandleExport's catch logs this exception and shows its
            // own text instead of this message.
            if (string.IsNullOrEmpty(model.ReportName))
            {
                throw new Exception("表格名称不能为空！");
            }
        }

        /// <summary>
        /// 删除临时文件
        /// </summary>
        /// <param name="tempFilePath"></param>
        internal void Clear(string tempFilePath)
        {
            // Files that ImportUtils.CheckUsed reports as in use are left in place, and delete
            // errors are logged, never thrown.
            if (File.Exists(tempFilePath))
            {
                //如文件已被打开则跳过删除操作
                if (ImportUtils.CheckUsed(tempFilePath)) return;
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception ex)
                {
                    LogUtils.WriteLog(ex);
                }
            }
        }
    }
}
