/*
 * Validates the rows of an exchange-bill spreadsheet against column rules, turns the valid data
 * into a request for the exchange import API, and maps the API's reply back onto the rows.
 * ConvertTo is the entry point. It copies the sheet and calls FilterData, which writes a verdict
 * into a leading 导入结果 column of that copy. FilterData also builds a second table of renamed, typed
 * values with a seq column holding each row's index, and that table becomes the request's Items.
 * GetResult later matches returned items to rows by Seq to fill a fresh 导入结果 column. GetConfig
 * builds the column rules: source header, target field, byte limit, required flag and numeric
 * type.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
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
    /// StructureMap can resolve this class by the instance name ExchangeImport, which matches the
    /// ApiName value returned below.
    /// </summary>
    [Pluggable("ExchangeImport")]
    public class ExchangeBillBLL : DefaultBLL<ImportParam, ExchangeBillResult, ExchangeBillItemResult>
    {
        /// <summary>
        /// Upper bound on validated rows per import; ConvertTo rejects a sheet whose row count
        /// exceeds it.
        /// </summary>
        protected const int maxPostBillCount = 9999;
        public override ApiName ApiName
        {
            get
            {
                return ApiName.ExchangeImport;
            }
        }
        /// <summary>
        /// Returns the copied sheet with verdicts attached and sets errMsg when it stops early.
        /// apiData is replaced only once validation and the size check pass.
        /// </summary>
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<ExchangeBillResult> apiData)
        {
            // Working on a copy leaves the caller's table unchanged; the copy is what gains the
            // verdict column.
            DataTable tmpBillDt = tmpXlsDt.Copy();
            if (tmpBillDt == null || tmpBillDt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
                return tmpBillDt;
            }
            // A table that already carries the verdict column came back from an earlier pass, and
            // FilterData would try to add that column again.
            if (tmpBillDt.Columns.Contains("导入结果"))
            {
                errMsg = "数据已导入。";
                return tmpBillDt;
            }
            DataTable dtResult = null;
            // FilterData adds verdicts to tmpBillDt through the ref parameter, so even on failure
            // the returned table shows which cells were rejected.
            if (!this.FilterData(this.TableCfg, ref dtResult, ref tmpBillDt))
            {
                errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                return tmpBillDt;
            }
            // dtResult has one row per source row, so 10000 sheet rows are rejected here while
            // 9999 are accepted.
            if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
            {
                errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                return tmpBillDt;
            }
            apiData = new List<ExchangeBillResult>();
            if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
            {
                ExchangeBillResult data = new ExchangeBillResult() { ZT = Param.ZT, EShop = Param.EShop, User = Param.User, LoginMark = Param.LoginMark };
                List<ExchangeBillItemResult> dtItem = ConvertUtils.DataTableToList<ExchangeBillItemResult>(dtResult);
                int count = dtItem.Count % maxPostBillCount == 0 ? dtItem.Count / maxPostBillCount : dtItem.Count / maxPostBillCount + 1;
                apiData = Enumerable.Range(1, count)
                    .Select(i => dtItem
                        .Skip((i - 1) * maxPostBillCount).Take(maxPostBillCount))
                        .Select(x => { data.Items = x.ToList(); return data; })
                    .ToList();
            }
            else
            {
                // DataTableToList maps the lowercase target columns and seq onto item objects, and
                // a single request carries all of them plus the session fields from Param.
                List<ExchangeBillItemResult> itemResult = ConvertUtils.DataTableToList<ExchangeBillItemResult>(dtResult);
                apiData.Add(new ExchangeBillResult { ZT=Param.ZT,EShop=Param.EShop,User=Param.User,LoginMark=Param.LoginMark, Items = itemResult.ToList() });
            }
            return tmpBillDt;
        }
        /// <summary>
        /// 客户端校验
        /// </summary>
        /// <param name="tplCfg"></param>
        /// <param name="dtResult">通过后的数据源转换后的指定格式（含相关验证失败消息）</param>
        /// <param name="dtSource">原始源</param>
        /// <returns>true:验证通过,false:验证失败</returns>
        private bool FilterData(TableCfg tplCfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // dt gets its headers renamed to target names, while dtSource keeps the original
            // headers and receives the verdicts.
            DataTable dt = dtSource.Copy();
            // The verdict column is moved to position 0 so it appears first in the returned sheet.
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool isPass = true;
            List<ColumnCfg> lstCfg = tplCfg.ColumnsData;
            dtResult = new DataTable();
            // seq holds the zero-based source row index; the API echoes it back as Seq so
            // GetResult can find the row again.
            dtResult.Columns.Add("seq", typeof(object));
            Type typeObject = typeof(object);
            // A header equal to a rule's Source is renamed to its lowercase Target, e.g. 订单编号
            // becomes billcode. Unmatched headers keep their names and are skipped below, because
            // dtResult has no such column.
            foreach (DataColumn column in dt.Columns)
            {
                ColumnCfg Cfg = lstCfg.Find((ColumnCfg c) => { return c.Source == column.ColumnName; });
                if (Cfg != null)
                {
                    column.ColumnName = Cfg.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, typeObject);
                }
            }
            // dt is a copy of dtSource, so index i addresses the same spreadsheet row in both
            // tables.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow sourceRow = dt.Rows[i];
                DataRow dataRow = dtSource.Rows[i];
                StringBuilder builder = new StringBuilder(8000);
                DataRow drResult = dtResult.NewRow();
                // The row is added before it is filled, so Rows.Count - 1 below always refers to
                // it.
                dtResult.Rows.Add(drResult);
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    string fieldName = dt.Columns[j].ColumnName;
                    if (dtResult.Columns.IndexOf(fieldName) >= 0)
                    {
                        ColumnCfg Cfg = lstCfg.Find((ColumnCfg c) => { return c.Target.ToLower() == fieldName; });
                        if (Cfg != null)
                        {
                            // Null and DBNull become an empty string. Tabs and line breaks are
                            // then removed and the result trimmed, so a cell holding only
                            // whitespace counts as empty.
                            string strData = (sourceRow[j] != DBNull.Value && sourceRow[j] != null) ? sourceRow[j].ToString() : string.Empty;
                            string pattern = "[\\t\\n\\r]";
                            strData = Regex.Replace(strData, pattern, string.Empty, RegexOptions.IgnoreCase);
                            strData = strData.Trim();
                            bool isNullOrEmpty = string.IsNullOrEmpty(strData);
                            string sourceField = Cfg.Source;
                            StringBuilder failBuild = new StringBuilder();
                            string errColumnName = string.Format("【{0}】列：", sourceField);
                            object result = null;
                            // A MaxLength of 0 means no limit, and an empty cell always passes.
                            // Length is the byte count under Encoding.Default, so a multi-byte
                            // character can use up more than one unit.
                            if ((Cfg.MaxLength != 0) && !(isNullOrEmpty || (Cfg.MaxLength >= Encoding.Default.GetBytes(strData).Length)))
                            {
                                failBuild.Append("数据长度超过了系统允许长度；");
                            }
                            // Untyped columns are checked against the rule's regular expression.
                            // Typed columns are parsed by CheckDataType instead, which can also
                            // hand back the converted value in result.
                            if (Cfg.DataType == DataType.None)
                            {
                                string expression = Cfg.Regex;
                                if (!isNullOrEmpty && !Regex.IsMatch(strData, expression))
                                {
                                    failBuild.Append("数据格式不对；");
                                }
                            }
                            else if (!isNullOrEmpty && !ImportUtils.CheckDataType(strData, Cfg.DataType, ref result))
                            {
                                failBuild.Append("数据类型不对；");
                            }
                            else if (!isNullOrEmpty)
                            {
                                // These sign checks run only after the value parsed. A negative
                                // number is reported only as negative, even when zero is also
                                // disallowed.
                                if ((Cfg.DataType == DataType.Decimal) || (Cfg.DataType == DataType.Int))
                                {
                                    decimal dataNumber = Convert.ToDecimal(strData);
                                    if (!Cfg.IsAllowNegtive && (dataNumber < decimal.Zero))
                                    {
                                        failBuild.Append("不能为负数；");
                                    }
                                    else if (!Cfg.IsAllowZero && (dataNumber == decimal.Zero))
                                    {
                                        failBuild.Append("不能为零；");
                                    }
                                }
                            }
                            // The required check applies only to rules without an AlternateSource.
                            // With one, an empty cell is accepted as long as the alternate column
                            // has a value.
                            if ((Cfg.IsRequired == 1 && string.IsNullOrEmpty(Cfg.AlternateSource)) && isNullOrEmpty)
                            {
                                failBuild.Append("不能为空；");
                            }
                            else if (!string.IsNullOrEmpty(Cfg.AlternateSource) && isNullOrEmpty)
                            {
                                string AlternateSource = Cfg.AlternateSource.ToLower();
                                // The alternate column is looked up by its lowercase name in dt,
                                // where matched headers now carry lowercase target names.
                                if (dt.Columns.IndexOf(AlternateSource) >= 0)
                                {
                                    object objAlternateValue = sourceRow[AlternateSource];
                                    if ((objAlternateValue == DBNull.Value) || (objAlternateValue == null) || string.IsNullOrEmpty(objAlternateValue.ToString()))
                                    {
                                        failBuild.AppendFormat(Cfg.Tip);
                                    }
                                }
                                else
                                {
                                    failBuild.AppendFormat("{0};", Cfg.Tip);
                                }
                            }
                            // Errors from every column of the row are collected. isPass turns false,
                            // but the loop continues so each row gets its full message.
                            if (failBuild.Length > 0)
                            {
                                // Each failing column adds a fragment such as 【订单编号】列：不能为空； to the
                                // row's message.
                                builder.AppendFormat("{0}{1}", errColumnName, failBuild.ToString());
                                isPass = false;
                            }
                            dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = i;
                            // The parsed value from CheckDataType is stored when there is one;
                            // otherwise the raw cell value is stored, not the cleaned string.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = result != null ? result : sourceRow[fieldName];
                        }
                    }
                }
                // The verdict goes into the original-header row of dtSource, which is the table
                // ConvertTo returns.
                dataRow["导入结果"] = builder.Length > 0 ? string.Format("验证失败:{0}", builder.ToString()) : "验证成功";
            }
            // False if any cell of any row failed; every row still has its verdict written.
            return isPass;
        }
        /// <summary>
        /// 获取导出Excel数据
        /// </summary>
        /// <param name="tmpXlsForceDt">导入需要的数据格式（包含不符合格式错误）</param>
        /// <param name="result">处理结果</param>
        /// <returns>处理后的数据</returns>
        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            // The new verdict column starts empty on every row, and the input table itself is not
            // changed.
            DataTable dt = tmpXlsForceDt.Copy();
            DataColumn column = new DataColumn("导入结果");
            column.DataType = typeof(string);
            dt.Columns.Add(column);
            dt.Columns["导入结果"].SetOrdinal(0);
            List<DataRow> failDataRows = new List<DataRow>();
            // When the API returns no items, all rows share one overall verdict; otherwise
            // verdicts are assigned row by row.
            bool hasData = (result.Items != null) && result.Items.Count > 0;
            if (hasData && result.IsError)
            {
                // Each item is round-tripped through JSON so Seq and Message can be read whatever
                // the item's runtime type is.
                foreach (ExchangeBillItemResult item in result.Items.Select(x => JsonConvert.DeserializeObject<ExchangeBillItemResult>(ConvertUtils.ToJson(x))))
                {
                    // An item is skipped if its Seq falls outside the table or it has no message;
                    // its row then counts as successful.
                    if ((item.Seq >= 0) && (item.Seq < dt.Rows.Count) && !string.IsNullOrEmpty(item.Message))
                    {
                        DataRow dr = dt.Rows[item.Seq];
                        dr["导入结果"] = string.Format("导入失败：{0}", item.Message);
                        failDataRows.Add(dr);
                    }
                }
            }
            // With no items, every row gets either 导入失败 plus the overall message when IsError is
            // set, or 导入成功.
            string importResult = result.IsError ? string.Format("导入失败：{0}", result.Message) : (hasData ? null : "导入成功");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                //如果没有传过去返回总表设置为错误的消息，如果有则按返回的消息显示
                if (!hasData)
                {
                    row["导入结果"] = importResult;
                    continue;
                }
                //result.Items是原样返回的数据，如果没有导入结果一定是导入成功的或因为客户端验证失败没有导入的
                bool isRowCustomerValid = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());
                // Rows already marked with an item-level failure above keep that message.
                DataRow failRow = failDataRows.Find((DataRow c) => { return c == row; });
                if (failRow != null)
                {
                    continue;
                }
                // A row that already has a verdict keeps it; every other row becomes 导入成功.
                row["导入结果"] = isRowCustomerValid ? row["导入结果"] : "导入成功";
            }
            return dt;
        }
        /// <summary>
        /// Each rule pairs a spreadsheet header (Source) with an API field (Target). FilterData
        /// lowercases Target for column names, and MaxLength is a byte limit.
        /// </summary>
        public override TableCfg GetConfig()
        {
            TableCfg cfg = new TableCfg() { ColumnsData = new List<ColumnCfg>() };
            cfg.DataBeginRow = 2;//默认
            cfg.SheetName = "换货单明细";//默认
            // Rules with IsRequired set to 1 and no AlternateSource reject an empty cell.
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "订单编号", Target = "BillCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 50, IsRequired = 0, Source = "网店售后单号", Target = "RefundID" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 4, MaxLength = 50, IsRequired = 1, Source = "售后原因", Target = "Reason" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 5, MaxLength = 50, IsRequired = 0, Source = "往来单位编号", Target = "BTypeCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 6, MaxLength = 20, IsRequired = 1, Source = "业务员编号", Target = "ElyCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 7, MaxLength = 50, IsRequired = 0, Source = "退货仓库编号", Target = "WhsCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 8, MaxLength = 50, IsRequired = 0, Source = "退货物流公司编号", Target = "LogistCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 9, MaxLength = 20, IsRequired = 0, Source = "退货物流单号", Target = "LogistBillCode" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 10, MaxLength = 200, IsRequired = 0, Source = "网店商品名称", Target = "EShopGoodsName" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 11, MaxLength = 150, IsRequired = 0, Source = "网店商品规格", Target = "EShopSKUName" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 12, MaxLength = 50, IsRequired = 1, Source = "本地商家编码", Target = "MCCode" });
            // Numeric rules set no MaxLength, so only parsing and the sign and zero rules apply to
            // them.
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 13, DataType = DataType.Decimal, IsRequired = 0, Source = "退货数量", Target = "Qty" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 14, DataType = DataType.Decimal, IsRequired = 0, Source = "退款金额", Target = "Amount" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 15, MaxLength = 50, IsRequired = 0, Source = "序列号", Target = "Serial" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 16, IsRequired = 0,DataType= DataType.Decimal, Source = "退买家运费", Target = "FreightTotal" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 17, IsRequired = 0, DataType = DataType.Decimal, Source = "发货数量", Target = "SendQty" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 18, IsRequired = 0, DataType = DataType.Decimal, Source = "发货金额", Target = "SendAmount" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 19, IsRequired = 0, DataType = DataType.Decimal, Source = "发货买家运费", Target = "BuyFreight" });
            cfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 20, IsRequired = 0, DataType = DataType.Decimal, Source = "优惠金额", Target = "Privilege" });
            return cfg;
        }
    }
}
