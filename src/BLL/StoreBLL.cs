/*
 * Validates imported spreadsheet data against a fixed two-column configuration (StoreName and
 * BTypeName), splits the valid rows into batches for an import call, maps the import result back
 * onto the displayed rows, and writes header-only .xls templates. The static constructor builds
 * the shared column configuration, and GetTplCfg returns it. ConvertData copies the input table
 * and runs FilterData, which renames configured headers to lowercase targets, checks every cell
 * and fills a status column; when every row passes, ConvertData packs the result rows into
 * ImportLigistModel items. GetResultShow takes the RelationResult that comes back and writes
 * per-row outcomes, and GetCurrentTpl lists template files stored in a folder named after zt.
 */
namespace CallaRa.Import.BLL
{
    using CallaRa.Import.Model;
    using CallaRa.Import.Model.Bill;
    using CallaRa.Import.Model.Enumeration;
    using CallaRa.Import.Utils;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    public class StoreBLL
    {
        /// <summary>
        /// Shared by every instance and every call. GetTplCfg hands out this same object, so a
        /// change a caller makes to it is seen by all later callers.
        /// </summary>
        private static TableCfg tplCfg;
        private const string sheetName = "门店导入明细";
        /// <summary>
        /// ConvertData uses this as the number of rows per batch, not as a column count: more than
        /// 500 result rows are split into batches of 500.
        /// </summary>
        private const int maxColumn = 500;
        /// <summary>
        /// Byte limit for both configured columns. FilterData compares it with the Encoding.Default
        /// byte count of a cell, so a character that encodes to two bytes uses two of the 100.
        /// </summary>
        private const int maxColumnName = 100;
        private const string filedXmlPath = "ProfileImport/Fields/Field";
        /// <summary>
        /// These are the targets FilterData still checks on a row after the first whose StoreName
        /// is blank; every other configured column is skipped for such rows.
        /// </summary>
        private static readonly List<string> listDetailCheck;
        /// <summary>
        /// Built once in the static constructor, with one row per configured column and "*" in
        /// Required for required ones.
        /// </summary>
        private static DataTable dtSetSource;

        static StoreBLL()
        {
            listDetailCheck = new List<string> { "StoreName", "BTypeName" };
            // Each ColumnCfg maps a spreadsheet header (Source) to a field name (Target).
            // FilterData matches headers to Source exactly and then works with Target in lower
            // case.
            tplCfg = new TableCfg { ColumnsData = new List<ColumnCfg>(), SheetName = "门店导入明细" };
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 1,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "门店名称",
                Target = "StoreName"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 2,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "往来单位名称",
                Target = "BTypeName"
            });
            dtSetSource = new DataTable();
            dtSetSource.Columns.Add("Required", typeof(string));
            dtSetSource.Columns.Add("SysFieldID", typeof(string));
            dtSetSource.Columns.Add("SysField", typeof(string));
            dtSetSource.Columns.Add("SysFieldTip", typeof(string));
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField", typeof(string));
            foreach (ColumnCfg cfg in tplCfg.ColumnsData)
            {
                DataRow row = dtSetSource.NewRow();
                row["Required"] = (cfg.IsRequired == 1) ? "*" : string.Empty;
                row["SysFieldID"] = cfg.ColumnID;
                row["SysField"] = cfg.Source;
                row["SysFieldTip"] = cfg.Tip;
                row["IsRequired"] = cfg.IsRequired;
                dtSetSource.Rows.Add(row);
            }
        }

        /// <summary>
        /// Ignores param and returns the shared static configuration object, not a copy.
        /// </summary>
        public TableCfg GetTplCfg(ImportParam param)
        {
            return tplCfg;
        }

        /// <summary>
        /// Returns the template list, led by a system entry when isAddSys is true. With isCheckZT
        /// set, zt first goes through ImportUtils.CheckMustParam. Any exception there or while
        /// reading the folder (GetFiles throws when Template/Bill/{zt} does not exist) is logged
        /// and swallowed, and the entries gathered up to that point are returned.
        /// </summary>
        public List<ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            List<ImportTpl> list = new List<ImportTpl>();
            if (isAddSys)
            {
                list.Add(new ImportTpl
                {
                    TplName = "系统预置",
                    IsSys = true
                });
            }

            try
            {
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }

                DirectoryInfo directory = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (FileInfo file in directory.GetFiles())
                {
                    // The comparison is case-sensitive, so a file ending in ".XLS" is not listed.
                    if ((file.Extension == ".xls") || (file.Extension == ".xlsx"))
                    {
                        // TplName is the file name with its extension cut off, e.g. "a.xlsx" gives
                        // "a"; TplPath is the full path.
                        list.Add(new ImportTpl
                        {
                            TplName = file.Name.Substring(0, file.Name.Length - file.Extension.Length),
                            TplPath = file.FullName
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtils.WriteLog(exception, exception.ToString());
            }
            return list;
        }

        /// <summary>
        /// Validates dt and packages it for import. The return value is always a table for display:
        /// an empty table when dt is null, otherwise a copy of dt, which gains the status column at
        /// ordinal 0 once FilterData has run. errMsg is written only when something stops the
        /// import, and apiData is replaced only when every row passes.
        /// </summary>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            DataTable dtSource = new DataTable();
            if (dt != null)
            {
                dtSource = dt.Copy();
            }
            if ((dt == null) || (dt.Rows.Count == 0))
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                // The input is refused if it already has the status column, which tables produced
                // by FilterData and GetResultShow carry.
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                // FilterData adds the status column to dtSource in place, so a failing table still
                // comes back with its per-row messages while apiData is left untouched.
                if (!this.FilterData(cfg, ref dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportLigistModel>();
                    // With 1201 result rows, the loop below produces batches of 500, 500 and 201.
                    // With exactly 500 rows, the else branch sends one item holding dtResult
                    // itself.
                    if ((dtResult != null) && (dtResult.Rows.Count > maxColumn))
                    {
                        ImportLigistModel item = new ImportLigistModel
                        {
                            ZT = param.ZT,
                            User = param.User,
                            LoginMark = param.LoginMark
                        };
                        // Clone copies only the schema, so each batch starts empty with the same
                        // lowercase columns.
                        DataTable table = dtResult.Clone();
                        foreach (DataRow row in dtResult.Rows)
                        {
                            table.Rows.Add(row.ItemArray);
                            // When a batch fills, the item is added and a fresh item and table are
                            // started. With 1000 rows, the second fill leaves an empty table,
                            // which the check after the loop skips.
                            if (table.Rows.Count == maxColumn)
                            {
                                item.Orders = table;
                                apiData.Add(item);
                                item = new ImportLigistModel
                                {
                                    ZT = param.ZT,
                                    User = param.User,
                                    LoginMark = param.LoginMark
                                };
                                table = dtResult.Clone();
                            }
                        }
                        // Adds the last, partly filled batch, if there is one.
                        if ((table != null) && (table.Rows.Count > 0))
                        {
                            apiData.Add(new ImportLigistModel
                            {
                                ZT = param.ZT,
                                User = param.User,
                                LoginMark = param.LoginMark,
                                Orders = table
                            });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportLigistModel
                        {
                            ZT = param.ZT,
                            User = param.User,
                            LoginMark = param.LoginMark,
                            Orders = dtResult
                        });
                    }
                }
            }
            return dtSource;
        }

        /// <summary>
        /// Checks every row and cell against cfg without stopping at the first failure, so each
        /// source row gets a status text. dtResult gets one object-typed column per configured
        /// header, named by the lowercase Target, and receives the checked values. Returns false
        /// when any cell has an error.
        /// </summary>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // Renaming happens on this copy, so dtSource keeps the spreadsheet headers for
            // display. Row i of dtForCheck and row i of dtSource stay the same row.
            DataTable dtForCheck = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            // The status column is shown first. It is added after the copy, so dtForCheck never
            // contains it.
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool isPass = true;
            List<ColumnCfg> listSource = cfg.ColumnsData;
            dtResult = new DataTable();
            Type type = typeof(object);
            // Headers not found among the Source values keep their names. They stay in dtForCheck,
            // but the inner loop finds no config for them and skips them.
            foreach (DataColumn column in dtForCheck.Columns)
            {
                ColumnCfg col = listSource.Find(c => c.Source == column.ColumnName);
                if (col != null)
                {
                    column.ColumnName = col.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, type);
                }
            }
            for (int i = 0; i < dtForCheck.Rows.Count; i++)
            {
                DataRow row = dtForCheck.Rows[i];
                // Blank means DBNull, null or whitespace only. The "StoreName" lookup finds the
                // renamed "storename" column because DataTable column names match
                // case-insensitively when only one column fits. A blank-store row after the first
                // adds no result row, so its checked cells are written into the last result row
                // added. The first row never counts as blank, so dtResult has a row before
                // Rows[Count - 1] is used.
                bool isBlankStore = (i != 0) && ((((row["StoreName"] == DBNull.Value) || (row["StoreName"] == null)) || string.IsNullOrEmpty(row["StoreName"].ToString().Trim())));
                if (!isBlankStore)
                {
                    DataRow drResult = dtResult.NewRow();
                    dtResult.Rows.Add(drResult);
                }
                DataRow drSource = dtSource.Rows[i];
                // 8000 is only the starting capacity; the text can grow past it.
                StringBuilder errorCell = new StringBuilder(8000);
                for (int j = 0; j < dtForCheck.Columns.Count; j++)
                {
                    string fieldName = dtForCheck.Columns[j].ColumnName;
                    // Compares with the lowercase names given above, so only configured columns
                    // are checked.
                    ColumnCfg col = listSource.Find(c => c.Target.ToLower() == fieldName);
                    if (col != null)
                    {
                        if (isBlankStore && !listDetailCheck.Contains(col.Target))
                        {
                            continue;
                        }
                        // DBNull and null both become the empty string, which counts as an empty
                        // cell in every check below.
                        string value = ((row[j] != DBNull.Value) && (row[j] != null)) ? row[j].ToString() : string.Empty;
                        bool isEmpty = string.IsNullOrEmpty(value);
                        string source = col.Source;
                        StringBuilder errorInfo = new StringBuilder();
                        string errorTitle = string.Format("【{0}】列：", source);
                        object convertedValue = null;
                        // A MaxLength of 0 turns the length check off, and empty cells are never
                        // too long.
                        if (((col.MaxLength != 0) && !isEmpty) && (col.MaxLength < Encoding.Default.GetBytes(value).Length))
                        {
                            errorInfo.Append("数据长度超过了系统允许长度；");
                        }
                        // A DataType of Any is checked by pattern; other types go through
                        // CheckDataType, which may also give a converted value. Empty
                        // cells skip both checks.
                        if (col.DataType == DataType.None)
                        {
                            string regex = col.Regex;
                            if (!isEmpty && !Regex.IsMatch(value, regex))
                            {
                                errorInfo.Append("数据格式不对；");
                            }
                        }
                        else if (!(isEmpty || ImportUtils.CheckDataType(value, col.DataType, ref convertedValue)))
                        {
                            errorInfo.Append("数据类型不对；");
                        }
                        // A required empty cell is an error unless the column has an
                        // AlternateSource. In that case, the column's Tip text is reported only
                        // when the sheet has no column with that alternate name in lower case. The
                        // cell may therefore stay empty whenever the alternate column is present,
                        // whatever that column holds.
                        if (((col.IsRequired == 1) && string.IsNullOrEmpty(col.AlternateSource)) && isEmpty)
                        {
                            errorInfo.Append("不能为空；");
                        }
                        else if (((col.IsRequired == 1) && !string.IsNullOrEmpty(col.AlternateSource)) && isEmpty)
                        {
                            string alternateField = col.AlternateSource.ToLower();
                            if (dtForCheck.Columns.IndexOf(alternateField) < 0)
                            {
                                errorInfo.AppendFormat("{0};", col.Tip);
                            }
                        }
                        // Errors from all columns of a row are joined, each led by its header,
                        // e.g. 【门店名称】列：不能为空；
                        if (errorInfo.Length > 0)
                        {
                            errorCell.AppendFormat("{0}{1}", errorTitle, errorInfo.ToString());
                            isPass = false;
                        }
                        // Stores the value CheckDataType gave, if any; otherwise it stores the raw
                        // cell object. For a blank-store row this overwrites that column in the
                        // previous result row.
                        dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (convertedValue != null) ? convertedValue : row[fieldName];
                    }
                }
                // Every source row gets either the failure text or the success text, so the status
                // column has no empty cells after this loop.
                if (errorCell.Length > 0)
                {
                    drSource["导入结果"] = string.Format("验证失败:{0}", errorCell.ToString());
                }
                else
                {
                    drSource["导入结果"] = "验证成功";
                }
            }
            return isPass;
        }

        /// <summary>
        /// Builds the display table after an import call. It works on a copy of dtSource with a new
        /// status column first; cfg is not used. When result.Orders has entries, each Seq is a
        /// zero-based row index into that copy: that row gets its ErrorMsg, and every other row
        /// gets the success text. Without entries, every row gets one text, which is the failure
        /// text with result.Message when IsError is set and the success text otherwise.
        /// </summary>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, RelationResult result)
        {
            // dtSource must not already have the status column; adding a second column of that
            // name throws DuplicateNameException.
            DataTable table = dtSource.Copy();
            DataColumn column = new DataColumn("导入结果");
            column.DataType = typeof(string);
            table.Columns.Add(column);
            table.Columns["导入结果"].SetOrdinal(0);
            List<DataRow> list = new List<DataRow>();
            bool hasRealOrders = (result.Orders != null) && (result.Orders.Count > 0);
            if (hasRealOrders)
            {
                foreach (RelationImportInfo info in result.Orders)
                {
                    try
                    {
                        // A Seq that is not a number, or lies outside 0 to Rows.Count - 1, throws.
                        // The exception is logged and rethrown, so no table is returned.
                        table.Rows[Convert.ToInt32(info.Seq)]["导入结果"] = string.Format("导入失败：{0}", info.ErrorMsg);
                        list.Add(table.Rows[Convert.ToInt32(info.Seq)]);
                    }
                    catch (Exception exception)
                    {
                        LogUtils.WriteLog(exception, exception.ToString());
                        throw exception;
                    }
                }
            }
            string errorMsg = null;
            // errorMsg is written only in the branch without per-row entries; when entries exist,
            // IsError changes no row.
            if (result.IsError)
            {
                errorMsg = string.Format("导入失败：{0}", result.Message);
            }
            else if (!hasRealOrders)
            {
                errorMsg = "导入成功";
            }
            foreach (DataRow row in table.Rows)
            {
                if (!hasRealOrders)
                {
                    row["导入结果"] = errorMsg;
                }
                else if (!list.Exists(c => c == row))
                {
                    row["导入结果"] = "导入成功";
                }
            }
            return table;
        }

        /// <summary>
        /// Writes a one-sheet .xls workbook in NPOI's HSSF (binary Excel) format and returns its
        /// full path. The only row is a header row with one centred cell per cfg entry, in list
        /// order. directoryPath is created when missing.
        /// </summary>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            NPOI.HSSF.UserModel.HSSFWorkbook workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet("门店导入明细");
            NPOI.SS.UserModel.IRow row = sheet.CreateRow(0);
            NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
            NPOI.SS.UserModel.IFont font = workbook.CreateFont();
            font.Color = NPOI.HSSF.Util.HSSFColor.Black.Index;
            cellStyle.SetFont(font);
            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            row.HeightInPoints = 25f;
            int index = 0;
            // maxLength is a running maximum, so no column is narrower than any column before it.
            int maxLength = 0;
            foreach (TplCfg item in cfg)
            {
                string customName = item.CustomName;
                int byteCount = Encoding.Default.GetByteCount(customName);
                maxLength = (maxLength < byteCount) ? byteCount : maxLength;
                // Widths are in 1/256 of a character, so each byte adds 256. Headers of 8, 4 and
                // 12 bytes give widths 2048, 2048 and 3072.
                int columnWidth = 256 * maxLength;
                sheet.SetColumnWidth(index, columnWidth);
                NPOI.SS.UserModel.ICell cell = row.CreateCell(index);
                cell.CellStyle = cellStyle;
                cell.SetCellType(NPOI.SS.UserModel.CellType.String);
                cell.SetCellValue(customName);
                index++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            // The file name is tplName plus ".xls". A file already at that path is replaced.
            string path = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                workbook.Write(stream);
            }
            return path;
        }

        /// <summary>
        /// Same layout as the list overload, but the header text is the dictionary values in
        /// enumeration order (keys are not used).
        /// </summary>
        public string CreateTplXls(string directoryPath, IDictionary<int, string> cfg, string tplName)
        {
            NPOI.HSSF.UserModel.HSSFWorkbook workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet("门店导入明细");
            NPOI.SS.UserModel.IRow row = sheet.CreateRow(0);
            NPOI.SS.UserModel.ICellStyle cellStyle = workbook.CreateCellStyle();
            NPOI.SS.UserModel.IFont font = workbook.CreateFont();
            font.Color = NPOI.HSSF.Util.HSSFColor.Black.Index;
            cellStyle.SetFont(font);
            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            row.HeightInPoints = 25f;
            int index = 0;
            int maxLength = 0;
            // Widths again follow the running maximum of Encoding.Default byte counts: values of 6
            // and then 3 bytes both get width 1536.
            foreach (KeyValuePair<int, string> pair in cfg)
            {
                var customName = pair.Value;
                int byteCount = Encoding.Default.GetByteCount(customName);
                maxLength = (maxLength < byteCount) ? byteCount : maxLength;
                int columnWidth = 256 * maxLength;
                sheet.SetColumnWidth(index, columnWidth);
                NPOI.SS.UserModel.ICell cell = row.CreateCell(index);
                cell.CellStyle = cellStyle;
                cell.SetCellType(NPOI.SS.UserModel.CellType.String);
                cell.SetCellValue(customName);
                index++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            // As in the list overload, an existing file at this path is replaced, because the
            // stream opens with FileMode.Create.
            string path = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                workbook.Write(stream);
            }
            return path;
        }
    }
}
