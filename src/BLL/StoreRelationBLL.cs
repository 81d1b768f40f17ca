/*
 * Validates spreadsheet rows against a fixed eight-column configuration (EShopGoodsName through
 * VersionCode) and packs the valid rows into ImportStoreRelationModel batches that also carry
 * param.EShop. After the import call, it maps a RelationResult back onto the display rows.
 * ConvertData copies the input and runs FilterData, which renames configured headers to lowercase
 * targets, checks every cell and fills a status column in the copy. GetResultShow then writes the
 * per-row outcome. Every input row yields exactly one result row, so result row i matches source
 * row i, and batches hold up to 5000 rows.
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
    using System.Text;
    using System.Text.RegularExpressions;

    public class StoreRelationBLL
    {
        /// <summary>
        /// Shared static configuration; TableCfg() returns this same object to every caller.
        /// </summary>
        private static TableCfg tplCfg;
        private const string sheetName = "导出数据";
        /// <summary>
        /// ConvertData uses this as the number of rows per batch, not as a column count.
        /// </summary>
        private const int maxColumn = 5000;
        private const int maxColumnName = 100;
        private const string filedXmlPath = "ProfileImport/Fields/Field";
        private static readonly List<string> listDetailCheck;
        private static DataTable dtSetSource;

        static StoreRelationBLL()
        {
            listDetailCheck = new List<string> { "EShopGoodsName" };
            // Columns 3 to 5 are required. Columns 6 and 7 set a DataType and no MaxLength, so
            // they are checked through ImportUtils.CheckDataType with no length limit, and any
            // converted value replaces the raw text in the result.
            tplCfg = new TableCfg { ColumnsData = new List<ColumnCfg>(), SheetName = "导出数据" };
            // MaxLength values here are byte limits, compared with the Encoding.Default byte count
            // of each cell.
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 1,
                MaxLength = 200,
                Source = "网店商品名称",
                Target = "EShopGoodsName"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 2,
                MaxLength = 200,
                Source = "网店规格名称",
                Target = "EShopSKUName"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 3,
                MaxLength = 50,
                IsRequired = 1,
                Source = "SKU编号",
                Target = "SKUCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 4,
                MaxLength = 50,
                IsRequired = 1,
                Source = "销售组织代码",
                Target = "StoreCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 5,
                MaxLength = 50,
                IsRequired = 1,
                Source = "商品编码",
                Target = "GoodsCode"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 6,
                DataType = DataType.Int,
                Source = "商品数量",
                Target = "GoodsNum"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 7,
                DataType = DataType.Decimal,
                Source = "商品参考金额",
                Target = "GoodsPrice"
            });
            tplCfg.ColumnsData.Add(new ColumnCfg
            {
                ColumnID = 8,
                MaxLength = 50,
                Source = "替换版本编码",
                Target = "VersionCode"
            });
            // Holds one row per configured column in ColumnsData order, with "*" in Required for
            // columns 3, 4 and 5.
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
        /// Returns the shared configuration object itself, not a copy.
        /// </summary>
        public TableCfg TableCfg()
        {
            return tplCfg;
        }

        /// <summary>
        /// Returns a display copy of dt, or an empty table when dt is null. errMsg is set only when
        /// the import stops, and apiData is replaced only when every row passes. Each batch item
        /// carries ZT, User, EShop and LoginMark from param.
        /// </summary>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportStoreRelationModel> apiData)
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
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                if (!this.FilterData(cfg, ref dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportStoreRelationModel>();
                    // With 12001 result rows, the loop below yields batches of 5000, 5000 and
                    // 2001. With 5000 or fewer, one item holds dtResult itself.
                    if ((dtResult != null) && (dtResult.Rows.Count > maxColumn))
                    {
                        ImportStoreRelationModel item = new ImportStoreRelationModel
                        {
                            ZT = param.ZT,
                            User = param.User,
                            EShop = param.EShop,
                            LoginMark = param.LoginMark
                        };
                        DataTable table = dtResult.Clone();
                        foreach (DataRow row in dtResult.Rows)
                        {
                            table.Rows.Add(row.ItemArray);
                            // A full batch is added, and a new item and empty schema copy are
                            // started. An exact multiple of 5000 leaves an empty table, which the
                            // check after the loop skips.
                            if (table.Rows.Count == maxColumn)
                            {
                                item.Orders = table;
                                apiData.Add(item);
                                item = new ImportStoreRelationModel
                                {
                                    ZT = param.ZT,
                                    User = param.User,
                                    EShop = param.EShop,
                                    LoginMark = param.LoginMark
                                };
                                table = dtResult.Clone();
                            }
                        }
                        if ((table != null) && (table.Rows.Count > 0))
                        {
                            apiData.Add(new ImportStoreRelationModel
                            {
                                ZT = param.ZT,
                                User = param.User,
                                EShop = param.EShop,
                                LoginMark = param.LoginMark,
                                Orders = table
                            });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportStoreRelationModel
                        {
                            ZT = param.ZT,
                            User = param.User,
                            EShop = param.EShop,
                            LoginMark = param.LoginMark,
                            Orders = dtResult
                        });
                    }
                }
            }
            return dtSource;
        }

        /// <summary>
        /// Adds the status column at ordinal 0 of dtSource, checks every cell of every row against
        /// cfg on the renamed copy, and writes each row's outcome into that status column. Returns
        /// false if any cell failed, but only after all rows are checked.
        /// </summary>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            DataTable dtForCheck = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool isPass = true;
            List<ColumnCfg> listSource = cfg.ColumnsData;
            dtResult = new DataTable();
            Type type = typeof(object);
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
                // Each input row adds one result row, even when all its cells are empty, so
                // Rows[Count - 1] below is always the current row.
                DataRow drResult = dtResult.NewRow();
                dtResult.Rows.Add(drResult);
                DataRow drSource = dtSource.Rows[i];
                StringBuilder errorCell = new StringBuilder(8000);
                for (int j = 0; j < dtForCheck.Columns.Count; j++)
                {
                    string fieldName = dtForCheck.Columns[j].ColumnName;
                    ColumnCfg col = listSource.Find(c => c.Target.ToLower() == fieldName);
                    if (col != null)
                    {
                        // DBNull and null count as empty. Empty cells skip the length, format and
                        // type checks and can fail only the required check.
                        string value = ((row[j] != DBNull.Value) && (row[j] != null)) ? row[j].ToString() : string.Empty;
                        bool isEmpty = string.IsNullOrEmpty(value);
                        string source = col.Source;
                        StringBuilder errorInfo = new StringBuilder();
                        string errorTitle = string.Format("【{0}】列：", source);
                        object convertedValue = null;
                        // A MaxLength of 0 (columns 6 and 7) turns this check off.
                        if (((col.MaxLength != 0) && !isEmpty) && (col.MaxLength < Encoding.Default.GetBytes(value).Length))
                        {
                            errorInfo.Append("数据长度超过了系统允许长度；");
                        }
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
                        // Required columns here set no AlternateSource, so the first branch
                        // applies to them. An AlternateSource would excuse an empty cell whenever
                        // a column of that lowercase name exists in the sheet.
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
                        if (errorInfo.Length > 0)
                        {
                            errorCell.AppendFormat("{0}{1}", errorTitle, errorInfo.ToString());
                            isPass = false;
                        }
                        // Stores the value CheckDataType gave, if any; otherwise it stores the raw
                        // cell object, at the same row index as the source row.
                        dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (convertedValue != null) ? convertedValue : row[fieldName];
                    }
                }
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
        /// cfg is not used. Each result.Orders entry's Seq is a zero-based index into a copy of
        /// dtSource: that row gets its ErrorMsg, and every other row gets the success text. Without
        /// entries, every row gets the failure text with result.Message when IsError is set, and
        /// the success text otherwise.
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
                        // A non-numeric or out-of-range Seq throws here. The exception is logged
                        // and rethrown, so no table is returned.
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
    }
}
