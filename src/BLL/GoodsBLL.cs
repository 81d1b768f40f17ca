/*
 * Validates rows of a goods sheet against a fixed sixteen-column configuration, groups the valid
 * rows into ImportLigistModel batches of at most 500, maps a server response back onto the rows,
 * and writes header-only .xls templates with NPOI. ConvertData copies the input and calls
 * FilterData, which adds a per-row result column and builds a table of renamed, type-converted
 * values; batches carrying the session fields from the parameter are built only when every row
 * passes. Unlike EShopGoodsBLL, rows after the first with no goods code are continuation rows that
 * add no result row. The configuration and a field-description table are built once in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Utils;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace CallaRa.Import.BLL
{
    public class GoodsBLL
    {
        /// <summary>
        /// 每次最大导入数
        /// </summary>
        const int maxColumn = 500;
        const int maxColumnName = 100;
        const string sheetName = "导出数据";
        /// <summary>
        /// 模板配置
        /// </summary>
        static TableCfg tplCfg;
        const string filedXmlPath = "ProfileImport/Fields/Field";
        /// <summary>
        /// 明细导数据入重复数据校验
        /// </summary>
        static List<string> listDetailCheck = new List<string>() { "GoodsCode" };
        private static DataTable dtSetSource;


        /// <summary>
        /// Only GoodsCode is required. CustItem1 to CustItem5 take maxColumn, the 500 batch size,
        /// as their byte limit, and GoodsAndSkuName and DefaultBTypeName allow 300 bytes.
        /// </summary>
        static GoodsBLL()
        {
            tplCfg = new TableCfg();

            tplCfg.ColumnsData = new List<ColumnCfg>();
            tplCfg.SheetName = sheetName;

            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 1, MaxLength = maxColumnName, IsRequired = 1, Source = "商品编号", Target = "GoodsCode" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 2, MaxLength = maxColumnName, Source = "SKU编号", Target = "SKUCode" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 3, MaxLength = 300, Source = "SKU名称", Target = "GoodsAndSkuName" });

            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 4, MaxLength = maxColumnName, Source = "重量（kg）", Target = "Weight" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 5, MaxLength = maxColumnName, Source = "体积（m³）", Target = "Size" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 6, MaxLength = 300, Source = "默认供应商", Target = "DefaultBTypeName" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 7, MaxLength = maxColumnName, Source = "预设价1", Target = "Price1" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 8, MaxLength = maxColumnName, Source = "预设价2", Target = "Price2" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 9, MaxLength = maxColumnName, Source = "预设价3", Target = "Price3" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 10, MaxLength = maxColumnName, Source = "预设价4", Target = "Price4" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 11, MaxLength = maxColumnName, Source = "预设价5", Target = "Price5" });

            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 12, MaxLength = maxColumn, Source = "自定义属性1", Target = "CustItem1" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 13, MaxLength = maxColumn, Source = "自定义属性2", Target = "CustItem2" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 14, MaxLength = maxColumn, Source = "自定义属性3", Target = "CustItem3" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 15, MaxLength = maxColumn, Source = "自定义属性4", Target = "CustItem4" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 16, MaxLength = maxColumn, Source = "自定义属性5", Target = "CustItem5" });

            // dtSetSource gets one row per configured column, with an asterisk in Required for
            // required columns plus the ID, source header, Tip and IsRequired; CustomField is left
            // empty.
            dtSetSource = new DataTable();
            dtSetSource.Columns.Add("Required", typeof(string));
            dtSetSource.Columns.Add("SysFieldID", typeof(string));
            dtSetSource.Columns.Add("SysField", typeof(string));
            dtSetSource.Columns.Add("SysFieldTip", typeof(string));
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField", typeof(string));

            foreach (var column in tplCfg.ColumnsData)
            {
                DataRow dr = dtSetSource.NewRow();
                dr["Required"] = column.IsRequired == 1 ? "*" : string.Empty;
                dr["SysFieldID"] = column.ColumnID;
                dr["SysField"] = column.Source;
                dr["SysFieldTip"] = column.Tip;
                dr["IsRequired"] = column.IsRequired;

                dtSetSource.Rows.Add(dr);
            }
        }

        public CallaRa.Import.Model.TableCfg GetTplCfg(ImportParam param)
        {
            return tplCfg;
        }

        /// <summary>
        /// Lists the .xls and .xlsx files under Template/Bill/{zt} in the application directory,
        /// named without extension, with a system-preset entry first when isAddSys is set. Any
        /// exception, such as a missing directory, is logged and the list gathered so far is
        /// returned. The extension test is case-sensitive.
        /// </summary>
        public List<ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            List<ImportTpl> result = new List<ImportTpl>();
            if (isAddSys)
            {
                result.Add(new ImportTpl() { TplName = "系统预置", IsSys = true });
            }
            try
            {
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }
                DirectoryInfo dr = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (var item in dr.GetFiles())
                {
                    if (item.Extension == ".xls" || item.Extension == ".xlsx")
                    {
                        result.Add(new ImportTpl() { TplName = item.Name.Substring(0, item.Name.Length - item.Extension.Length), TplPath = item.FullName });
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 客户端验证数据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dt"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            // Returns a copy of dt, never dt itself; for an empty table or one that already has
            // the result column, only errMsg is set and apiData is left as passed in.
            DataTable clickResult = new DataTable();
            if (dt != null)
            {
                clickResult = dt.Copy();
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
                DataTable result = null;

                // One failing row means no batches are built at all.
                if (!this.FilterData(cfg, ref result, ref clickResult))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportLigistModel>();
                    // For example, 1,001 valid rows give batches of 500, 500 and 1; exactly 1,000
                    // rows give two and the empty trailing table is dropped; 500 rows or fewer go
                    // as one batch holding the whole table.
                    if (result != null && result.Rows.Count > maxColumn)
                    {
                        ImportLigistModel st = new ImportLigistModel();
                        st.ZT = param.ZT;
                        st.User = param.User;
                        st.LoginMark = param.LoginMark;
                        //首次
                        DataTable temp = result.Clone();
                        foreach (DataRow rt in result.Rows)
                        {
                            temp.Rows.Add(rt.ItemArray);
                            // When a batch fills, the current model takes the table, and a fresh
                            // model and an empty clone start the next batch.
                            if (temp.Rows.Count == maxColumn)
                            {
                                st.Orders = temp;
                                apiData.Add(st);
                                //初始化
                                st = new ImportLigistModel();
                                st.ZT = param.ZT;
                                st.User = param.User;
                                st.LoginMark = param.LoginMark;
                                temp = new DataTable();
                                temp = result.Clone();
                            }
                        }
                        if (temp != null && temp.Rows.Count > 0)
                        {
                            apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = temp });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = result });
                    }
                }
            }
            return clickResult;
        }

        /// <summary>
        /// Checks every row without stopping at the first failure, writes a message into each row's
        /// result column in dtSource, and returns false if any checked cell failed. dtResult holds
        /// only configured columns named by lower-cased Target, with one row per main row.
        /// </summary>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // Checks run on a copy so that index j still matches the source values after the
            // result column is inserted at position 0 in dtSource, and so the renaming below
            // leaves the caller's table alone.
            DataTable dtForCheck = dtSource.Copy();

            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);

            bool result = true;
            //选择列检查种类
            List<ColumnCfg> colCfg = cfg.ColumnsData;
            dtResult = new DataTable();
            Type tpStr = typeof(Object);
            foreach (DataColumn column in dtForCheck.Columns)
            {
                ColumnCfg col = colCfg.Find(c => c.Source == column.ColumnName);
                if (col != null)
                {
                    // Renaming to the lower-cased Target lets the per-cell loop find the config by
                    // Target; headers that match no Source keep their names and are normally
                    // skipped.
                    column.ColumnName = col.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, tpStr);
                }
            }
            for (int i = 0; i < dtForCheck.Rows.Count; i++)
            {
                DataRow dr = dtForCheck.Rows[i];

                // Row 0 always starts a result row. A later row whose goods code is DBNull is a
                // continuation row: it adds no result row, only columns in listDetailCheck are
                // checked, and their values go into the most recent result row. The lookup works
                // after the rename to goodscode because DataTable column names fall back to a
                // case-insensitive match; it throws if the sheet has no goods code column. An
                // empty string is not DBNull and starts a new row.
                bool isNull = i != 0 && dr["GoodsCode"] == DBNull.Value;
                if (!isNull)
                {
                    DataRow drResult = dtResult.NewRow();
                    dtResult.Rows.Add(drResult);
                }
                //显示错误列
                DataRow drRusult = dtSource.Rows[i];
                StringBuilder errorCell = new StringBuilder(8000);
                for (int j = 0; j < dtForCheck.Columns.Count; j++)
                {
                    string fieldName = dtForCheck.Columns[j].ColumnName;
                    var col = colCfg.Find(c => c.Target.ToLower() == fieldName);
                    if (col != null)
                    {
                        if (!isNull || listDetailCheck.Contains(col.Target))
                        {
                            //列验证
                            string value = dr[j] != DBNull.Value && dr[j] != null ? dr[j].ToString() : string.Empty;

                            bool isEmpty = string.IsNullOrEmpty(value);
                            string Source = col.Source;
                            //提示错误内容
                            StringBuilder errorInfo = new StringBuilder();
                            string errorTitle = string.Format("【{0}】列：", Source);
                            object outCheckDataType = null;
                            //验证长度
                            if (col.MaxLength != 0 && !isEmpty && col.MaxLength < Encoding.Default.GetBytes(value).Length)
                            {
                                errorInfo.Append("数据长度超过了系统允许长度；");
                            }
                            if (col.DataType == 0)//检查正则表达式
                            {
                                //检查正则
                                string regex = col.Regex;
                                if (!isEmpty && !Regex.IsMatch(value, regex))
                                {
                                    errorInfo.Append("数据格式不对；");
                                }
                            }
                            else if (!isEmpty && !ImportUtils.CheckDataType(value, col.DataType, ref outCheckDataType))
                            {
                                errorInfo.Append("数据类型不对；");
                            }


                            //是否为必填项
                            if ((col.IsRequired == 1 && string.IsNullOrEmpty(col.AlternateSource) && isEmpty))//必填且无备用列
                            {
                                errorInfo.Append("不能为空；");
                            }
                            else if ((col.IsRequired == 1 && !string.IsNullOrEmpty(col.AlternateSource) && isEmpty))//必填但是有备用列
                            {
                                string alternateField = col.AlternateSource.ToLower();
                                if (dtForCheck.Columns.IndexOf(alternateField) >= 0)//备用列存在
                                {

                                }
                                else
                                {
                                    errorInfo.AppendFormat("{0};", col.Tip);
                                }

                            }

                            //验证结果

                            if (errorInfo.Length > 0)
                            {
                                errorCell.AppendFormat("{0}{1}", errorTitle, errorInfo.ToString());
                                result = false;
                            }
                            // Continuation rows add no row, so this is the latest main row's
                            // result row, and dtResult can end up with fewer rows than dtSource.
                            DataRow rNew = dtResult.Rows[dtResult.Rows.Count - 1];

                            rNew[fieldName] = outCheckDataType != null ? outCheckDataType : dr[fieldName];
                        }
                    }
                }
                // Every row, continuation rows included, gets either its collected messages or the
                // success text, so all problems show up in one pass.
                drRusult["导入结果"] = errorCell.Length > 0 ? string.Format("验证失败:{0}", errorCell.ToString()) : "验证成功";
            }

            return result;
        }

        /// <summary>
        /// 获取验证结果
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, RelationResult result)
        {
            // Rows listed in result.Orders are failures, located by Seq as a zero-based index into
            // the rows of dtSource; every other row is marked successful. With no Orders, every
            // row gets the failure text with result.Message if IsError is set, otherwise success.
            // A Seq outside the row range is logged and rethrown.
            DataTable dt = dtSource.Copy();
            DataColumn dcResult = new DataColumn("导入结果");
            dcResult.DataType = typeof(string);
            dt.Columns.Add(dcResult);
            dt.Columns["导入结果"].SetOrdinal(0);

            List<DataRow> ListError = new List<DataRow>();
            bool isImport = result.Orders != null && result.Orders.Count > 0;
            if (isImport)
            {
                foreach (RelationImportInfo item in result.Orders)
                {
                    try
                    {
                        dt.Rows[Convert.ToInt32(item.Seq)]["导入结果"] = string.Format("导入失败：{0}", item.ErrorMsg);
                        ListError.Add(dt.Rows[Convert.ToInt32(item.Seq)]);
                    }
                    catch (Exception ex)
                    {
                        LogUtils.WriteLog(ex, ex.ToString());
                        throw ex;
                    }
                }
            }
            string flagImport = result.IsError ? string.Format("导入失败：{0}", result.Message) : isImport ? null : "导入成功";
            foreach (DataRow row in dt.Rows)
            {
                if (!isImport)
                {
                    row["导入结果"] = flagImport;
                }
                else if (!ListError.Exists(c => c == row))//匹配吧
                {
                    row["导入结果"] = "导入成功";
                }
            }

            return dt;
        }

        /// <summary>
        /// 生成模板
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            // Builds a one-sheet workbook whose first row holds each CustomName, in list order, as
            // a centred header, saves it as tplName.xls in directoryPath, creating the directory
            // if needed, and returns the saved path.
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(sheetName);
            IRow headRow = sheet.CreateRow(0);

            ICellStyle headCellStyle = book.CreateCellStyle();
            IFont font = book.CreateFont();
            font.Color = HSSFColor.Black.Index;
            headCellStyle.SetFont(font);
            headCellStyle.Alignment = HorizontalAlignment.Center;
            headCellStyle.VerticalAlignment = VerticalAlignment.Center;

            headRow.HeightInPoints = 25;

            int columnIndex = 0;
            int maxLength = 0;

            foreach (TplCfg col in cfg)
            {
                string title = col.CustomName;
                int byteCount = System.Text.Encoding.Default.GetByteCount(title);
                // maxLength is the largest title byte count so far, not this title's, so widths
                // never shrink from left to right: titles of 8, 4 and 12 bytes give widths 2048,
                // 2048 and 3072, NPOI measuring width in 1/256 of a character.
                maxLength = maxLength < byteCount ? byteCount : maxLength;

                int columnWidth = 256 * (maxLength);
                sheet.SetColumnWidth(columnIndex, columnWidth);

                ICell headCell = headRow.CreateCell(columnIndex);
                headCell.CellStyle = headCellStyle;
                headCell.SetCellType(CellType.String);
                headCell.SetCellValue(title);

                columnIndex++;
            }

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            string savePath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));

            // FileMode.Create overwrites any existing template with the same name.
            using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                book.Write(fs);
            }
            return savePath;
        }
        /// <summary>
        /// 生成模板
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="cfg"></param>
        /// <param name="tplName"></param>
        /// <returns></returns>
        public string CreateTplXls(string directoryPath, IDictionary <int,string> cfg, string tplName)
        {
            // Works like the list overload, except the headers are the dictionary values in its
            // enumeration order; the keys do not set column positions.
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet(sheetName);
            IRow headRow = sheet.CreateRow(0);

            ICellStyle headCellStyle = book.CreateCellStyle();
            IFont font = book.CreateFont();
            font.Color = HSSFColor.Black.Index;
            headCellStyle.SetFont(font);
            headCellStyle.Alignment = HorizontalAlignment.Center;
            headCellStyle.VerticalAlignment = VerticalAlignment.Center;

            headRow.HeightInPoints = 25;

            int columnIndex = 0;
            int maxLength = 0;

            foreach (KeyValuePair<int, string> col in cfg)
            {
                string title =col.Value;
                int byteCount = System.Text.Encoding.Default.GetByteCount(title);
                // Same running maximum as the list overload, so each width is at least as wide as
                // the column before it.
                maxLength = maxLength < byteCount ? byteCount : maxLength;

                int columnWidth = 256 * (maxLength);
                sheet.SetColumnWidth(columnIndex, columnWidth);

                ICell headCell = headRow.CreateCell(columnIndex);
                headCell.CellStyle = headCellStyle;
                headCell.SetCellType(CellType.String);
                headCell.SetCellValue(title);

                columnIndex++;
            }

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            string savePath = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));

            // FileMode.Create overwrites any existing template with the same name.
            using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                book.Write(fs);
            }
            return savePath;
        }
    }
}
