/*
 * Validates spreadsheet rows of goods code, unit name and warehouse code, wraps them into a
 * request for the goods-warehouse matching import, and writes per-row outcomes into a copy of the
 * sheet. ConvertTo copies the input and runs FilterData against the column config. On success it
 * wraps the cleaned rows, each tagged with its zero-based sheet row index as seq, into a
 * GoodsWhsMatchResult that carries the account fields from Param. FilterData also adds a leading
 * 导入结果 column to the copy, holding each row's validation text. GetResult is the later step: it
 * maps item errors from the service back to rows by Seq and marks every other row.
 */
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model;
using CallaRa.Import.Model.BatchExport;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Params;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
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
    /// 商品信息匹配仓库设置
    /// </summary>
    [Pluggable("GoodsWhsMatchImport")]
    public class GoodsWhsMatchImportBLL : DefaultBLL<GoodsWhsMatchParam, GoodsWhsMatchResult>, IBusiness
    {
        /// <summary>
        /// 单批提交最大数量
        /// </summary>
        protected const int maxPostBillCount = 9999;

        /// <summary>
        /// 按接口规则组装数据成特定的结构
        /// </summary>
        /// <param name="tmpXlsDt"></param>
        /// <param name="errMsg"></param>
        /// <param name="apiData"></param>
        /// <returns></returns>
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<GoodsWhsMatchResult> apiData)
        {
            // Works on a copy, so the caller's table never gains the result column that FilterData
            // adds.
            DataTable dtSource = tmpXlsDt.Copy();
            if (dtSource == null || dtSource.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
                return dtSource;
            }
            // A table that already has the 导入结果 column has been through FilterData or GetResult,
            // so it is refused rather than validated a second time.
            if (dtSource.Columns.Contains("导入结果"))
            {
                errMsg = "数据已导入。";
                return dtSource;
            }
            DataTable dtResult = null;
            // FilterData fills dtResult and writes per-row validation text into dtSource; when any
            // cell fails, dtSource is still returned so the caller can show those messages.
            if (!FilterData(TableCfg, ref dtResult, ref dtSource))
            {
                errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                return dtSource;
            }
            // Caps one import at 9999 rows; with 10000 rows the method stops here with the limit
            // in the message, and apiData is left as it was passed in.
            if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
            {
                errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                return dtSource;
            }
            apiData = new List<GoodsWhsMatchResult>();
            //判断是否超过了最大限制，如果超过需要分批提交
            if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
            {
                var data = new GoodsWhsMatchResult()
                {
                    ZT = Param.ZT,
                    EShop = Param.EShop,
                    User = Param.User,
                    LoginMark = Param.LoginMark
                };
                var dtItem = dtResult.DataTableToList<GoodsWhsMatchItemResult>();
                // Ceiling division for the batch count, e.g. 20000 items gives 20000 % 9999 = 2,
                // so 20000 / 9999 + 1 = 3 batches.
                var forCount = dtItem.Count % maxPostBillCount == 0 ? dtItem.Count / maxPostBillCount : dtItem.Count / maxPostBillCount + 1;
                apiData = Enumerable.Range(1, forCount)
                        .Select(i => dtItem.Skip((i - 1) * maxPostBillCount).Take(maxPostBillCount))
                    .Select(x =>
                    {
                        data.Items = x.ToList();
                        return data;
                    })
                     .ToList();
            }
            else
            {
                // All validated rows go into a single request together with the Param account
                // fields.
                var apiItems = dtResult.DataTableToList<GoodsWhsMatchItemResult>();
                apiData.Add(new GoodsWhsMatchResult
                {
                    ZT = Param.ZT,
                    EShop = Param.EShop,
                    User = Param.User,
                    LoginMark = Param.LoginMark,
                    Items = apiItems.ToList()
                });

            }
            // The copy is returned with its 导入结果 column on success too, so resubmitting it is
            // caught by the check above.
            return dtSource;
        }

        /// <summary>
        /// 填充结果到数据表
        /// </summary>
        /// <param name="tmpXlsForceDt"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            // Builds the output on a copy and adds 导入结果 as the first column; the input must not
            // already hold that column, or Columns.Add throws a DuplicateNameException.
            var importData = tmpXlsForceDt.Copy();
            DataColumn dcImportResult = new DataColumn("导入结果");
            dcImportResult.DataType = typeof(string);
            importData.Columns.Add(dcImportResult);
            importData.Columns["导入结果"].SetOrdinal(0);
            var errorRows = new List<DataRow>();
            // hasErrors is true whenever the result carries any items, whether or not those items
            // report failures.
            var hasErrors = result.Items != null && result.Items.Count > 0;
            // Per-item messages are applied only when the overall result is an error; each item is
            // round-tripped through JSON into GoodsWhsMatchItemResult to read Seq and Message.
            if (hasErrors && result.IsError)
            {
                foreach (var item in result.Items.Select(x => JsonConvert.DeserializeObject<GoodsWhsMatchItemResult>(x.ToJson())))
                {
                    // Seq is the zero-based sheet row index; an item outside 0 to Rows.Count - 1
                    // or without a message is ignored, e.g. Seq 5 on a 3-row table.
                    if (item.Seq >= 0 && item.Seq < importData.Rows.Count && !string.IsNullOrEmpty(item.Message))
                    {
                        var dataRow = importData.Rows[item.Seq];
                        dataRow["导入结果"] = string.Format("导入失败：{0}", item.Message);
                        errorRows.Add(dataRow);
                    }
                }
            }
            // defaultResult is used only when there are no items: an error result writes its
            // message to every row, and a success writes 导入成功.
            var defaultResult = result.IsError ? string.Format("导入失败：{0}", result.Message)
                    : (hasErrors ? null : "导入成功");
            for (int i = 0; i < importData.Rows.Count; i++)
            {
                var row = importData.Rows[i];
                if (!hasErrors)
                {
                    row["导入结果"] = defaultResult;
                    continue;
                }
                // The column was just added, so hasResult only keeps text that was written by the
                // item loop above.
                bool hasResult = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());
                // Rows without an item message become 导入成功.
                if (!errorRows.Exists(c => c == row))
                {
                    row["导入结果"] = hasResult ? row["导入结果"] : "导入成功";
                }
            }
            return importData;
        }

        /// <summary>
        /// 获取模板配置 
        /// </summary>
        /// <returns></returns>
        public override TableCfg GetConfig()
        {
            // Data starts at row 2 of the named sheet; FilterData matches sheet headers to Source
            // and names dtResult columns after the lowercased Target.
            var tplCfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                DataBeginRow = 2,
                SheetName = "商品信息匹配仓库设置明细"
            };
            // Goods code and warehouse code are required and unit name is optional; all three are
            // limited to 50 bytes by FilterData's Encoding.Default length check.
            tplCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "商品编号", Target = "GoodsCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 2, MaxLength = 50, IsRequired = 0, Source = "计量单位", Target = "UnitName" });
            tplCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 3, MaxLength = 50, IsRequired = 1, Source = "仓库编号", Target = "WhsCode" });
            return tplCfg;
        }

        /// <summary>
        /// 接口名称
        /// </summary>
        public override ApiName ApiName
        {
            get
            {
                return ApiName.GoodsWhsMatchImport;
            }
        }

        /// <summary> 
        /// 根据配置进行验证 
        /// </summary> 
        private bool FilterData(TableCfg tplCfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // newDt is a working copy whose matched headers get renamed to lowercased targets,
            // while dtSource keeps the sheet headers and gains 导入结果 at position 0 for row
            // messages.
            DataTable newDt = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            //是否验证通过  
            bool isOk = true;

            List<ColumnCfg> headCfg = tplCfg.ColumnsData;
            //dt建列
            dtResult = new DataTable();
            // seq comes first so each output row can record the source row index k.
            dtResult.Columns.Add("seq", typeof(object));

            var objType = typeof(object);
            foreach (DataColumn item in newDt.Columns)
            {
                // Only sheet columns whose header equals a configured Source are carried into
                // dtResult; a configured column absent from the sheet is never checked, so its
                // required rule does not fire.
                var col = headCfg.Find(c => c.Source == item.ColumnName);
                if (col != null)
                {
                    item.ColumnName = col.Target.ToLower();
                    dtResult.Columns.Add(item.ColumnName, objType);
                }
            }
            //比对数据  
            for (int k = 0; k < newDt.Rows.Count; k++)
            {
                var drSource = newDt.Rows[k];
                var drSourceResult = dtSource.Rows[k];
                var sbValidateContent = new StringBuilder(8000);

                // One output row is added for every sheet row, including rows that fail, so
                // dtResult row k lines up with sheet row k.
                var dataRow = dtResult.NewRow();
                dtResult.Rows.Add(dataRow);

                for (int s = 0; s < newDt.Columns.Count; s++)
                {
                    string fieldName = newDt.Columns[s].ColumnName;
                    if (dtResult.Columns.IndexOf(fieldName) >= 0)
                    {
                        var col = headCfg.Find(c => c.Target.ToLower() == fieldName);
                        if (col != null)
                        {
                            // Null and DBNull cells are read as empty text before cleaning.
                            var upValue = (drSource[s] == DBNull.Value || drSource[s] == null) ? string.Empty : drSource[s].ToString();
                            var reg = "[\\t\\n\\r]"; 
                            // Removes tabs and line breaks anywhere in the text, then trims outer
                            // spaces, e.g. a cell holding ' A01' plus a line break becomes 'A01'.
                            upValue = Regex.Replace(upValue, reg, string.Empty, RegexOptions.IgnoreCase);
                            upValue = upValue.Trim();
                            // isDataOk is true when the cleaned cell is empty; empty cells skip
                            // the length, format and type checks and are judged only by the
                            // required and alternate rules below.
                            var isDataOk = string.IsNullOrEmpty(upValue);
                            var excelField = col.Source;

                            var sbIssue = new StringBuilder();
                            string sourceDesc = string.Format("【{0}】列：", excelField);
                            //转换后的数据
                            object upObj = null;
                            //检查数据合法性 首先检查长度 然后检查正则或类型
                            if (col.MaxLength != 0 && !isDataOk && col.MaxLength < Encoding.Default.GetBytes(upValue).Length)
                            {
                                sbIssue.Append("数据长度超过了系统允许长度；");
                            }
                            // With no DataType the column's Regex is applied to non-empty values;
                            // otherwise CheckDataType parses into upObj, and numeric types are
                            // then checked for sign and zero.
                            if (col.DataType == DataType.None)
                            {
                                string reg1 = col.Regex;
                                if (!isDataOk && !Regex.IsMatch(upValue, reg1))
                                {
                                    sbIssue.Append("数据格式不对；");
                                }

                            }
                            else if (!isDataOk && !upValue.CheckDataType(col.DataType, ref upObj))
                            {
                                sbIssue.Append("数据类型不对；");
                            }
                            else if (!isDataOk)
                            {//判断数据类型为数值时是否允许小于0或等于0
                                // Negative values are reported before zero, so one cell gets at
                                // most one of these two messages.
                                if (col.DataType == DataType.Decimal || col.DataType == DataType.Int)
                                {
                                    var dev = Convert.ToDecimal(upValue);
                                    if (!col.IsAllowNegtive && dev < 0M)
                                    {
                                        sbIssue.Append("不能为负数；");
                                    }
                                    else if (!col.IsAllowZero && dev == 0M)
                                    {
                                        sbIssue.Append("不能为零；");
                                    }
                                }
                            }

                            // A required column with no AlternateSource fails when empty; with an
                            // AlternateSource, an empty cell passes only if the alternate column
                            // has a value.
                            if (col.IsRequired == 1 && string.IsNullOrEmpty(col.AlternateSource) && isDataOk)
                            {
                                sbIssue.Append("不能为空；");
                            }
                            else if (!string.IsNullOrEmpty(col.AlternateSource) && isDataOk)
                            {//备选校验 比如运费，对应列没有填写那么备选没填则不能导入
                                // AlternateSource is lowercased and looked up among newDt's
                                // renamed columns, so it must name a Target; when that column is
                                // missing from the sheet the Tip is added whenever the cell is
                                // empty.
                                var alternateSource = col.AlternateSource.ToLower();
                                if (newDt.Columns.IndexOf(alternateSource) >= 0)
                                {
                                    var alternateValue = drSource[alternateSource];
                                    if (alternateValue == DBNull.Value || alternateValue == null || string.IsNullOrEmpty(alternateValue.ToString()))
                                    {
                                        sbIssue.AppendFormat(col.Tip);
                                    }
                                }
                                else
                                {
                                    sbIssue.AppendFormat("{0};", col.Tip);
                                }
                            }
                            // An issue in any cell marks the whole import as failed, while the
                            // loop continues so every row still gets its own message.
                            if (sbIssue.Length > 0)
                            {
                                sbValidateContent.AppendFormat("{0}{1}", sourceDesc, sbIssue.ToString());
                                isOk = false;
                            }
                            // seq is written only inside the matched-column branch, so a row with
                            // no matched column keeps an empty seq.
                            dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = k;
                            // Stores the parsed value when conversion produced one, else the cleaned
                            // text that was checked; a cell that is empty once cleaned stays empty.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = upObj != null ? upObj : isDataOk ? DBNull.Value : (object)upValue;
                        }
                    }
                }
                //客户端检验结果并显示于表中
                drSourceResult["导入结果"] = sbValidateContent.Length > 0 ? string.Format("验证失败:{0}", sbValidateContent.ToString()) : "验证成功"; ;
            }
            return isOk ? true : false;
        }
    }
}
