/*
 * Checks a spreadsheet of forbidden delivery areas, given as province, city and district, against
 * a column template and builds request objects for the ForbidSendAreaImport API. ConvertTo copies
 * the sheet and has FilterData rename template headers to lowercase field names, validate each
 * cell and record a verdict per row in a "导入结果" column. When all rows pass, the rows are wrapped
 * with the shop, user, login, LogistBTypeID and ForbidID values from Param. GetResult then maps
 * the API reply back onto a copy of the mapped table, using each item's Seq as the row index.
 */
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model;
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
    /// 物流模块-禁发区导入-剧发区域导入
    /// </summary>
    [Pluggable("ForbidSendAreaImport")]
    public class ForbidAreaBLL : DefaultBLL<ForbidAreaParam, ForbidAreaResult>, IBusiness
    {
        /// <summary>
        /// Operates on a DataTable.Copy and returns it, so the caller's table keeps its state. On
        /// success the returned copy has the verdict column and apiData holds the requests. On
        /// every early return errMsg explains why and apiData is not replaced.
        /// </summary>
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<ForbidAreaResult> apiData)
        {
            DataTable dt = tmpXlsDt.Copy();
            if (dt == null || dt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
                return dt;
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                // The verdict column is added by FilterData, so its presence shows this sheet was
                // already processed.
                errMsg = "数据已导入。";
                return dt;
            }
            else
            {
                DataTable tmpXlsForceDt = null;//解析后的
                //从源表复制数据到预导入临时表
                bool validateResult = FilterData(TableCfg, ref tmpXlsForceDt, ref dt);
                if (!validateResult)
                {
                    //客户端验证不通过，无需发送，
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                    // dt already has a verdict for every row, so returning it shows the user which
                    // cells failed.
                    return dt;
                }
                // Exactly 9999 rows are accepted; one more is refused. The mapped table has one
                // row per sheet row.
                if (tmpXlsForceDt != null && tmpXlsForceDt.Rows.Count > maxPostBillCount)
                {
                    errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                    return dt;
                }

                apiData = new List<ForbidAreaResult>();

                //分批发送
                if (tmpXlsForceDt != null && tmpXlsForceDt.Rows.Count > maxPostBillCount)
                {
                    var apiItem = new ForbidAreaResult
                    {
                        ZT = Param.ZT,
                        EShop = Param.EShop,
                        User = Param.User,
                        LoginMark = Param.LoginMark,
                        LogistBTypeID = Param.LogistBTypeID,
                        ForbidID = Param.ForbidID
                    };
                    var dtItem = tmpXlsForceDt.DataTableToList<ForbidSendAreaItemResult>();
                    //分批次条数
                    int pageCount = dtItem.Count % maxPostBillCount == 0 ? dtItem.Count / maxPostBillCount : (dtItem.Count / maxPostBillCount) + 1;
                    // Page count rounds up: 10000 items give 10000 / 9999 = 1 with remainder 1, so
                    // two pages of 9999 and 1 item are cut with Skip/Take.
                    apiData = Enumerable.Range(1, pageCount).Select(i => dtItem.Skip((i - 1) * maxPostBillCount).Take(maxPostBillCount)).Select(x => { apiItem.Items = x.ToList(); return apiItem; }).ToList();
                }
                else
                {
                    // The request carries LogistBTypeID and ForbidID from Param as well as the
                    // account fields.
                    var apiItems = tmpXlsForceDt.DataTableToList<ForbidSendAreaItemResult>();
                    apiData.Add(new ForbidAreaResult
                    {
                        ZT = Param.ZT,
                        EShop = Param.EShop,
                        User = Param.User,
                        LoginMark = Param.LoginMark,
                        LogistBTypeID = Param.LogistBTypeID,
                        ForbidID = Param.ForbidID,
                        Items = apiItems.ToList()
                    });
                }
            }

            return dt;
        }

        /// <summary>
        /// 过滤数据内容
        /// </summary>
        private bool FilterData(TableCfg tplCfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // The copy dt has its headers renamed and is read for values, while dtSource keeps the
            // sheet headers and gets the verdict. Because dt is copied before the verdict column
            // is added, the two tables share row positions.
            var dt = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);// 设置在第一列  

            bool isValidate = true;
            //模板配置汇总
            var columns = tplCfg.ColumnsData;

            // Only template columns and "seq" go into dtResult, all typed object so that any
            // converted value fits.
            dtResult = new DataTable();
            dtResult.Columns.Add("seq", typeof(object));
            //标识序号
            Type t = typeof(object);

            //设置新datatable的表头
            foreach (DataColumn item in dt.Columns)
            {
                // Source must equal the sheet header exactly. A matched header becomes its
                // lowercase Target, so "区/县" becomes "district"; an unmatched column is neither
                // validated nor sent.
                var ccfg = columns.Find(c => c.Source == item.ColumnName);
                if (ccfg != null)
                {
                    item.ColumnName = ccfg.Target.ToLower();
                    dtResult.Columns.Add(item.ColumnName, t);
                }
            }

            for (int rIndex = 0; rIndex < dt.Rows.Count; rIndex++)
            {
                var dr = dt.Rows[rIndex];
                var drSource = dtSource.Rows[rIndex];
                // Holds the errors of every column in the row, since checking does not stop at the
                // first failure.
                StringBuilder rowMessage = new StringBuilder(8000);
                var newRow = dtResult.NewRow();
                // The row is added first and filled below through the last row of dtResult.
                dtResult.Rows.Add(newRow);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var fieldName = dt.Columns[i].ColumnName;
                    if (dtResult.Columns.IndexOf(fieldName) < 0) continue; //汇总中不存在
                    //获取当前模板设置的单元格配置
                    var current = columns.Find(c => c.Target.ToLower() == fieldName);
                    if (current == null) continue;

                    // Null and DBNull cells both become empty text.
                    string value = dr[i] != DBNull.Value && dr[i] != null ? dr[i].ToString() : string.Empty;
                    //清除制表符 回车 换行
                    string strRegex = @"[\t\n\r]";
                    value = Regex.Replace(value, strRegex, string.Empty, RegexOptions.IgnoreCase);
                    value = value.Trim();

                    // A cell holding only whitespace or line breaks is empty after cleaning, which
                    // skips the format checks and applies the required rule.
                    bool isNull = string.IsNullOrEmpty(value);
                    string columnSource = current.Source;

                    StringBuilder isColumnOK = new StringBuilder();
                    string msgFormat = string.Format("【{0}】列：", columnSource);
                    #region 数据验证
                    // Set by CheckDataType to the converted value; if it stays null, the original
                    // cell is stored.
                    object dataValue = null;

                    //数据长度
                    if (current.MaxLength != 0 && !isNull && current.MaxLength < Encoding.Default.GetBytes(value).Length)
                    {
                        // The limit is in bytes of Encoding.Default, so a character taking several
                        // bytes counts several times; a MaxLength of 0 disables the check.
                        isColumnOK.Append("数据长度超过了系统允许长度；");
                    }

                    //数据类型<->如果该行没有填写，则跳过；
                    if (current.DataType == CallaRa.Import.Model.Enumeration.DataType.None)
                    {
                        // With DataType None the column is checked only against its Regex pattern.
                        // Other types use CheckDataType, and Decimal and Int then also get the
                        // sign and zero rules.
                        string regex = current.Regex;
                        if (!isNull && !Regex.IsMatch(value, regex))
                        {
                            isColumnOK.Append("数据格式不对；");
                        }
                    }
                    else if (!isNull && !ImportUtils.CheckDataType(value, current.DataType, ref dataValue))
                    {
                        isColumnOK.Append("数据类型不对；");
                    }
                    else if (!isNull)
                    {
                        if (current.DataType == DataType.Decimal || current.DataType == DataType.Int)
                        {
                            //数值的验证
                            decimal valueDecimal = Convert.ToDecimal(value);
                            // A negative value with IsAllowNegtive false reports only "不能为负数；",
                            // because the zero check is the else branch.
                            if (!current.IsAllowNegtive && valueDecimal < 0)
                            {
                                isColumnOK.Append("不能为负数；");
                            }
                            else if (!current.IsAllowZero && valueDecimal == 0)
                            {
                                isColumnOK.Append("不能为零；");
                            }
                        }
                    }

                    // Without an AlternateSource, a required empty column fails with "不能为空；". With
                    // one, the empty column fails only if the alternate column is absent from the
                    // sheet or also empty in this row.
                    if ((current.IsRequired == 1 && string.IsNullOrEmpty(current.AlternateSource)) && isNull)
                    {
                        isColumnOK.Append("不能为空；");
                    }
                    else if ((!string.IsNullOrEmpty(current.AlternateSource) && isNull))//如果本列非必输项，且可以被备用列代替
                    {
                        // The lookup is against dt's renamed headers, so AlternateSource must give
                        // the other column's Target, not its sheet header.
                        string key = current.AlternateSource.ToLower();
                        if (dt.Columns.IndexOf(key) >= 0)//备用源存在于当前表
                        {
                            //检测同行时，其他列是否有值了
                            var otherColValue = dr[key];
                            if (otherColValue == DBNull.Value || otherColValue == null || string.IsNullOrEmpty(otherColValue.ToString()))
                            {
                                isColumnOK.AppendFormat(current.Tip); //备用列也没有填
                            }
                        }
                        else
                        {
                            isColumnOK.AppendFormat("{0};", current.Tip); //备用列没有
                        }
                    }
                    #endregion

                    // Any failing cell makes the method return false so nothing is sent. Example:
                    // an empty 市 yields "【市】列：不能为空；".
                    if (isColumnOK.Length > 0)
                    {
                        //错误信息
                        rowMessage.AppendFormat("{0}{1}", msgFormat, isColumnOK.ToString());
                        isValidate = false;
                    }

                    // Zero-based position of the row in the sheet data, which GetResult uses as
                    // the row index for reply items.
                    dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = rIndex;
                    // The original cell from dt is stored, as it was before trimming, unless a
                    // converted value exists.
                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (dataValue == null ? dr[fieldName] : dataValue);
                }

                // Written to dtSource, the table ConvertTo returns; it reads "验证成功" or "验证失败:"
                // followed by the column messages.
                drSource["导入结果"] = rowMessage.Length > 0 ? string.Format("验证失败:{0}", rowMessage.ToString()) : "验证成功";
            }


            return isValidate;
        }

        /// <summary>
        /// Copies the mapped table and puts the verdict column first. Reply items are converted to
        /// ForbidSendAreaItemResult through a JSON round trip to read Seq and Message, and each
        /// valid Seq marks that row as failed.
        /// </summary>
        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            var dt = tmpXlsForceDt.Copy();
            DataColumn column = new DataColumn("导入结果");
            column.DataType = Type.GetType("System.String");
            dt.Columns.Add(column);
            dt.Columns["导入结果"].SetOrdinal(0); // 设置在第一列  

            //系统验证结果
            List<DataRow> rowsErrors = new List<DataRow>();
            // When the reply has items, per-row verdicts come from them; without items every row
            // gets the overall message.
            bool isItemsExistData = result.Items != null && result.Items.Count > 0;
            //是否分批源表--注意此时Seq和索引
            if (isItemsExistData && result.IsError)
            {
                //错误的列信息
                var errs = result.Items.Select(x => JsonConvert.DeserializeObject<ForbidSendAreaItemResult>(ConvertUtils.ToJson(x)));
                foreach (var err in errs)
                {
                    // Items with a Seq outside the table or with an empty Message are skipped.
                    if (err.Seq >= 0 && err.Seq < dt.Rows.Count && !string.IsNullOrEmpty(err.Message))
                    {
                        var row = dt.Rows[err.Seq];
                        row["导入结果"] = string.Format("导入失败：{0}", err.Message);
                        rowsErrors.Add(row);
                    }
                }
            }
            //整体的验证信息
            string bachError = result.IsError ? string.Format("导入失败：{0}", result.Message) : (isItemsExistData ? null : "导入成功");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                if (!isItemsExistData)
                {
                    row["导入结果"] = bachError;
                    continue;
                }

                // The verdict column starts empty, so only rows set from a reply item already have
                // text.
                bool isExistError = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());

                // Example: two rows, IsError true, one item with Seq 0 and Message "y": row 0
                // reads "导入失败：y" and row 1 reads "导入成功".
                if (!rowsErrors.Exists(c => c == row))
                {
                    row["导入结果"] = isExistError ? row["导入结果"] : "导入成功";
                }
            }

            return dt;
        }

        /// <summary>
        /// Template for the sheet "禁发区域明细": three required columns, 省, 市 and 区/县, each limited to
        /// 50 bytes and mapped to Province, City and District. DataBeginRow and ColumnID are not
        /// read in this class.
        /// </summary>
        public override TableCfg GetConfig()
        {
            TableCfg tplCfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                DataBeginRow = 2,
                SheetName = "禁发区域明细"
            };
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 1,
                MaxLength = 50,
                IsRequired = 1,
                Source = "省",
                Target = "Province"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 2,
                MaxLength = 50,
                IsRequired = 1,
                Source = "市",
                Target = "City"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 3,
                MaxLength = 50,
                IsRequired = 1,
                Source = "区/县",
                Target = "District"
            });
            return tplCfg;
        }

        /// <summary>
        /// Selects the API for this importer; StructureMap resolves the class under the name
        /// "ForbidSendAreaImport" given by the Pluggable attribute.
        /// </summary>
        public override ApiName ApiName
        {
            get { return ApiName.ForbidSendAreaImport; }
        }

        /// <summary>
        /// ConvertTo refuses a sheet with more mapped rows than this.
        /// </summary>
        protected const int maxPostBillCount = 9999;//明细表不得超过的单量
    }
}
