/*
 * Validates an uploaded sheet of sender details linked to logistics companies, turns it into one
 * API request, and maps the API reply back onto the rows. GetConfig describes six required,
 * byte-limited columns whose header names map to API field names. ConvertTo copies the sheet,
 * rejects empty or already-imported tables and runs FilterData, which checks each cell and writes
 * a per-row verdict into a new 导入结果 column. It then caps the row count and wraps all rows in a
 * single LogisticSenderInfoResult carrying the caller's ZT, EShop, User and LoginMark. GetResult
 * uses each returned item's Seq to mark the matching row as failed and marks the other rows
 * successful.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Params;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// 导入物流公司关联寄件人信息
    /// </summary>
    [Pluggable("LogisticSenderInfo")]
    public class LogisticSenderInfoImportBLL : DefaultBLL<LogisticSenderInfoParam, LogisticSenderInfoResult, LogisticSenderInfoItemResult>
    {
        /// <inheritdoc />
        public override ApiName ApiName
        {
            get { return ApiName.LogisticSenderInfo; }
        }
        /// <summary>
        /// 最大导入行数
        /// </summary>
        protected const int maxPostBillCount = 9999;

        /// <inheritdoc />
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<LogisticSenderInfoResult> apiData)
        {
            // Works on a copy, so the caller's table is untouched. This copy, plus any verdict
            // column FilterData adds, is what every branch returns.
            var tbl = tmpXlsDt.Copy();

            //如果没有可导入的数据的话直接提示
            if (tbl == null || tbl.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            //如果存在导入结果列 提示已经导入并释放
            else if (tbl.Columns.Contains("导入结果"))
            {
                // A table that already has 导入结果 is treated as already imported and rejected
                // without validation.
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                //验证数据
                if (!FilterData(TableCfg, ref dtResult, ref tbl))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    // Example: 10,000 valid rows exceed 9999 and the whole import is rejected;
                    // 9,999 rows pass.
                    if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
                    {
                        errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                    }
                    else
                    {
                        // apiData is assigned only on full success; every error branch leaves it
                        // as the caller passed it.
                        apiData = new List<LogisticSenderInfoResult>();

                        // All rows go into one item list of a single request; nothing is split
                        // into batches.
                        var dtItem = ConvertUtils.DataTableToList<LogisticSenderInfoItemResult>(dtResult);
                        apiData.Add(new LogisticSenderInfoResult()
                        {
                            ZT = this.Param.ZT,
                            EShop = this.Param.EShop,
                            User = this.Param.User,
                            LoginMark = this.Param.LoginMark,
                            Items = dtItem.ToList()
                        });
                    }
                }
            }
            return tbl;
        }


        /// <summary>
        /// Builds dtResult, a table of object columns with seq plus each mapped field under its
        /// lower-cased target name. dtImport is a copy whose columns get renamed, while dtSource
        /// keeps its headers and receives the verdict text at ordinal 0. Every row is checked even
        /// after a failure, so each row gets a verdict. The method returns false if any cell fails.
        /// </summary>
        private bool FilterData(TableCfg tplCfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            var dtImport = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool isValid = true;
            List<ColumnCfg> columnCfgs = tplCfg.ColumnsData;
            dtResult = new DataTable();
            // seq holds the zero-based source row index; GetResult later matches returned items
            // against it.
            dtResult.Columns.Add("seq", typeof(object));
            var convertType = typeof(object); //都转成object类型，后面再转换成具体类型
            //重新生成datatable的架构，将original字段替换成target字段
            foreach (DataColumn column in dtImport.Columns)
            {
                // Source columns with no config entry are left out of dtResult. For example, the
                // 物流公司 header becomes the btypename column.
                var cfg = columnCfgs.Find(c => c.Source == column.ColumnName);
                if (cfg != null)
                {
                    column.ColumnName = cfg.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, convertType);
                }
            }
            //导入的行
            for (int dataRowIndex = 0; dataRowIndex < dtImport.Rows.Count; dataRowIndex++)
            {
                var dr = dtImport.Rows[dataRowIndex];
                var drSource = dtSource.Rows[dataRowIndex];
                StringBuilder resultBuilder = new StringBuilder(8000);
                var row = dtResult.NewRow();
                // One result row is added per source row before its fields are checked. This keeps
                // dtResult aligned with dtSource even when cells fail.
                dtResult.Rows.Add(row);
                //导入的列进行循环
                for (int columnsIndex = 0; columnsIndex < dtImport.Columns.Count; columnsIndex++)
                {
                    string fieldName = dtImport.Columns[columnsIndex].ColumnName;
                    if (dtResult.Columns.IndexOf(fieldName) < 0)
                    {
                        continue;
                    }
                    //配置列
                    var columnItem = columnCfgs.Find(c => c.Target.ToLower() == fieldName);
                    if (columnItem == null)
                    {
                        continue;
                    }
                    //获取这个元素的值
                    string fieldValue = dr[columnsIndex] != DBNull.Value && dr[columnsIndex] != null ? dr[columnsIndex].ToString() : string.Empty;
                    //去掉制表符、回车、换行及首尾空格
                    string pattern = "[\\t\\n\\r]";//制表符、回车、换行
                    // Tabs, carriage returns and line feeds are removed anywhere in the value, not
                    // only at the ends; Trim then strips leading and trailing spaces.
                    fieldValue = Regex.Replace(fieldValue, pattern, string.Empty, RegexOptions.IgnoreCase);
                    fieldValue = fieldValue.Trim();

                    bool isEmpty = string.IsNullOrEmpty(fieldValue);
                    //错误提示行
                    string fieldMessage = columnItem.Source;
                    StringBuilder fieldMsgSb = new StringBuilder();
                    string curMsg = string.Format("【{0}】列：", fieldMessage);

                    //实际需要提交的值
                    object AcquireData = null;
                    //1 数据长度
                    if (columnItem.MaxLength != 0 && !isEmpty && columnItem.MaxLength < Encoding.Default.GetBytes(fieldValue).Length)
                    {
                        fieldMsgSb.Append("数据长度超过了系统允许长度；");
                    }
                    //2 数据格式，类型
                    if (columnItem.DataType == DataType.None)
                    {
                        string regex = columnItem.Regex;
                        if (!isEmpty && !(Regex.IsMatch(fieldValue, regex)))
                        {
                            fieldMsgSb.Append("数据格式不对；");
                        }
                    }
                    else if (!isEmpty && (!ImportUtils.CheckDataType(fieldValue, columnItem.DataType, ref AcquireData)))
                    {
                        fieldMsgSb.Append("数据类型不对；");
                    }
                    else if (!isEmpty)
                    {
                        // Sign rules apply only to Decimal and Int values that passed the type
                        // check.
                        if (columnItem.DataType == DataType.Decimal || columnItem.DataType == DataType.Int)
                        {
                            decimal num = Convert.ToDecimal(fieldValue);
                            if (!columnItem.IsAllowNegtive && num < 0)
                            {
                                fieldMsgSb.Append("不能为负数；");
                            }
                            else if (!columnItem.IsAllowZero && num == 0)
                            {
                                fieldMsgSb.Append("不能为零；");
                            }
                        }
                    }
                    //3 判断必填
                    //3.1 完全必填
                    if ((columnItem.IsRequired == 1) && string.IsNullOrEmpty(columnItem.AlternateSource) && isEmpty)
                    {
                        fieldMsgSb.Append("不能为空；");

                    }
                    //3.2 替代必填
                    else if (!string.IsNullOrEmpty(columnItem.AlternateSource) && (isEmpty))
                    {
                        var alternateFiled = columnItem.AlternateSource.ToLower();
                        if (dtImport.Columns.IndexOf(alternateFiled) >= 0)
                        {
                            var alternateValue = dr[alternateFiled];
                            if (((alternateValue == DBNull.Value) || (alternateValue == null) || (string.IsNullOrEmpty(alternateValue.ToString()))))
                            {
                                fieldMsgSb.AppendFormat(columnItem.Tip);
                            }
                        }
                        else
                        {
                            // If the alternate column is not in the sheet at all, the tip is
                            // reported unconditionally.
                            fieldMsgSb.AppendFormat("{0};", columnItem.Tip);
                        }
                    }

                    //错误判断结果处理
                    if (fieldMsgSb.Length > 0)
                    {
                        // Each failing column adds one 【header】列： prefix followed by all of its
                        // messages. Any failure makes the whole import invalid.
                        resultBuilder.AppendFormat("{0}{1}", curMsg, fieldMsgSb.ToString());
                        isValid = false;
                    }
                    dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = dataRowIndex;
                    // The converted value from CheckDataType is preferred; otherwise the raw cell
                    // value is stored, even for cells that failed validation.
                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = AcquireData != null ? AcquireData : dr[fieldName];
                }

                // The verdict goes to the source row with the same index, which is why dtImport
                // and dtSource must stay row-aligned.
                drSource["导入结果"] = resultBuilder.Length > 0 ? string.Format("验证失败:{0}", resultBuilder.ToString()) : "验证成功";
            }

            return isValid;
        }

        /// <inheritdoc />
        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            // Builds the table shown to the user from a copy, with a fresh 导入结果 column placed
            // first.
            var table = tmpXlsForceDt.Copy();

            //新加一列导入结果
            var newResult = new System.Data.DataColumn("导入结果")
            {
                DataType = typeof(string),
            };
            table.Columns.Add(newResult);
            table.Columns["导入结果"].SetOrdinal(0);

            var dtError = new List<DataRow>();
            var hasItem = result.Items != null && result.Items.Count > 0;

            //有错误的结果集
            if (hasItem && result.IsError)
            {
                // Each item is converted by serializing it to JSON and deserializing it as
                // LogisticSenderInfoItemResult.
                var resultItems = result.Items.Select(x => Newtonsoft.Json.JsonConvert.DeserializeObject<LogisticSenderInfoItemResult>(x.ToJson()));
                foreach (var item in resultItems)
                {
                    // Items whose Seq falls outside the table, or that carry no message, are
                    // ignored.
                    if (item.Seq >= 0 && item.Seq < table.Rows.Count && !string.IsNullOrEmpty(item.Message))
                    {
                        var row = table.Rows[item.Seq];
                        row["导入结果"] = string.Format("导入失败：{0}", item.Message);
                        dtError.Add(row);
                    }
                }
            }

            // Without items, every row gets the same text: 导入失败 with the overall message when
            // IsError, otherwise 导入成功.
            var errorMsg = result.IsError ? string.Format("导入失败：{0}", result.Message) : hasItem ? null : "导入成功";

            for (int i = 0; i < table.Rows.Count; i++)
            {
                var r = table.Rows[i];
                if (!hasItem)
                {
                    r["导入结果"] = errorMsg;
                }
                //判断结果
                else
                {
                    //已有错误描述则不追加
                    bool hadErrorDesc = (r["导入结果"] != DBNull.Value && r["导入结果"] != null && !string.IsNullOrEmpty(r["导入结果"].ToString()));
                    // With items, every row not marked failed above gets 导入成功. This includes all
                    // rows when the reply has items but IsError is false.
                    if (!(dtError.Exists(c => c == r)))
                    {
                        r["导入结果"] = hadErrorDesc ? r["导入结果"] : "导入成功";
                    }
                }
            }
            return table;
        }

        public override TableCfg GetConfig()
        {
            // DataBeginRow 1 puts the header on the sheet's second row, as BaseBLL.GetDataBeginRow
            // reads it when this config is passed. Each of the six columns is required, with byte
            // limits from 20 to 100.
            var writeTableCfg = new TableCfg { ColumnsData = new List<ColumnCfg>(), DataBeginRow = 1, SheetName = "物流公司关联寄件人信息明细" };
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "物流公司", Target = "BTypeName"});//物流公司全称
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 2, MaxLength = 50, IsRequired = 1, Source = "公司编号", Target = "BTypeCode" });//公司编号
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 40, IsRequired = 1, Source = "寄件人", Target = "LinkMan" });//寄件人
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 4, MaxLength = 20, IsRequired = 1, Source = "电话", Target = "Tel" });//电话
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 5, MaxLength = 50, IsRequired = 1, Source = "地区", Target = "AreaName" });//地区
            writeTableCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 6, MaxLength = 100, IsRequired = 1, Source = "寄件地址", Target = "Address" });//寄件地址
            return writeTableCfg;
        }
    }
}
