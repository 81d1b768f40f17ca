/*
 * Validates an Excel sheet of shop-goods mappings against a fixed eight-column template, splits
 * the valid rows into upload batches, maps the server's per-row results back onto the sheet, and
 * writes blank .xls templates. The static constructor builds the shared template config, which
 * GetTplCfg hands out and ConvertData then receives as cfg. ConvertData calls FilterData to rename
 * recognised columns, check each cell and stamp a result column on a copy of the sheet. Only when
 * every row passes does it cut the converted rows into ImportLigistModel batches. GetResultShow
 * later writes each row's outcome from a RelationResult into a result column on a copy of the
 * sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using CallaRa.Import.Model;
using CallaRa.Import.Utils;
using CallaRa.Import.Model.Bill;

namespace CallaRa.Import.BLL
{
    public class RelationBLL
    {
        /// <summary>
        /// The single template config for the class, built once in the static constructor and
        /// returned by GetTplCfg as the same instance on every call, so any change a caller makes
        /// to it is seen by all later callers.
        /// </summary>
        private static TableCfg tplCfg;
        private const string sheetName = "导出数据";
        /// <summary>
        /// Used in ConvertData as the number of rows per upload batch, not as a column count.
        /// </summary>
        private const int maxColumn = 5000;
        /// <summary>
        /// Default byte limit for most template columns; FilterData compares it with the encoded
        /// byte count, not the character count.
        /// </summary>
        private const int maxColumnName = 100;
        private const string filedXmlPath = "ProfileImport/Fields/Field";

        /// <summary>
        /// Targets still checked on a row that adds no result row of its own (isSetupSetName in
        /// FilterData); every other column on such a row is skipped.
        /// </summary>
        private static readonly List<string> listDetailCheck = new List<string> { "EShopGoodsName" };
        /// <summary>
        /// One row per template column, with a "*" marker for required fields; CustomField is never
        /// filled here.
        /// </summary>
        private static DataTable dtSetSource;

        static RelationBLL()
        {
            // The Source values are the Chinese sheet headers that FilterData matches exactly, and
            // the Target values become the lowercase column names of the converted table.
            tplCfg = new TableCfg() { ColumnsData = new List<ColumnCfg>(), SheetName = sheetName };

            // The goods name is the only required column and, at 200 bytes, has a larger limit
            // than the rest.
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = 200, IsRequired = 1, Source = "网店商品名称", Target = "EShopGoodsName" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 2, MaxLength = maxColumnName, Source = "网店商品属性", Target = "EShopSKUName" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = maxColumnName, Source = "网店商家编码", Target = "MCCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 4, MaxLength = maxColumnName, Source = "套餐编号", Target = "SuiteCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 5, MaxLength = maxColumnName, Source = "商品编号", Target = "GoodsCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 6, MaxLength = maxColumnName, Source = "SKU编号", Target = "SKUCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 7, MaxLength = maxColumnName, Source = "对应单位", Target = "UnitName" });
            // Quantity is held to 5 bytes, so "123456" fails the length check.
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 8, MaxLength = 5, Source = "对应数量", Target = "Qty", IsAllowNegtive = false });

            dtSetSource = new DataTable();
            dtSetSource.Columns.Add("Required");
            dtSetSource.Columns.Add("SysFieldID");
            dtSetSource.Columns.Add("SysField");
            dtSetSource.Columns.Add("SysFieldTip");
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField");
            foreach (ColumnCfg col in tplCfg.ColumnsData)
            {
                DataRow dr = dtSetSource.NewRow();
                dr["Required"] = col.IsRequired == 1 ? "*" : string.Empty;
                dr["SysFieldID"] = col.ColumnID;
                dr["SysField"] = col.Source;
                dr["SysFieldTip"] = col.Tip;
                dr["IsRequired"] = col.IsRequired;
                dtSetSource.Rows.Add(dr);

            }
        }

        /// <summary>
        /// 获取导入模板，电商订单进销存不存在自定义模板功能
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public TableCfg GetTplCfg(ImportParam param)
        {
            // Ignores param and returns the shared static config.
            return tplCfg;
        }

        /// <summary>
        /// 获取当前订单的模板列表
        /// </summary>
        /// <param name="zt"></param>
        /// <param name="isAddSys">是否增加系统预置项</param>
        /// <param name="isCheckZT"></param>
        /// <returns></returns>
        public List<ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            List<ImportTpl> retTplList = new List<ImportTpl>();
            // The "系统预置" entry, when requested, is always first and has no TplPath.
            if (isAddSys)
            {
                retTplList.Add(new ImportTpl() { TplName = "系统预置", IsSys = true });
            }
            try
            {
                // The check sits inside the try, so if it throws, the exception is only logged and
                // the list built so far is returned.
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }

                // Templates are read from Template/Bill/{zt} under the application base directory;
                // if that folder is missing, GetFiles throws, which is logged and yields just the
                // preset entry, if any.
                DirectoryInfo dr = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (FileInfo f in dr.GetFiles())
                {
                    // The extension comparison is case-sensitive, so a file ending in ".XLS" is
                    // not listed.
                    if (f.Extension == ".xls" || f.Extension == ".xlsx")
                    {
                        // The display name is the file name without its extension, for example
                        // "淘宝.xlsx" becomes "淘宝".
                        retTplList.Add(new ImportTpl() { TplName = f.Name.Substring(0, f.Name.Length - f.Extension.Length), TplPath = f.FullName });
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
            }
            return retTplList;
        }

        /// <summary>
        /// Returns a copy of the sheet for display and reports through the ref parameters: errMsg
        /// is set on empty, already-imported or invalid input and left untouched on success, and
        /// apiData is replaced with the batches only when validation passes.
        /// </summary>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            DataTable dtSrc = new DataTable();
            if (dt != null)
            {
                // A copy is taken so that the result column FilterData adds does not alter the
                // caller's table; on null input an empty table is returned.
                dtSrc = dt.Copy();
            }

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
                DataTable dtNew = null;
                // FilterData adds the result column to dtSrc and fills it for every row even when
                // it fails, so the returned copy shows the reason for each row.
                if (!FilterData(cfg, ref dtNew, ref dtSrc))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportLigistModel>();
                    // Only more than maxColumn rows are split: 12001 rows give batches of 5000,
                    // 5000 and 2001, while exactly 5000 rows go as one batch through the else
                    // branch.
                    if (dtNew != null && dtNew.Rows.Count > maxColumn)
                    {
                        ImportLigistModel model = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                        DataTable dtClone = dtNew.Clone();
                        foreach (DataRow dr in dtNew.Rows)
                        {
                            // ItemArray copies the values into the clone, which has the same
                            // columns as dtNew, so each batch owns its own rows.
                            dtClone.Rows.Add(dr.ItemArray);
                            if (dtClone.Rows.Count == maxColumn)
                            {
                                model.Orders = dtClone;
                                apiData.Add(model);

                                // A new model and an empty clone start the next batch, so earlier
                                // batches keep their full tables.
                                model = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                                dtClone = new DataTable();
                                dtClone = dtNew.Clone();
                            }
                        }
                        // Sends the rows left over after the last full batch, with a freshly built
                        // model.
                        if (dtClone != null && dtClone.Rows.Count > 0)
                        {
                            apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = dtClone });
                        }
                    }
                    else
                    {
                        apiData.Add(
                            new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = dtNew });
                    }
                }
            }

            return dtSrc;
        }

        /// <summary>
        /// 数据验证
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // dtOld is a copy that gets renamed and, for continuation rows, changed goods names,
            // while dtSource keeps the sheet's original headers and values for display.
            DataTable dtOld = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string)); ;
            // Ordinal 0 makes the result the first column that is shown.
            dtSource.Columns["导入结果"].SetOrdinal(0);

            bool isOk = true;

            List<ColumnCfg> colCfgs = cfg.ColumnsData;
            dtResult = new DataTable();

            Type objectType = typeof(object);
            // Headers that match no template Source keep their names and get no column in
            // dtResult, so later checks skip them.
            foreach (DataColumn col in dtOld.Columns)
            {
                ColumnCfg colCfg = colCfgs.Find((ColumnCfg c) => { return c.Source == col.ColumnName; });
                if (colCfg != null)
                {
                    // Renaming to the lowercase Target lets the cell loop find the config by
                    // Target and address dtResult by the same name.
                    col.ColumnName = colCfg.Target.ToLower();
                    dtResult.Columns.Add(col.ColumnName, objectType);
                }
            }

            //数据验证
            for (int rowIndex = 0; rowIndex < dtOld.Rows.Count; rowIndex++)
            {
                // dtOld, dtSource and the sheet share row order, so rowIndex addresses the same
                // row in all three.
                DataRow dr = dtOld.Rows[rowIndex];
                bool isSetupSetName = false;

                // A row whose goods name is empty (other than the first) continues the goods above
                // it: it takes that goods name and is then checked and sent as its own result row,
                // so the server's Seq is the sheet row. The lookup by "EShopGoodsName" finds the
                // renamed lowercase column because DataTable falls back to a case-insensitive name
                // match. The sheet must therefore contain the goods name column.
                if (rowIndex > 0 && dr["EShopGoodsName"] == DBNull.Value)
                {
                    dr["EShopGoodsName"] = dtOld.Rows[rowIndex - 1]["EShopGoodsName"];
                }
                if (rowIndex == 0 || dr["EShopGoodsName"] != DBNull.Value)
                {
                    // Each accepted sheet row adds one result row, and the cell loop below always
                    // writes into the last result row.
                    DataRow drResult = dtResult.NewRow();
                    dtResult.Rows.Add(drResult);
                }
                else
                {
                    // No result row is added here, so this row's goods name is written into the
                    // previous result row.
                    isSetupSetName = true;
                }

                DataRow drSrc = dtSource.Rows[rowIndex];
                // Errors for all columns of the row collect here and become the row's text in the
                // result column.
                var sb = new StringBuilder(8000);
                for (int cellIndex = 0; cellIndex < dtOld.Columns.Count; cellIndex++)
                {
                    string fieldName = dtOld.Columns[cellIndex].ColumnName;

                    ColumnCfg colCfg = colCfgs.Find((ColumnCfg c) => { return c.Target.ToLower() == fieldName; });
                    if (colCfg != null)
                    {
                        // On such a row only the targets in listDetailCheck are checked and
                        // copied.
                        if (!isSetupSetName || listDetailCheck.Contains(colCfg.Target))
                        {
                            // DBNull and null are both treated as an empty string, so an empty
                            // cell skips the length and format checks and fails only as a required
                            // field.
                            string strvalue = dr[cellIndex] != DBNull.Value && dr[cellIndex] != null ? dr[cellIndex].ToString() : string.Empty;
                            bool isNullorEmpty = string.IsNullOrEmpty(strvalue);
                            string srcFieldName = colCfg.Source;

                            StringBuilder currentMsg = new StringBuilder();
                            string regMsg = string.Format("【{0}】列：", srcFieldName);
                            object parseResult = null;

                            if (colCfg.MaxLength != 0 && !isNullorEmpty)
                            {
                                // The byte count depends on Encoding.Default, so a character that
                                // encodes to several bytes counts more than once against
                                // MaxLength.
                                if (colCfg.MaxLength < Encoding.Default.GetBytes(strvalue).Length)
                                {
                                    currentMsg.Append(string.Format("数据长度超过了系统允许长度({0}字节)；", colCfg.MaxLength));
                                }
                            }

                            // Columns without a data type are checked against their Regex; typed
                            // columns go to ImportUtils.CheckDataType, whose converted value, if
                            // any, replaces the raw text in dtResult.
                            if (colCfg.DataType == Model.Enumeration.DataType.None)
                            {
                                string regex = colCfg.Regex;
                                if (!isNullorEmpty && !System.Text.RegularExpressions.Regex.IsMatch(strvalue, regex))
                                {
                                    currentMsg.Append("数据格式不对；");
                                }
                            }
                            else if (!isNullorEmpty && !ImportUtils.CheckDataType(strvalue, colCfg.DataType, ref parseResult))
                            {
                                currentMsg.Append("数据类型不对；");
                            }


                            // A required column with no AlternateSource fails when empty; one with
                            // an AlternateSource only reports its Tip if that column is absent
                            // from the sheet.
                            if ((colCfg.IsRequired == 1 && string.IsNullOrEmpty(colCfg.AlternateSource)) && isNullorEmpty)
                            {
                                currentMsg.Append("不能为空；");
                            }
                            else if ((colCfg.IsRequired == 1 && !string.IsNullOrEmpty(colCfg.AlternateSource)) && isNullorEmpty)
                            {
                                string altName = colCfg.AlternateSource.ToLower();
                                // The alternate column is looked up by its lowercase name,
                                // matching the renamed headers in dtOld.
                                if (dtOld.Columns.IndexOf(altName) < 0)
                                {
                                    currentMsg.AppendFormat("{0};", colCfg.Tip);
                                }
                                else
                                {
                                    var attName = dr[altName];
                                }
                            }

                            if (currentMsg.Length > 0)
                            {
                                sb.AppendFormat("{0}{1}", regMsg, currentMsg.ToString());
                                // One bad cell clears isOk for the whole sheet, but the loop goes
                                // on so every row still gets its own message.
                                isOk = false;
                            }

                            // Cells that fail validation are still copied into dtResult;
                            // ConvertData discards that table when isOk is false.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = parseResult != null ? parseResult : dr[fieldName];
                        }
                    }
                }

                // Every row gets a text, either the collected errors after "验证失败:" or "验证成功".
                drSrc["导入结果"] = sb.Length > 0 ? string.Format("验证失败:{0}", sb.ToString()) : "验证成功";
            }

            return isOk;
        }

        /// <summary>
        /// Returns a copy of dtSource with a leading result column, marking the rows the server
        /// names as failed and all others according to the overall result.
        /// </summary>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, RelationResult result)
        {
            DataTable dt = dtSource.Copy();

            #region 插入验证结果列

            DataColumn resultCol = new DataColumn("导入结果");
            resultCol.DataType = typeof(string);
            dt.Columns.Add(resultCol);
            dt.Columns["导入结果"].SetOrdinal(0);
            #endregion

            List<DataRow> rowsList = new List<DataRow>();
            // When the server lists failed rows, their texts take over and IsError is not
            // consulted.
            bool hasRealOrders = result.Orders != null && result.Orders.Count > 0;
            if (hasRealOrders)
            {
                foreach (RelationImportInfo info in result.Orders)
                {
                    try
                    {
                        // Seq is used as a zero-based row index into the copy, so Seq 0 marks the
                        // first data row.
                        dt.Rows[Convert.ToInt32(info.Seq)]["导入结果"] = string.Format("导入失败：{0}", info.ErrorMsg);
                        rowsList.Add(dt.Rows[Convert.ToInt32(info.Seq)]);
                    }
                    catch (Exception ex)
                    {
                        LogUtils.WriteLog(ex, ex.ToString());
                        // A Seq that fails to convert or lies outside the table is logged and then
                        // rethrown to the caller.
                        throw ex;
                    }
                }
            }

            // With no listed rows, every row shows the same text: the server message after "导入失败："
            // if IsError, otherwise "导入成功".
            string errorMsg = result.IsError ? string.Format("导入失败：{0}", result.Message) : hasRealOrders ? null : "导入成功";
            foreach (DataRow dr in dt.Rows)
            {
                if (!hasRealOrders)
                {
                    dr["导入结果"] = errorMsg;
                }
                else if (!rowsList.Exists((DataRow c) => { return c == dr; }))
                {
                    // Rows are matched by reference to the failed rows collected above, so only
                    // unlisted rows are set to success.
                    dr["导入结果"] = "导入成功";
                }
            }
            return dt;
        }

        /// <summary>
        /// 生成Excel模板
        /// 生成包含列头的空白Excel文件
        /// </summary>
        /// <param name="directoryPath">存放法的路径</param>
        /// <param name="cfg"></param>
        /// <param name="tplName">Excel模板档案名称</param>
        /// <returns></returns>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            NPOI.HSSF.UserModel.HSSFWorkbook wk = new NPOI.HSSF.UserModel.HSSFWorkbook();
            ISheet sheet = wk.CreateSheet(sheetName);
            IRow headerRow = sheet.CreateRow(0);
            ICellStyle cellStyle = wk.CreateCellStyle();
            NPOI.SS.UserModel.IFont cellFontStyle = wk.CreateFont();
            cellFontStyle.Color = NPOI.HSSF.Util.HSSFColor.Black.Index;
            cellStyle.SetFont(cellFontStyle);
            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;

            headerRow.HeightInPoints = 25;
            int columnIndex = 0;
            int maxLength = 0;
            foreach (TplCfg c in cfg)
            {
                string text = c.CustomName;
                int len = System.Text.Encoding.Default.GetByteCount(text);
                maxLength = maxLength < len ? len : maxLength;
                // The width uses the running maximum of byte counts, so columns never get narrower
                // from left to right: headers of 8, 4 and 12 bytes give widths of 2048, 2048 and
                // 3072 in units of 1/256 of a character.
                int width = 256 * maxLength;
                sheet.SetColumnWidth(columnIndex, width);
                ICell cell = headerRow.CreateCell(columnIndex);
                cell.CellStyle = cellStyle;
                cell.SetCellType(CellType.String);
                cell.SetCellValue(text);
                columnIndex++;
            }
            if (!Directory.Exists(directoryPath))
            {
                // A missing target folder is created, including any missing parent folders.
                Directory.CreateDirectory(directoryPath);
            }
            string tempFilePath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                wk.Write(fs);
            }
            return tempFilePath;
        }

        /// <summary>
        /// Builds the same header-only template as the TplCfg overload, taking the header texts
        /// from the dictionary values in its enumeration order; the keys are not used.
        /// </summary>
        public string CreateTplXls(string directoryPath, IDictionary<int, string> cfg, string tplName)
        {
            NPOI.HSSF.UserModel.HSSFWorkbook wk = new NPOI.HSSF.UserModel.HSSFWorkbook();
            ISheet sheet = wk.CreateSheet(sheetName);
            IRow headerRow = sheet.CreateRow(0);
            ICellStyle cellStyle = wk.CreateCellStyle();
            NPOI.SS.UserModel.IFont cellFontStyle = wk.CreateFont();
            cellFontStyle.Color = NPOI.HSSF.Util.HSSFColor.Black.Index;
            cellStyle.SetFont(cellFontStyle);
            cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;

            headerRow.HeightInPoints = 25;
            int columnIndex = 0;
            int maxLength = 0;
            foreach (var c in cfg)
            {
                string text = c.Value;
                int len = System.Text.Encoding.Default.GetByteCount(text);
                // The widths are computed the same way as in the other overload, using the running
                // maximum of byte counts.
                maxLength = maxLength < len ? len : maxLength;
                int width = 256 * maxLength;
                sheet.SetColumnWidth(columnIndex, width);
                ICell cell = headerRow.CreateCell(columnIndex);
                cell.CellStyle = cellStyle;
                cell.SetCellType(CellType.String);
                cell.SetCellValue(text);
                columnIndex++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            string tempFilePath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                wk.Write(fs);
            }
            return tempFilePath;
        }
    }
}
