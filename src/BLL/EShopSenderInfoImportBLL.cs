/*
 * Validates a spreadsheet of shop sender details against a fixed column template and packs the
 * accepted rows into request objects for the EShopSenderInfo API. ConvertTo copies the sheet and
 * calls FilterData, which maps each template header to a lowercase field name, checks every cell
 * and writes a verdict for each row into a "导入结果" column. When every row passes, the mapped rows
 * are wrapped with the shop, user and login details from Param. After the API call, GetResult
 * copies the mapped table and fills the same verdict column from the reply, using each returned
 * item's Seq as a row index. GetConfig supplies the template that FilterData reads through
 * TableCfg.
 */
namespace CallaRa.Import.BLL
{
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

    /// <summary>
    ///     网店寄件人信息
    /// </summary>
    [Pluggable("EShopSenderInfo")]
    public class EShopSenderInfoImportBLL : DefaultBLL<EShopSenderInfoParam, EShopSenderInfoResult, EShopSenderInfoItemResult>
    {
        /// <summary>
        /// Selects the API for this importer; the Pluggable attribute registers the class with
        /// StructureMap under the name "EShopSenderInfo" so it can be resolved by that key.
        /// </summary>
        public override ApiName ApiName
        {
            get { return ApiName.EShopSenderInfo; }
        }

        /// <summary>
        /// 明细表不得超过的单量
        /// </summary>
        protected const int maxPostBillCount = 9999;

        /// <summary>
        /// Works on a DataTable.Copy, so the caller's table is left as it was, and returns that
        /// copy. After validation the copy carries the "导入结果" column with each row's verdict.
        /// apiData is replaced only when validation passes and the row count is within the limit;
        /// on every early return errMsg holds the reason.
        /// </summary>
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<EShopSenderInfoResult> apiData)
        {
            DataTable dt = tmpXlsDt.Copy();
            if (dt == null || dt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
                return dt;
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                // FilterData adds the verdict column, so a sheet that already has it has been
                // through this method before and is refused.
                errMsg = "数据已导入。";
                return dt;
            }
            else
            {
                DataTable tmpXlsForceDt = null;//解析后的
                //从源表复制数据到预导入临时表
                bool validateResult = FilterData(TableCfg, ref tmpXlsForceDt, ref dt);
                // FilterData has already added the verdict column to dt even on failure, so
                // returning dt lets the user see which cells failed.
                if (!validateResult)
                {
                    //客户端验证不通过，无需发送，
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                    return dt;
                }
                // FilterData adds one mapped row per sheet row, so this counts the rows of the
                // sheet.
                if (tmpXlsForceDt != null && tmpXlsForceDt.Rows.Count > maxPostBillCount)
                {
                    errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                    return dt;
                }

                apiData = new List<EShopSenderInfoResult>();
                //分批发送
                if (tmpXlsForceDt != null && tmpXlsForceDt.Rows.Count > maxPostBillCount)
                {
                    var apiItem = new EShopSenderInfoResult
                    {
                        ZT = Param.ZT,
                        EShop = Param.EShop,
                        User = Param.User,
                        LoginMark = Param.LoginMark
                    };
                    var dtItem = tmpXlsForceDt.DataTableToList<EShopSenderInfoItemResult>();
                    //分批次条数
                    int pageCount = dtItem.Count % maxPostBillCount == 0 ? dtItem.Count / maxPostBillCount : (dtItem.Count / maxPostBillCount) + 1;
                    // pageCount rounds up: 20000 items give 20000 / 9999 = 2 with remainder 2, so
                    // pageCount is 3 and Skip/Take cut pages of 9999, 9999 and 2 items.
                    apiData = Enumerable.Range(1, pageCount).Select(i => dtItem.Skip((i - 1) * maxPostBillCount).Take(maxPostBillCount)).Select(x => { apiItem.Items = x.ToList(); return apiItem; }).ToList();
                }
                else
                {
                    // GetResult treats the Seq of each returned item as a row index, which matches
                    // the "seq" value FilterData stores for every row.
                    var apiItems = tmpXlsForceDt.DataTableToList<EShopSenderInfoItemResult>();
                    apiData.Add(new EShopSenderInfoResult
                    {
                        ZT = Param.ZT,
                        EShop = Param.EShop,
                        User = Param.User,
                        LoginMark = Param.LoginMark,
                        Items = apiItems.ToList()
                    });
                }
            }

            return dt;
        }

        /// <summary>
        /// 过滤数据内容
        /// </summary>
        /// <param name="tplCfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg tplCfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // dt is the working copy whose headers are renamed to target names, while dtSource
            // keeps the sheet headers and receives the verdict column. dt is copied before that
            // column is added, so row i in both tables is the same sheet row, which the loop below
            // relies on.
            var dt = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);// 设置在第一列  

            bool isValidate = true;
            //模板配置汇总
            var columns = tplCfg.ColumnsData;

            // dtResult holds only the template columns plus "seq", all typed object, so converted
            // values of any type fit.
            dtResult = new DataTable();
            dtResult.Columns.Add("seq", typeof(object));
            //标识序号
            Type t = typeof(object);

            //设置新datatable的表头
            foreach (DataColumn item in dt.Columns)
            {
                // Headers are matched to Source exactly and case-sensitively. A matched header is
                // renamed to its lowercase Target, so "寄件人" becomes "linkman". A header with no
                // template entry keeps its name and is never checked or sent.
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
                // Collects the messages of every failing column in this row. Checking continues
                // after a failure, so the verdict lists each problem.
                StringBuilder rowMessage = new StringBuilder(8000);
                var newRow = dtResult.NewRow();
                // The row is added before its cells are filled, so the writes below go through the
                // table's last row.
                dtResult.Rows.Add(newRow);
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var fieldName = dt.Columns[i].ColumnName;
                    if (dtResult.Columns.IndexOf(fieldName) < 0) continue; //汇总中不存在
                    //获取当前模板设置的单元格配置
                    var current = columns.Find(c => c.Target.ToLower() == fieldName);
                    if (current == null) continue;

                    // DBNull and null cells are both treated as empty text.
                    string value = dr[i] != DBNull.Value && dr[i] != null ? dr[i].ToString() : string.Empty;
                    //清除制表符 回车 换行
                    string strRegex = @"[\t\n\r]";
                    value = Regex.Replace(value, strRegex, string.Empty, RegexOptions.IgnoreCase);
                    value = value.Trim();

                    // After cleaning, a cell that held only spaces, tabs or line breaks counts as
                    // empty. That skips the format checks and triggers the required rule.
                    bool isNull = string.IsNullOrEmpty(value);
                    string columnSource = current.Source;

                    StringBuilder isColumnOK = new StringBuilder();
                    string msgFormat = string.Format("【{0}】列：", columnSource);
                    #region 数据验证
                    // CheckDataType puts the converted value here when it runs; if it does not,
                    // dataValue stays null and the raw cell is stored instead.
                    object dataValue = null;

                    //数据长度
                    if (current.MaxLength != 0 && !isNull && current.MaxLength < Encoding.Default.GetBytes(value).Length)
                    {
                        // MaxLength counts the bytes of Encoding.Default, not characters, so a
                        // character that encodes to several bytes uses several units of the limit;
                        // a MaxLength of 0 means no limit.
                        isColumnOK.Append("数据长度超过了系统允许长度；");
                    }

                    //数据类型<->如果该行没有填写，则跳过；
                    if (current.DataType == CallaRa.Import.Model.Enumeration.DataType.None)
                    {
                        // With DataType None the column is checked only against its Regex pattern.
                        // Any other type goes through CheckDataType, and only Decimal and Int also
                        // get the sign and zero checks.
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
                            // The cleaned text is parsed again. The zero check is in the else
                            // branch, so a negative value reports only the negative error: "-5"
                            // with IsAllowNegtive false gives "不能为负数；".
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

                    // A required column without an AlternateSource must be filled. A column with
                    // an AlternateSource is never reported as empty here. It fails only when the
                    // alternate column is missing from the sheet or is also empty in this row.
                    if ((current.IsRequired == 1 && string.IsNullOrEmpty(current.AlternateSource)) && isNull)
                    {
                        isColumnOK.Append("不能为空；");
                    }
                    else if ((!string.IsNullOrEmpty(current.AlternateSource) && isNull))//如果本列非必输项，且可以被备用列代替
                    {
                        // AlternateSource is lowercased and looked up among dt's renamed headers,
                        // so it has to name the alternate column's Target, not its sheet header.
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

                    // One failing cell makes the whole result false, so nothing is sent. Example:
                    // an empty 寄件人 adds "【寄件人】列：不能为空；".
                    if (isColumnOK.Length > 0)
                    {
                        //错误信息
                        rowMessage.AppendFormat("{0}{1}", msgFormat, isColumnOK.ToString());
                        isValidate = false;
                    }

                    // seq is the row's zero-based position in the sheet data; GetResult uses it to
                    // find the row again.
                    dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = rIndex;
                    // Stores the converted value when CheckDataType produced one. Otherwise it
                    // stores the original cell from dt, which is the value before trimming.
                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (dataValue == null ? dr[fieldName] : dataValue);
                }

                // The verdict goes into dtSource, the table ConvertTo returns: for example
                // "验证失败:【电话】列：不能为空；" or "验证成功".
                drSource["导入结果"] = rowMessage.Length > 0 ? string.Format("验证失败:{0}", rowMessage.ToString()) : "验证成功";
            }


            return isValidate;
        }

        /// <summary>
        /// Builds the table shown after the API call: a copy of the mapped table with the verdict
        /// column placed first. Reply items are turned into EShopSenderInfoItemResult through a
        /// JSON round trip so that Seq and Message can be read.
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
            // Items in the reply decide the mode: when there are items, per-row errors come from
            // them; when there are none, every row gets the overall outcome.
            bool isItemsExistData = result.Items != null && result.Items.Count > 0;
            //是否分批源表--注意此时Seq和索引
            if (isItemsExistData && result.IsError)
            {
                //错误的列信息
                var errs = result.Items.Select(x => JsonConvert.DeserializeObject<EShopSenderInfoItemResult>(ConvertUtils.ToJson(x)));
                foreach (var err in errs)
                {
                    // An item whose Seq falls outside the table's rows, or whose Message is empty,
                    // is ignored.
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
                // Example: IsError with no items marks every row "导入失败：" plus the reply message.
                if (!isItemsExistData)
                {
                    row["导入结果"] = bachError;
                    continue;
                }

                // The verdict column is new, so any row not set from an item is still empty here.
                bool isExistError = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());

                // Example: three rows, IsError true, one item with Seq 1 and Message "x": row 1
                // reads "导入失败：x", and rows 0 and 2 read "导入成功".
                if (!rowsErrors.Exists(c => c == row))
                {
                    row["导入结果"] = isExistError ? row["导入结果"] : "导入成功";
                }
            }

            return dt;
        }

        /// <summary>
        /// Template for the sheet "网店关联寄件人信息明细". It has five columns, each required with no
        /// alternate and a byte limit, and each maps a sheet header to a field name. DataBeginRow
        /// and ColumnID are not read in this class.
        /// </summary>
        public override TableCfg GetConfig()
        {
            TableCfg tplCfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                DataBeginRow = 1,
                SheetName = "网店关联寄件人信息明细"
            };
            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 1,
                MaxLength = 50,
                IsRequired = 1,
                Source = "网店名称",
                Target = "EShopName"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 3,
                MaxLength = 40,
                IsRequired = 1,
                Source = "寄件人",
                Target = "LinkMan"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 4,
                MaxLength = 20,
                IsRequired = 1,
                Source = "电话",
                Target = "MTel"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 5,
                MaxLength = 50,
                IsRequired = 1,
                Source = "地区",
                Target = "AreaName"
            });

            tplCfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 6,
                MaxLength = 200,
                IsRequired = 1,
                Source = "寄件地址",
                Target = "Address"
            });

            return tplCfg;
        }
    }
}
