/*
 * Validates a suite import sheet against a fixed nine-column template, turns the valid rows into
 * request batches, and later maps the server's per-row results back onto the sheet. The static
 * constructor builds the shared template config. GetTplCfg hands that config out, and callers pass
 * it back to ConvertData as cfg. ConvertData rejects empty or already-processed tables and runs
 * FilterData, which renames columns to lower-case targets, fills in continuation rows and checks
 * each cell. It then splits the converted rows into ImportLigistModel batches of at most maxColumn
 * rows. GetResultShow uses each failed order's Seq as a row index to write a result per row, while
 * GetCurrentTpl and the two CreateTplXls overloads list and write template workbooks on disk.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections.Generic;
using System.Text;
using CallaRa.Import.Utils;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using System.Linq;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// 套餐导入业务处理类
    /// </summary>
    public class SuiteBLL
    {
        /// <summary>
        /// Shared by every instance of the class; built once in the static constructor and returned
        /// as is by GetTplCfg.
        /// </summary>
        private static TableCfg tplCfg;

        /// <summary>
        /// Used as the sheet name in the template config and in the workbooks written by both
        /// CreateTplXls overloads.
        /// </summary>
        private const string sheetName = "套餐导入";
        //常量
        private const int maxColumn = 5000;
        /// <summary>
        /// Byte limit given to every template column; FilterData reports any cell whose
        /// Encoding.Default byte count exceeds it.
        /// </summary>
        private const int maxColumnName = 100;
        private const string filedXmlPath = "ProfileImport/Fields/Field";

        #region 工作表字段的配置
        /// <summary>
        /// Runs once, before the class is first used. ColumnID follows the template column order
        /// from 1 to 9, and only SuiteCode, SuiteName, GoodsCode and Qty are marked required. No
        /// column configured here sets Tip, AlternateSource or Regex.
        /// </summary>
        static SuiteBLL()
        {
            // On continuation rows, which take their suite code from the row above, only these
            // targets are still checked and copied; the other five columns are skipped on those
            // rows.
            listDetailCheck = new List<string>() { "SuiteCode", "SuiteName", "GoodsCode", "Qty" };
            tplCfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                SheetName = sheetName
            };
            #region 套餐信息
            // Source is the header text expected in the sheet and is matched exactly against
            // DataTable column names in FilterData; Target, lower-cased, becomes the output column
            // name.
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 1,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "套餐编号",
                Target = "SuiteCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 2,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "套餐名称",
                Target = "SuiteName"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 3,
                MaxLength = maxColumnName,
                Source = "套餐单位",
                Target = "UnitName"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 4,
                MaxLength = maxColumnName,
                Source = "打印配置",
                Target = "PrintType"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 5,
                MaxLength = maxColumnName,
                Source = "备注",
                Target = "Remark"
            });
            // Columns 6 to 9 describe one goods line of a suite, so a single suite can span
            // several sheet rows.
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 6,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "商品编号",
                Target = "GoodsCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 7,
                MaxLength = maxColumnName,
                Source = "SKU编号",
                Target = "SkuCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 8,
                MaxLength = maxColumnName,
                IsRequired = 1,
                Source = "数量",
                Target = "Qty"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 9,
                MaxLength = maxColumnName,
                Source = "单价",
                Target = "Price"
            });

            #endregion

            //表格数据源
            dtSetSource = new DataTable();
            // Display table describing the template, with one row per configured column in
            // ColumnID order.
            dtSetSource.Columns.Add("Required", typeof(string));
            dtSetSource.Columns.Add("SysFieldID", typeof(string));
            dtSetSource.Columns.Add("SysField", typeof(string));
            dtSetSource.Columns.Add("SysFieldTip", typeof(string));
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField", typeof(string));
            foreach (var col in tplCfg.ColumnsData)
            {
                DataRow dr = dtSetSource.NewRow();
                // Mandatory columns are marked with an asterisk, and the numeric IsRequired flag
                // is kept alongside it.
                dr["Required"] = col.IsRequired == 1 ? "*" : string.Empty;
                dr["SysFieldID"] = col.ColumnID;
                dr["SysField"] = col.Source;
                dr["SysFieldTip"] = col.Tip;
                dr["IsRequired"] = col.IsRequired;
                dtSetSource.Rows.Add(dr);
            }
        }
        #endregion
        /// <summary>
        /// 获取导入模版配置
        /// </summary>
        /// <returns></returns>
        public TableCfg GetTplCfg(ImportParam param)
        {
            // param is not used. Every caller receives the same shared instance, so a change made
            // through it is seen by all later calls.
            return tplCfg;
        }
        /// <summary>
        /// 获取当前模版
        /// </summary>
        /// <param name="zt">公司编号</param>
        /// <returns></returns>
        public List<ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            // When isAddSys is set, a preset entry with no path goes first, so it is listed ahead
            // of the template files found on disk.
            List<ImportTpl> lst = new List<ImportTpl>();
            if (isAddSys)
            {
                lst.Add(new ImportTpl()
                {
                    TplName = "系统预置",
                    IsSys = true
                });
            }
            try
            {
                #region 与公司有关客户自定义
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }
                // Looks in Template/Bill/<zt> below the application base directory. If the folder
                // is missing, GetFiles throws, the catch below logs it, and only the preset entry
                // (if any) is returned.
                DirectoryInfo dy = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (FileInfo f in dy.GetFiles())
                {
                    // The extension comparison is exact and case-sensitive, so a file ending in
                    // ".XLS" is not listed.
                    if (f.Extension == ".xls" || f.Extension == ".xlsx")
                    {
                        // The template name is the file name without its extension: "Suites.xlsx"
                        // gives "Suites".
                        lst.Add(new ImportTpl()
                        {
                            TplName = f.Name.Substring(0, f.Name.Length - f.Extension.Length),
                            TplPath = f.FullName
                        });
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown; the caller gets whatever entries were
                // collected before the error.
                CallaRa.Import.Utils.LogUtils.WriteLog(e, e.ToString());
            }
            return lst;

        }
        #region 数据转换
        /// <summary>
        /// Assigned in the static constructor and only read afterwards.
        /// </summary>
        private static readonly List<string> listDetailCheck;
        private static DataTable dtSetSource;
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            // When dt is null the result is an empty table. Otherwise it is a copy, so the verdict
            // column is added to the copy and never to the caller's table.
            DataTable dtResult = new DataTable();
            if (dt != null)
            {
                dtResult = dt.Copy();
            }
            // No rows means nothing to import. An existing 导入结果 column means the table has already
            // been processed. On these paths and on a validation failure, apiData is left as the
            // caller passed it.
            if (dt == null || dt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                errMsg = "数据已导入。";
            }
            else
            {

                DataTable newDtResult = null;
                // FilterData adds and fills the 导入结果 column in dtResult, and returns the converted
                // rows, with lower-case target column names, in newDtResult.
                if (!FilterData(cfg, out newDtResult, ref dtResult))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    // apiData is replaced only after every row has passed validation.
                    apiData = new List<ImportLigistModel>();
                    #region 面单数据
                    // Splits the rows into batches of maxColumn rows, each carrying the same ZT,
                    // User and LoginMark. For example, 12000 rows give batches of 5000, 5000 and
                    // 2000, while exactly 10000 rows give two full batches and nothing after them.
                    if (newDtResult != null && newDtResult.Rows.Count > maxColumn)
                    {
                        ImportLigistModel newOrder = new ImportLigistModel()
                        {
                            ZT = param.ZT,
                            User = param.User,
                            LoginMark = param.LoginMark
                        };
                        // Clone copies only the schema, so each batch starts empty with the same
                        // columns.
                        DataTable newDt = newDtResult.Clone();
                        foreach (DataRow dr in newDtResult.Rows)
                        {
                            newDt.Rows.Add(dr.ItemArray);
                            // Once a batch is full it is stored, and a fresh model and table are
                            // started for the following rows.
                            if (newDt.Rows.Count == maxColumn)
                            {
                                newOrder.Orders = newDt;
                                apiData.Add(newOrder);
                                newOrder = new ImportLigistModel()
                                {
                                    ZT = param.ZT,
                                    User = param.User,
                                    LoginMark = param.LoginMark
                                };
                                newDt = new DataTable();
                                newDt = newDtResult.Clone();
                            }
                        }
                        // Adds the last, partial batch. This step is skipped when the row count is
                        // an exact multiple of maxColumn, because the final table is then empty.
                        if (newDt != null && newDt.Rows.Count > 0)
                        {
                            apiData.Add(new ImportLigistModel()
                            {
                                ZT = param.ZT,
                                User = param.User,
                                LoginMark = param.LoginMark,
                                Orders = newDt
                            });
                        }
                    }
                    else
                    {
                        // Up to maxColumn rows are sent as a single batch that holds the whole
                        // converted table.
                        apiData.Add(new ImportLigistModel()
                        {
                            ZT = param.ZT,
                            User = param.User,
                            LoginMark = param.LoginMark,
                            Orders = newDtResult
                        });
                    }

                    #endregion
                }
            }
            // This is the table callers display; when FilterData ran, it carries a 导入结果 verdict on
            // every row.
            return dtResult;
        }
        /// <summary>
        /// 过滤并验证数据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg cfg, out DataTable dtResult, ref DataTable dtSource)
        {
            #region  单条数据
            // The work copy is the one whose columns get renamed. dtSource keeps its original
            // headers and gains the result column at position 0, so row i in both tables is the
            // same sheet row.
            DataTable dtResource = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool finalPass = true;
            List<ColumnCfg> lstCols = cfg.ColumnsData;
            //过滤后数据

            dtResult = new DataTable();
            // Output columns are typed object so that converted values of any type can be stored
            // in them.
            Type t = typeof(object);
            foreach (DataColumn column in dtResource.Columns)
            {
                // Header matching is exact. Sheet columns that match no Source are left out of the
                // output and keep their original names in dtResource.
                ColumnCfg newCols = lstCols.Find(c => c.Source == column.ColumnName);
                if (newCols != null)
                {
                    column.ColumnName = newCols.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, t);
                }
            }
            for (int i = 0; i < dtResource.Rows.Count; i++)
            {
                DataRow drRow = dtResource.Rows[i];
                bool isSkuTail = false;//按照货号比对,过滤数据
                // A row after the first with an empty suite code continues the previous suite as a
                // detail row and takes that suite's code and name from the row above. "SuiteCode"
                // finds the renamed "suitecode" column because DataTable falls back to a
                // case-insensitive name match. The sheet must contain the 套餐编号 column, otherwise
                // this lookup throws.
                if (i != 0 && drRow["SuiteCode"] == DBNull.Value)
                {
                    // Row i-1 has already been filled in if it was itself a continuation row, so a
                    // run of empty codes inherits the last code present: codes A, empty, empty
                    // become A, A, A.
                    isSkuTail = true;
                    drRow["SuiteCode"] = dtResource.Rows[i - 1]["SuiteCode"];
                    drRow["SuiteName"] = dtResource.Rows[i - 1]["SuiteName"];
                }
                #region 不是明细表或明细不需要检测的字段
                // Every sheet row opens its own output row, so the server's Seq is the sheet row.
                DataRow newRow = dtResult.NewRow();
                dtResult.Rows.Add(newRow);
                #endregion
                #region 必填 取值范围
                // Row i of dtSource receives the validation message for this sheet row.
                DataRow dr = dtSource.Rows[i];
                StringBuilder sbErrMsg = new StringBuilder(8000);
                //循环需要整理的数据列
                for (int j = 0; j < dtResource.Columns.Count; j++)
                {
                    // Configured columns now carry their lower-case target names; any other column
                    // finds no config below and is skipped.
                    string fieldName = dtResource.Columns[j].ColumnName;
                    #region 通用处理
                    ColumnCfg newCols = lstCols.Find(c => c.Target.ToLower() == fieldName);
                    if (newCols != null)
                    {
                        // Normal rows check every configured column, but continuation rows check
                        // only the four in listDetailCheck. As a result, UnitName, PrintType,
                        // Remark, SkuCode and Price stay empty in a continuation row's output.
                        if (!isSkuTail || (listDetailCheck.Contains(newCols.Target)))
                        {
                            #region 通用处理
                            // DBNull and null both become an empty string. An empty value skips
                            // the length, format and type checks and only matters to the required
                            // check.
                            string val = drRow[j] != DBNull.Value && drRow[j] != null ? drRow[j].ToString() : string.Empty;
                            bool isNullOrEmptyVal = string.IsNullOrEmpty(val);
                            string sourceColName = newCols.Source;
                            StringBuilder sbErrMsgCell = new StringBuilder();
                            string errMsgPrefix = string.Format("【{0}】列：", sourceColName);
                            object newval = null;
                            //检查长度 
                            if (newCols.MaxLength != 0 && !isNullOrEmptyVal && newCols.MaxLength < System.Text.Encoding.Default.GetBytes(val).Length)
                            {
                                // MaxLength counts Encoding.Default bytes rather than characters,
                                // so a character that encodes to several bytes uses up several
                                // units of the limit.
                                sbErrMsgCell.Append("数据长度超过了系统允许长度；");
                            }
                            //检查用户输入的数据
                            if (newCols.DataType == DataType.None)//检测是否符合正则表达式
                            {
                                // A column without a DataType is checked against its Regex
                                // pattern. A typed column goes through ImportUtils.CheckDataType
                                // instead, which can hand back a converted value in newval.
                                string reg = newCols.Regex;
                                if (!isNullOrEmptyVal && !Regex.IsMatch(val, reg))
                                {
                                    sbErrMsgCell.Append("数据格式不对；");
                                }
                            }
                            else if (!isNullOrEmptyVal && !ImportUtils.CheckDataType(val, newCols.DataType, ref newval))//类型不匹配
                            {
                                sbErrMsgCell.Append("数据类型不对；");
                            }
                            //必填列检查是否为空
                            if ((newCols.IsRequired == 1 && string.IsNullOrEmpty(newCols.AlternateSource)) && isNullOrEmptyVal)
                            {
                                // A required column that has no AlternateSource must hold a value.
                                sbErrMsgCell.Append("不能为空；");
                            }
                            else if ((newCols.IsRequired == 1 && !string.IsNullOrEmpty(newCols.AlternateSource)) && isNullOrEmptyVal)
                            {
                                // With an AlternateSource set, an empty cell is reported with the
                                // column's Tip only when the alternate column is absent from the
                                // sheet; if that column is present, its value is not read here.
                                string dptAlterLower = newCols.AlternateSource.ToLower();
                                if (dtResource.Columns.IndexOf(dptAlterLower) < 0)
                                {
                                    sbErrMsgCell.AppendFormat("{0};", newCols.Tip);
                                }
                            }

                            #endregion
                            // All problems found in one cell are joined after a single 【header】
                            // prefix, and any failing cell makes the whole sheet fail.
                            if (sbErrMsgCell.Length > 0)
                            {
                                sbErrMsg.AppendFormat("{0}{1}", errMsgPrefix, sbErrMsgCell.ToString());
                                finalPass = false;
                            }
                            // Writes into the output row this sheet row opened.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = newval != null ? newval : drRow[fieldName];
                        }
                    }
                    #endregion
                }
                // Every row gets a verdict, passing rows included, so the returned table shows
                // exactly which rows need fixing.
                dr["导入结果"] = sbErrMsg.Length > 0 ? string.Format("验证失败:{0}", sbErrMsg.ToString()) : "验证成功";
                #endregion
            }
            // All rows are checked even after a failure, so every error is reported in a single
            // pass.
            return finalPass;
            #endregion

        }
        #endregion
        /// <summary>
        /// 获取结果视图
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtSource"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, RelationResult result)
        {
            // Works on a copy with the result column placed first, so the caller's table stays
            // unchanged.
            DataTable dtResult = dtSource.Copy();
            DataColumn colErrMsg = new DataColumn("导入结果");
            colErrMsg.DataType = typeof(string);
            dtResult.Columns.Add(colErrMsg);
            dtResult.Columns["导入结果"].SetOrdinal(0);
            List<DataRow> lstErrRow = new List<DataRow>();
            // Orders holds the per-row errors returned by the server.
            bool isBillResult = result.Orders != null && result.Orders.Count > 0;
            if (isBillResult)
            {
                foreach (RelationImportInfo errOrder in result.Orders)
                {
                    try
                    {
                        // Seq is used directly as a zero-based row index, which matches the
                        // one-output-row-per-sheet-row rule in FilterData. A Seq outside the table
                        // throws, and the exception is logged and rethrown to the caller.
                        dtResult.Rows[Convert.ToInt32(errOrder.Seq)]["导入结果"] = string.Format("导入失败：{0}", errOrder.ErrorMsg);
                        lstErrRow.Add(dtResult.Rows[Convert.ToInt32(errOrder.Seq)]);
                    }
                    catch (Exception e)
                    {
                        CallaRa.Import.Utils.LogUtils.WriteLog(e, e.ToString());
                        throw e;
                    }
                }
            }
            // When there is no order list, every row gets the same message: the server's failure
            // message if IsError is set, otherwise 导入成功. When an order list exists, msg is not
            // used.
            var msg = result.IsError ? string.Format("导入失败：{0}", result.Message) : isBillResult ? null : "导入成功";
            foreach (DataRow row in dtResult.Rows)
            {
                if (!isBillResult)
                {
                    row["导入结果"] = msg;
                }
                else if (!lstErrRow.Exists(c => { return c == row; }))
                {
                    // Rows not named by any failed order are marked successful; rows that were
                    // named keep their failure text.
                    row["导入结果"] = "导入成功";
                }
            }
            return dtResult;

        }
       
        #region 数据模版生成
        /// <summary>
        /// 生成模版XLS文件
        /// </summary>
        /// <returns></returns>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            #region Excel工作表
            // HSSFWorkbook writes the older binary Excel format, which matches the .xls extension
            // given to the file below.
            HSSFWorkbook hssfworkbook = new HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = hssfworkbook.CreateSheet(sheetName);
            // Only a header row is written; the template contains no data rows.
            NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(0); //生成第一行单元格

            // One style is shared by all header cells: a black font, centred horizontally and
            // vertically.
            ICellStyle headerStyle = hssfworkbook.CreateCellStyle();
            IFont newFont = hssfworkbook.CreateFont();
            newFont.Color = HSSFColor.Black.Index;
            headerStyle.SetFont(newFont);
            headerStyle.Alignment = HorizontalAlignment.Center;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;
            headerRow.HeightInPoints = 25;

            int i = 0;
            int maxLength = 0;
            // Writes one header cell per entry, in list order starting at column 0, using
            // CustomName as the header text.
            foreach (TplCfg tp in cfg)
            {
                #region 表头
                string columnName = tp.CustomName;
                int byteCount = System.Text.Encoding.Default.GetByteCount(columnName);
                maxLength = maxLength < byteCount ? byteCount : maxLength;
                // Width is in 1/256 of a character. maxLength is a running maximum, so each column
                // is as wide as the widest header so far: headers of 8 then 4 bytes both get 2048.
                // NPOI rejects widths above 255 characters.
                int columnWidth = 256 * maxLength;
                sheet.SetColumnWidth(i, columnWidth);

                NPOI.SS.UserModel.ICell fromCell = headerRow.CreateCell(i);
                fromCell.CellStyle = headerStyle;
                fromCell.SetCellType(CellType.String);
                fromCell.SetCellValue(columnName);
                i++;
                #endregion
            }
            #endregion
            // Creates the folder, including any missing parents, before the file is written.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string tplFileName = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            // FileMode.Create replaces an existing file of the same name instead of failing.
            using (FileStream fs = new FileStream(tplFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                hssfworkbook.Write(fs);
            }//写入Excel文件
            // Returns the full path of the written file.
            return tplFileName;
        }
        #endregion
        #region 通用方法
        /// <summary>
        /// 生成模版XLS文件
        /// </summary>
        /// <returns></returns>
        public string CreateTplXls(string directoryPath, IDictionary<int, string> cfg, string tplName)
        {
            #region Excel工作表
            // Same as the TplCfg overload, except that headers come from the dictionary values in
            // its enumeration order and the keys are not used.
            HSSFWorkbook hssfworkbook = new HSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = hssfworkbook.CreateSheet(sheetName);
            NPOI.SS.UserModel.IRow headerRow = sheet.CreateRow(0); //生成第一行单元格

            ICellStyle headerStyle = hssfworkbook.CreateCellStyle();
            IFont newFont = hssfworkbook.CreateFont();
            newFont.Color = HSSFColor.Black.Index;
            headerStyle.SetFont(newFont);
            headerStyle.Alignment = HorizontalAlignment.Center;
            headerStyle.VerticalAlignment = VerticalAlignment.Center;
            headerRow.HeightInPoints = 25;

            int i = 0;
            int maxLength = 0;
            // Each pair's value becomes the next header, with columns counted from 0 as in the
            // other overload.
            foreach (KeyValuePair<int, string> tp in cfg)
            {
                #region 表头
                string columnName = tp.Value;
                int byteCount = System.Text.Encoding.Default.GetByteCount(columnName);
                maxLength = maxLength < byteCount ? byteCount : maxLength;
                // Width follows the same running maximum of header byte counts as the other
                // overload.
                int columnWidth = 256 * maxLength;
                sheet.SetColumnWidth(i, columnWidth);

                NPOI.SS.UserModel.ICell fromCell = headerRow.CreateCell(i);
                fromCell.CellStyle = headerStyle;
                fromCell.SetCellType(CellType.String);
                fromCell.SetCellValue(columnName);
                i++;
                #endregion
            }
            #endregion
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string tplFileName = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            // An existing template with the same name is overwritten.
            using (FileStream fs = new FileStream(tplFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                hssfworkbook.Write(fs);
            }//写入Excel文件
            // Returns the full path of the written file.
            return tplFileName;
        }
        #endregion


    }
}
