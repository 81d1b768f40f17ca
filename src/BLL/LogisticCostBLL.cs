/*
 * Imports logistics cost rows from a DataTable read from a spreadsheet. A fixed column
 * configuration maps the Chinese sheet headers to system field names. ConvertData checks every row
 * through FilterData and, if every row passes, splits the checked data into batches of at most 500
 * rows for the import API. GetResultShow later puts the API's per-order errors back onto the sheet
 * rows. Check messages go into a result column placed first, so a table that already has that
 * column is refused as already imported. GetCurrentTpl lists the Excel templates in a company
 * folder, and the CreateTplXls overloads write a new .xls file holding only a styled header row.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CallaRa.Import.BLL
{
    public class LogisticCostBLL
    {
        /// <summary>
        /// Built once in the static constructor and returned as the same instance by every
        /// GetTplCfg call, so any change made through one caller is seen by all later imports.
        /// </summary>
        private static TableCfg tplCfg;
        private const string sheetName = "物流费用明细";
        /// <summary>
        /// ConvertData uses this as the number of rows per API batch.
        /// </summary>
        private const int maxColumn = 500;
        /// <summary>
        /// Byte limit for the logistics company and logistics bill code cells; the weight, cost and
        /// collect date columns use their own limits.
        /// </summary>
        private const int maxColumnName = 100;
        private const string filedXmlPath = "ProfileImport/Fields/Field";
        static LogisticCostBLL()
        {
            // Each ColumnCfg pairs a sheet header (Source) with a system field name (Target).
            // FilterData renames matched columns to the lower-cased Target, so Targets must stay
            // distinct even when case is ignored.
            tplCfg = new TableCfg() { ColumnsData = new List<ColumnCfg>(), SheetName = sheetName };

            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = maxColumnName, IsRequired = 1, Source = "物流公司", Target = "LogistBType", Tip = "将检测物流公司是否存在。如果导入系统不存在的物流公司，将保存为空值" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 2, MaxLength = maxColumnName, IsRequired = 1, Source = "物流单号", Target = "LogistBillCode", Tip = "如果导入错误的物流单号，将保存为空值" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 12, IsRequired = 1, Source = "重量", Target = "LogistWeight" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 12, IsRequired = 1, Source = "费用", Target = "LogistCost" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 20, IsRequired = 1, Source = "揽收日期", Target = "CollectDate" });
            // Mapping table built from the same configuration: one row per configured column, with
            // a "*" marker for required fields and an empty CustomField column.
            dtSetSource = new DataTable();
            dtSetSource.Columns.Add("Required", typeof(string));
            dtSetSource.Columns.Add("SysFieldID", typeof(string));
            dtSetSource.Columns.Add("SysField", typeof(string));
            dtSetSource.Columns.Add("SysFieldTip", typeof(string));
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField", typeof(string));


            // Rows are added in configuration order, so this table lists the fields in the same
            // order as tplCfg.
            foreach (var item in tplCfg.ColumnsData)
            {
                var newRow = dtSetSource.NewRow();
                newRow["Required"] = item.IsRequired == 1 ? "*" : string.Empty;
                newRow["SysFieldID"] = item.ColumnID;
                newRow["SysField"] = item.Source;
                newRow["SysFieldTip"] = item.Tip;
                newRow["IsRequired"] = item.IsRequired;
                dtSetSource.Rows.Add(newRow);
            }
        }
        private static DataTable dtSetSource;

        /// <summary>
        /// Targets whose cells are still checked on a continuation row in FilterData. All five
        /// configured Targets are listed here, so a continuation row still has every configured
        /// column checked.
        /// </summary>
        private static readonly List<string> listDetailCheck = new List<string>() { "LogistBType", "LogistBillCode", "LogistWeight", "LogistCost", "CollectDate" };

        /// <summary>
        /// The parameter is not read; every caller gets the shared static configuration.
        /// </summary>
        public TableCfg GetTplCfg(ImportParam param)
        {
            return tplCfg;
        }

        /// <summary>
        /// When isCheckZT is true, ImportUtils.CheckMustParam is called on zt first. Any exception
        /// from that check or from reading the folder is logged, and the list gathered so far
        /// (usually empty) is returned instead of the error.
        /// </summary>
        public List<Model.ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            List<Model.ImportTpl> importTplList = new List<Model.ImportTpl>();
            try
            {
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }
                // Templates are looked up under Template/Bill/<zt> below the application base
                // directory, so every company has its own folder.
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (var fileItem in directoryInfo.GetFiles())
                {
                    // Extension comparison is case-sensitive, so a file named "A.XLS" is not
                    // listed.
                    if (fileItem.Extension == ".xls" || fileItem.Extension == ".xlsx")
                    {
                        // TplName is the file name without its extension, e.g. "cost.xls" gives
                        // "cost".
                        importTplList.Add(new Model.ImportTpl()
                        {
                            TplName = fileItem.Name.Substring(0, fileItem.Name.Length - fileItem.Extension.Length),
                            TplPath = fileItem.FullName
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
            }
            return importTplList;
        }

        /// <summary>
        /// 数据转换并验证
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            // Work is done on a copy, so the caller's table never gets the result column. A null
            // input still returns an empty table rather than null.
            DataTable dtSource = new DataTable();
            if (dt != null)
            {
                dtSource = dt.Copy();
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                // A table that already has the result column is one returned by an earlier run, so
                // it is refused instead of being checked twice.
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                // FilterData adds the per-row result column to dtSource, which is why the returned
                // table shows every row's messages even when the check fails. When it fails,
                // apiData keeps whatever value the caller passed in.
                if (!FilterData(cfg, ref dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportLigistModel>();

                    // Paging only starts above 500 rows. For example, 1203 rows give batches of
                    // 500, 500 and 203, and 1000 rows give exactly two full batches.
                    if (dtResult != null && dtResult.Rows.Count > maxColumn)
                    {
                        var data1 = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                        //分页
                        DataTable orders = dtResult.Clone();
                        foreach (DataRow row in dtResult.Rows)
                        {
                            orders.Rows.Add(row.ItemArray);
                            // When a batch reaches 500 rows it is stored with its own
                            // ImportLigistModel, and a fresh empty clone with the same columns is
                            // started for the next batch.
                            if (orders.Rows.Count == maxColumn)
                            {
                                data1.Orders = orders;
                                apiData.Add(data1);
                                data1 = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                                orders = new DataTable();
                                orders = dtResult.Clone();
                            }
                        }
                        // Adds the partial last batch. It is skipped when the row count is an
                        // exact multiple of 500, so no empty batch is sent.
                        if (orders != null && orders.Rows.Count > 0)
                        {
                            apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = orders });
                        }
                    }
                    else
                    {
                        // Tables of 500 rows or fewer go out as one batch that holds dtResult
                        // itself, not a copy.
                        apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = dtResult });
                    }
                }
            }
            // The returned table is the sheet data for display, with the result column first once
            // validation has run.
            return dtSource;

        }

        /// <summary>
        /// 验证数据并记录每行的验证结果
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            //导入结果的数据
            DataTable dtSourceByClone = dtSource.Copy();
            //加一列，显示导入的结果
            dtSource.Columns.Add("导入结果", typeof(string));
            // Moving the result column to position 0 only changes dtSource; dtSourceByClone keeps
            // the original ordinals, so column index j below lines up with dtSourceByClone only.
            dtSource.Columns["导入结果"].SetOrdinal(0); //放在第一列
            // Set to false by the first failing cell, but every row is still checked so that every
            // row receives a message.
            bool isPass = true;

            DataTable dtFilter = new DataTable();

            List<ColumnCfg> listCfg = cfg.ColumnsData;
            //列名改为系统枚举值，以防转excel转时发生错误
            dtResult = new DataTable();
            var type = typeof(object);
            // Headers that match a configured Source are renamed to the lower-cased Target, and an
            // object-typed column of that name is added to dtResult. Headers that match nothing
            // keep their name and are skipped in the cell loop.
            foreach (DataColumn column in dtSourceByClone.Columns)
            {
                var src = listCfg.Find(c => c.Source == column.ColumnName);
                if (src != null)
                {
                    column.ColumnName = src.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, type);
                }
            }



            for (int i = 0; i < dtSourceByClone.Rows.Count; i++)
            {
                DataRow dr = dtSourceByClone.Rows[i];
                bool isNewRow = false;//是否是串联了多行（使2行格式为1行用）
                // A row after the first whose logistics company cell is empty counts as a
                // continuation of the row above. The column lookup finds the lower-cased renamed
                // column because DataTable column names match without regard to case.
                isNewRow = i != 0 && (dr["LogistBType"] == DBNull.Value || dr["LogistBType"] == null || string.IsNullOrEmpty(dr["LogistBType"].ToString().Trim()));

                // A continuation row gets no new result row, so its cell values are written into
                // the last result row already present.
                if (!isNewRow)//从第2行开始判断，如果客户表格有主务地址行，格式为2行，则跳过第2行
                {
                    DataRow drSet = dtResult.NewRow();
                    dtResult.Rows.Add(drSet);
                }

                // Row i of dtSource holds the message because dtSource and dtSourceByClone keep
                // the same row order.
                DataRow drSource = dtSource.Rows[i];//用来记录报错内容
                StringBuilder errMsg = new StringBuilder(8000);
                for (int j = 0; j < dtSourceByClone.Columns.Count; j++)
                {
                    string fieldName = dtSourceByClone.Columns[j].ColumnName;
                    // Finds the configuration by the renamed lower-cased name, so only columns
                    // renamed above get a configuration.
                    var columnCfg = listCfg.Find(c => c.Target.ToLower() == fieldName);
                    if (columnCfg == null)
                    {
                        continue;
                    }
                    if (isNewRow && !listDetailCheck.Contains(columnCfg.Target))//2行已经合并为1行，后面的明细只看细单项
                    {
                        continue;
                    }
                    // DBNull and null both become an empty string, so empty cells are treated the
                    // same way by the length and required checks.
                    var val = dr[j] != DBNull.Value && dr[j] != null ? dr[j].ToString() : string.Empty;
                    bool isEmpty = string.IsNullOrEmpty(val);
                    var source = columnCfg.Source;
                    StringBuilder errorMsg = new StringBuilder();
                    string displayErrText = string.Format("【{0}】列：", source);
                    //正则表达用，如验证email可在系统配置文件中配置：[^@]+@[^@\.]+\.[^@]+，如果转换值，赋值给该变量
                    Object matchVal = null;
                    //验证长度
                    if (columnCfg.MaxLength != 0 && !isEmpty)
                    {
                        // Length is measured in bytes under Encoding.Default, not in characters.
                        // For example, with MaxLength 12, a 14-digit weight string is 14 bytes and
                        // is flagged.
                        if (columnCfg.MaxLength < Encoding.Default.GetBytes(val).Length)
                        {
                            errorMsg.Append("数据长度超过了系统允许长度；");
                        }
                    }

                    //验证数据类型
                    if (columnCfg.DataType == Model.Enumeration.DataType.None)
                    {
                        string regex = columnCfg.Regex;
                        // With DataType None the cell is matched against the configured Regex.
                        // Otherwise ImportUtils.CheckDataType may put a converted value into
                        // matchVal, and that value is stored in place of the raw text.
                        if (!isEmpty && !Regex.IsMatch(val, regex))
                        {
                            errorMsg.Append("数据格式不对；");
                        }

                    }
                    else if (!isEmpty && !ImportUtils.CheckDataType(val, columnCfg.DataType, ref matchVal))
                    {
                        errorMsg.Append("数据类型不对；");
                    }

                    //必输项
                    if ((columnCfg.IsRequired == 1 && string.IsNullOrEmpty(columnCfg.AlternateSource)) && isEmpty)//不能为空
                    {
                        // Required columns with no alternate source must not be empty; all five
                        // cost columns are configured this way.
                        errorMsg.Append("不能为空；");
                    }
                    else if (columnCfg.IsRequired == 1 && !string.IsNullOrEmpty(columnCfg.AlternateSource) && isEmpty)//且有替代项
                    {
                        string altTarget = columnCfg.AlternateSource.ToLower();
                        if (dtSourceByClone.Columns.IndexOf(altTarget) >= 0)
                        {
                            var altVal = dr[altTarget];
                        }
                        else
                        {
                            errorMsg.AppendFormat("{0};", columnCfg.Tip);
                        }

                    }

                    // Duplicate check: compares the bill code with the values already written into
                    // result rows. The new result row has no value yet, so only earlier rows can
                    // match.
                    if (fieldName.Equals("logistbillcode"))
                    {
                        for (int index = 0; index < dtResult.Rows.Count; index++)
                        {
                            var dr1 = dtResult.Rows[index];
                            if (dr1["logistbillcode"].Equals(val))
                            {
                                errorMsg.Append("物流单号重复；");
                                break;
                            }
                        }
                    }
                    // Each failing cell adds a "【header】列：reasons" section, so one row's message
                    // can list several columns.
                    if (errorMsg.Length > 0)
                    {
                        errMsg.AppendFormat("{0}{1}", displayErrText, errorMsg.ToString());
                        isPass = false;
                    }
                    // Writes into the last result row, which for a continuation row is the row of
                    // the line above, so the continuation's values replace it.
                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (matchVal != null ? matchVal : dr[fieldName]);
                }//验证列结束

                // Every source row gets either a failure message listing its sections or the
                // success text.
                drSource["导入结果"] = errMsg.Length > 0 ? string.Format("验证失败:{0}", errMsg.ToString()) : "验证成功";
            }

            // True only when no cell in any row produced a message.
            return isPass;
        }



        /// <summary>
        /// 获取显示结果
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtSource"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, BillResult result)
        {
            // Works on a copy and adds the result column at position 0. The input is expected to
            // be the sheet data without that column.
            DataTable dtResult = dtSource.Copy();
            DataColumn dc = new DataColumn("导入结果");
            dc.DataType = typeof(string);
            dtResult.Columns.Add(dc);
            dtResult.Columns["导入结果"].SetOrdinal(0);

            // The bill code header is taken from the configuration. If LogistBillCode is not
            // configured, a fixed header name is used instead.
            ColumnCfg colCfg = cfg.ColumnsData.Find(c => c.Target.Equals("LogistBillCode", StringComparison.OrdinalIgnoreCase));
            string billCode = colCfg == null ? "物流单号编号" : colCfg.Source;

            List<DataRow> listRow = new List<DataRow>();
            // Orders in the API result are read as the failed entries: when there are any, only
            // their matching rows are marked failed and every other row succeeds.
            bool isExistBill = (result.Orders != null && result.Orders.Count > 0);
            if (isExistBill)
            {
                foreach (var item in result.Orders)
                {
                    DataRow[] rows = null;
                    try
                    {
                        // The value is quoted as a string literal with single quotes doubled, so
                        // the filter matches the cell text exactly. A value like 00001 keeps its
                        // leading zeros, and a quote in the value cannot end the literal early.
                        rows = dtResult.Select(string.Format("[{0}]='{1}'", billCode, (item.EShopBillCode ?? string.Empty).Replace("'", "''"))); //有时"交易编号"会00001开头，用"交易编号"='00001'$会取不到结果
                    }
                    catch (Exception ex)
                    {
                        LogUtils.WriteLog(ex, ex.ToString());
                        // Filter errors are logged and then thrown on, so one bad filter stops the
                        // whole result display.
                        throw ex;
                    }
                    if (rows == null || rows.Length == 0)
                    {
                        continue;
                    }
                    foreach (var row in rows)
                    {
                        // Every sheet row with the same bill code gets this order's error text, so
                        // duplicate codes are all marked.
                        row["导入结果"] = string.Format("导入失败：{0}", item.ErrorMsg);
                    }
                    listRow.AddRange(rows);
                }
            }

            // With no failed orders, every row gets the overall result: the error message when
            // IsError is set, otherwise success. When failed orders exist this value is not used.
            string errMsg
                = result.IsError ? string.Format("导入失败：{0}", result.Message)
                : isExistBill ? null : "导入成功";

            foreach (DataRow row in dtResult.Rows)
            {
                if (!isExistBill)
                {
                    row["导入结果"] = errMsg;
                    continue;
                }
                // Rows already marked failed keep their message; the check compares row
                // references.
                if (listRow.Exists(c => c == row))
                {
                    continue;
                }
                row["导入结果"] = "导入成功";
            }

            return dtResult;
        }
        /// <summary>
        /// The column widths only ever grow. byteWidth is the running maximum of header byte
        /// counts, so with headers of 4, 8 and 6 bytes the widths are 1024, 2048 and 2048 (256
        /// units per character in Excel).
        /// </summary>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            // HSSFWorkbook writes the older binary .xls format, which matches the .xls extension
            // used for the file.
            var workbook = new HSSFWorkbook(); //工作表
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow row = sheet.CreateRow(0);//第一行标题样式
            ICellStyle headerStyle = workbook.CreateCellStyle();//标题风格
            IFont headerFont = workbook.CreateFont();//标题风格
            headerFont.Color = HSSFColor.Black.Index;
            headerStyle.SetFont(headerFont);
            headerStyle.Alignment = HorizontalAlignment.Center;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;
            row.HeightInPoints = 25;//行高

            int columnIndex = 0;
            int byteWidth = 0;
            //第一行为标题
            foreach (var item in cfg)
            {
                string title = item.CustomName;
                //获取当前列的宽度，然后对比本列的长度， 取最大值
                int byteCount = System.Text.Encoding.Default.GetByteCount(title);//自定义字段内容的字节数
                byteWidth = byteWidth < byteCount ? byteCount : byteWidth;
                int columnWidth = 256 * byteWidth;
                //根据内容查出绝对宽度
                sheet.SetColumnWidth(columnIndex, columnWidth);

                ICell cell = row.CreateCell(columnIndex);
                cell.CellStyle = headerStyle;
                cell.SetCellType(CellType.String);
                cell.SetCellValue(title);
                columnIndex++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string excelpath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            // FileMode.Create replaces any existing template with the same name in the folder.
            using (FileStream excelFs = new FileStream(excelpath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))//先保存文件，在去处理excel
            {
                workbook.Write(excelFs);//保存excel
            }
            return excelpath;
        }
        /// <summary>
        /// Same as the list overload, but the headers come from the dictionary values in the
        /// dictionary's enumeration order; the keys are not used.
        /// </summary>
        public string CreateTplXls(string directoryPath, IDictionary<int, string> cfg, string tplName)
        {
            var workbook = new HSSFWorkbook(); //工作表
            ISheet sheet = workbook.CreateSheet(sheetName);
            IRow row = sheet.CreateRow(0);//第一行标题样式
            ICellStyle headerStyle = workbook.CreateCellStyle();//标题风格
            IFont headerFont = workbook.CreateFont();//标题风格
            headerFont.Color = HSSFColor.Black.Index;
            headerStyle.SetFont(headerFont);
            headerStyle.Alignment = HorizontalAlignment.Center;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;
            row.HeightInPoints = 25;//行高

            int columnIndex = 0;
            int byteWidth = 0;
            //第一行为标题
            foreach (var item in cfg)
            {
                string title = item.Value;
                //获取当前列的宽度，然后对比本列的长度， 取最大值
                int byteCount = System.Text.Encoding.Default.GetByteCount(title);//自定义字段内容的字节数
                byteWidth = byteWidth < byteCount ? byteCount : byteWidth;
                int columnWidth = 256 * byteWidth;
                //根据内容查出绝对宽度
                sheet.SetColumnWidth(columnIndex, columnWidth);

                ICell cell = row.CreateCell(columnIndex);
                cell.CellStyle = headerStyle;
                cell.SetCellType(CellType.String);
                cell.SetCellValue(title);
                columnIndex++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string excelpath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream excelFs = new FileStream(excelpath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))//先保存文件，在去处理excel
            {
                workbook.Write(excelFs);//保存excel
            }
            return excelpath;
        }
    }
}
