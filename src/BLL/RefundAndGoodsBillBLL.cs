/*
 * Validates a refund-and-return spreadsheet, converts it into one request for the
 * RefundAndGoodsImport interface, and writes the service's answer back onto the sheet row by row.
 * StructureMap registers the class under the key RefundAndGoodsImport. GetConfig supplies the
 * header-to-field map and the per-column rules. ConvertTo calls FilterData, which marks each row's
 * validation result in the sheet and builds a table of typed values keyed by lowercased target
 * names. Data is sent only when every row passes and there are no more than maxPostBillCount rows.
 * GetResult later uses each returned item's Seq to pick the zero-based row that receives its error
 * message.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using StructureMap;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CallaRa.Import.BLL
{
    [Pluggable("RefundAndGoodsImport")]
    public class RefundAndGoodsBillBLL : DefaultBLL<ImportParam, RefundAndGoodsBillResult, RefundAndGoodsBillItemResult>
    {
        /// <summary>
        /// 终端单据处理最大行数
        /// </summary>
        protected const int maxPostBillCount = 9999;

        #region Override Method
        /// <summary>
        /// 接口名
        /// </summary>
        public override ApiName ApiName
        {
            get { return ApiName.RefundAndGoodsImport; }
        }
        /// <summary>
        /// 转换成接口提交的数据
        /// </summary>
        /// <param name="tmpXlsDt"></param>
        /// <param name="errMsg"></param>
        /// <param name="apiData"></param>
        /// <returns></returns>
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<RefundAndGoodsBillResult> apiData)
        {
            // The caller's table is left unchanged; this copy is what the method returns, with or
            // without a result column.
            DataTable dtSource = tmpXlsDt.Copy();
            if (dtSource == null || dtSource.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dtSource.Columns.Contains("导入结果"))
            {
                // A 导入结果 column means FilterData or GetResult has already run on this sheet, so
                // importing it again is refused.
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                // FilterData changes dtSource in place by adding the result column, so the
                // returned table shows each row's messages even when this branch reports failure.
                if (!FilterData(this.TableCfg, out dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
                {
                    // dtResult has exactly one row per sheet row. A 10000-row sheet is refused,
                    // while 9999 rows are sent.
                    errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                }
                else
                {
                    apiData = new List<RefundAndGoodsBillResult>();
                    List<RefundAndGoodsBillItemResult> dtItem = ConvertUtils.DataTableToList<RefundAndGoodsBillItemResult>(dtResult);
                    // Every row becomes one entry in Items of a single request, stamped with the
                    // caller's ZT, EShop, User and LoginMark.
                    apiData.Add(
                              new RefundAndGoodsBillResult()
                              {
                                  ZT = this.Param.ZT,
                                  EShop = this.Param.EShop,
                                  User = this.Param.User,
                                  LoginMark = this.Param.LoginMark,
                                  Items = dtItem.ToList()
                              });
                }
            }
            return dtSource;
        }
        /// <summary>
        /// 客户端验证
        /// </summary>
        /// <param name="tplCfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg tplCfg, out DataTable dtResult, ref DataTable dtSource)
        {
            // Renaming happens only on this copy. dtSource keeps the user's headers and receives
            // the result text in a new first column.
            DataTable dt = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool isPass = true;
            List<ColumnCfg> tplDetails = tplCfg.ColumnsData;
            dtResult = new DataTable();
            dtResult.Columns.Add("seq", typeof(object));
            Type type = typeof(object);
            // Each header that exactly matches a config Source is renamed to its lowercased
            // Target, and a column of that name is added to dtResult. Headers without a match are
            // ignored completely.
            IEnumerator ie = dt.Columns.GetEnumerator();
            while (ie.MoveNext())
            {
                DataColumn column = (DataColumn)ie.Current;
                ColumnCfg tCFG = tplDetails.Find(c => c.Source == column.ColumnName);
                if (tCFG != null)
                {
                    column.ColumnName = tCFG.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, type);
                }
            }
            for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
            {
                DataRow dr = dt.Rows[rowIndex];
                DataRow drS = dtSource.Rows[rowIndex];
                StringBuilder resultError = new StringBuilder(8000);
                // The row is added before its cells are filled; the code below writes into the
                // last row of dtResult, which is this one.
                DataRow drResult = dtResult.NewRow();
                dtResult.Rows.Add(drResult);
                for (int colsIndex = 0; colsIndex < dt.Columns.Count; colsIndex++)
                {
                    string fieldName = dt.Columns[colsIndex].ColumnName;
                    // Only mapped columns are validated; an unmapped column has no dtResult column
                    // and is skipped.
                    if (dtResult.Columns.IndexOf(fieldName) >= 0)
                    {
                        ColumnCfg tpl = tplDetails.Find(c => c.Target.ToLower() == fieldName);
                        if (tpl != null)
                        {
                            string cell = dr[colsIndex] != DBNull.Value && dr[colsIndex] != null ? dr[colsIndex].ToString() : string.Empty;
                            string pattern = @"[\t\n\r]";
                            // Tabs and line breaks are stripped and the value is trimmed, so a
                            // cell of spaces or line breaks alone is treated as empty.
                            cell = Regex.Replace(cell, pattern, string.Empty, RegexOptions.IgnoreCase);
                            cell = cell.Trim();
                            bool isEmpty = string.IsNullOrEmpty(cell);
                            string SourceFieldDes = tpl.Source;
                            StringBuilder sbError = new StringBuilder(); ;
                            string columnError = string.Format("【{0}】列：", SourceFieldDes);
                            object cellValue = null;
                            // The byte count uses Encoding.Default, so a cell may break a limit
                            // such as 20 for 退货物流单号 with fewer than 20 characters when its
                            // characters encode to several bytes. Columns whose MaxLength is 0
                            // skip this check.
                            if (tpl.MaxLength != 0 && !isEmpty && tpl.MaxLength < Encoding.Default.GetBytes(cell).Length)
                            {
                                sbError.Append("数据长度超过了系统允许长度；");
                            }
                            //正则校验
                            if (tpl.DataType == DataType.None)
                            {
                                string pattern1 = tpl.Regex;
                                // Empty cells skip the pattern check; whether an empty cell is
                                // allowed is decided by the required check further down.
                                if (!isEmpty && !Regex.IsMatch(cell, pattern1))
                                {
                                    sbError.Append("数据格式不对；");
                                }
                            }
                            else if (!isEmpty && !ImportUtils.CheckDataType(cell, tpl.DataType, ref cellValue))
                            {
                                // CheckDataType can place a parsed value in cellValue; when it
                                // does, that value is stored for the column instead of the raw
                                // cell.
                                sbError.Append("数据类型不对；");
                            }
                            else if (!isEmpty)
                            {
                                //数据类型为Demical、INT时验证是否允许为负数和0
                                if (tpl.DataType == DataType.Decimal || tpl.DataType == DataType.Int)
                                {
                                    // This runs only after CheckDataType has accepted the cell,
                                    // which keeps the conversion from failing on text that is not
                                    // a number.
                                    decimal value = Convert.ToDecimal(cell);
                                    if (!tpl.IsAllowNegtive && value < 0)
                                    {
                                        sbError.Append("不能为负数；");
                                    }
                                    else if (!tpl.IsAllowZero && value == 0)
                                    {
                                        sbError.Append("不能为零；");
                                    }
                                }
                            }
                            // A required column that has an AlternateSource is not reported as
                            // empty here; the alternate column is checked instead.
                            if (tpl.IsRequired == 1 && string.IsNullOrEmpty(tpl.AlternateSource) && isEmpty)
                            {
                                sbError.Append("不能为空；");
                            }
                            else if (!string.IsNullOrEmpty(tpl.AlternateSource) && isEmpty)
                            {
                                // The name is lowercased and searched among the renamed columns,
                                // so AlternateSource has to be a Target name for this lookup to
                                // find it.
                                string alFieldName = tpl.AlternateSource.ToLower();
                                if (dt.Columns.IndexOf(alFieldName) >= 0)
                                {
                                    object cellAlValue = dr[alFieldName];
                                    if (cellAlValue == DBNull.Value || cellAlValue == null || string.IsNullOrEmpty(cellAlValue.ToString()))
                                    {
                                        // The Tip is appended here without a trailing separator,
                                        // unlike the branch for a missing alternate column.
                                        sbError.AppendFormat(tpl.Tip);
                                    }
                                }
                                else
                                {
                                    sbError.AppendFormat("{0};", tpl.Tip);
                                }
                            }
                            // One failing cell is enough to make the whole import fail, but
                            // checking goes on so that every row gets its full message.
                            if (sbError.Length > 0)
                            {
                                resultError.AppendFormat("{0}{1}", columnError, sbError.ToString());
                                isPass = false;
                            }
                            // seq stores the zero-based sheet row index. The same number comes
                            // back as Seq in GetResult to locate the row.
                            dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = rowIndex;
                            // The raw cell is used when no typed value was produced, including for
                            // the text columns.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = cellValue != null ? cellValue : dr[fieldName];
                        }
                    }
                }
                // Column messages are joined after the prefix, for example 验证失败:【退货数量】列：数据类型不对；; a
                // row with no errors gets 验证成功.
                drS["导入结果"] = resultError.Length > 0 ? string.Format("验证失败:{0}", resultError.ToString()) : "验证成功";
            }
            // ConvertTo builds apiData only when this is true.
            return isPass;
        }

        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            // The result column is added to a copy, which keeps the caller's table unchanged.
            DataTable tmpXlsDt = tmpXlsForceDt.Copy();
            DataColumn colResult = new DataColumn("导入结果");
            colResult.DataType = typeof(string);
            tmpXlsDt.Columns.Add(colResult);
            tmpXlsDt.Columns["导入结果"].SetOrdinal(0);
            List<DataRow> postErrorDatas = new List<DataRow>();
            // Without items, every row gets the same overall message: the service message on
            // error, or 导入成功.
            bool isHasItem = result.Items != null && result.Items.Count() > 0;//是否有子项
            if (isHasItem)//循环提交结果
            {
                if (result.IsError)
                {
                    // Each item is turned into JSON and read back as the item type, so that its
                    // Seq and Message fields can be read.
                    var errorDatas = result.Items.Select(x => JsonConvert.DeserializeObject<RefundAndGoodsBillItemResult>(ConvertUtils.ToJson(x)));
                    //有错误值
                    foreach (RefundAndGoodsBillItemResult data in errorDatas)
                    {
                        // Items whose Seq falls outside the sheet or whose Message is empty are
                        // skipped. Their rows end up marked as successful.
                        if (data.Seq >= 0 && data.Seq < tmpXlsDt.Rows.Count && !string.IsNullOrEmpty(data.Message))
                        {
                            DataRow dr = tmpXlsDt.Rows[data.Seq];
                            dr["导入结果"] = string.Format("导入失败：{0}", data.Message);//填充错误信息
                            postErrorDatas.Add(dr);
                        }
                    }
                }
            }
            // Null is only used when items exist, and in that case the loop below ignores it.
            string noItemValue = result.IsError ? string.Format("导入失败：{0}", result.Message) : isHasItem ? null : "导入成功";
            for (int i = 0; i < tmpXlsDt.Rows.Count; i++)
            {
                DataRow dr = tmpXlsDt.Rows[i];
                if (!isHasItem)
                {
                    dr["导入结果"] = noItemValue;
                }
                else
                {
                    bool drResultHasValue = dr["导入结果"] != DBNull.Value && dr["导入结果"] != null && !string.IsNullOrEmpty(dr["导入结果"].ToString());
                    // Rows not named by a failed item are marked 导入成功 unless they already hold
                    // text. For example, with three rows and one failed item with Seq 1, row 1
                    // shows its failure and rows 0 and 2 show 导入成功.
                    if (!postErrorDatas.Exists(c => c == dr))//未提交的数据
                    {
                        dr["导入结果"] = drResultHasValue ? dr["导入结果"] : "导入成功";
                    }
                }
            }
            return tmpXlsDt;
        }
        #endregion

        #region Method

        /// <summary>
        /// 获取配置
        /// </summary>
        /// <returns></returns>
        public override TableCfg GetConfig()
        {
            // DataBeginRow and SheetName tell the sheet reader where the data starts and which
            // sheet to read. Each ColumnCfg maps a header (Source) to a request field (Target).
            TableCfg tableCfg = new TableCfg() { ColumnsData = new List<ColumnCfg>(), DataBeginRow = 2, SheetName = "退款退货单明细" };//数据开始行数
            //订单编号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "订单编号", Target = "BillCode" });
            //网店售后单号（退款编号）
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 3, MaxLength = 50, IsRequired = 0, Source = "网店售后单号", Target = "RefundID" });
            //售后原因
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 4, MaxLength = 50, IsRequired = 1, Source = "售后原因", Target = "Reason" });
            //往来单位编号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 5, MaxLength = 50, IsRequired = 0, Source = "往来单位编号", Target = "BTypeCode" });
            //业务员编号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 6, MaxLength = 20, IsRequired = 1, Source = "业务员编号", Target = "ElyCode" });
            //退货仓库编号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 7, MaxLength = 50, IsRequired = 0, Source = "退货仓库编号", Target = "WhsCode" });
            //退货物流公司编号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 8, MaxLength = 50, IsRequired = 0, Source = "退货物流公司编号", Target = "LogistCode" });
            //退货物流单号	
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 9, MaxLength = 20, IsRequired = 0, Source = "退货物流单号", Target = "LogistBillCode" });

            //网店商品名称
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 10, MaxLength = 200, IsRequired = 0, Source = "网店商品名称", Target = "EShopGoodsName" });
            //网店商品规格
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 11, MaxLength = 150, IsRequired = 0, Source = "网店商品规格", Target = "EShopSKUName" });
            //本地商家编码
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 12, MaxLength = 50, IsRequired = 1, Source = "本地商家编码", Target = "MCCode" });
            //退货数量
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 13, DataType = DataType.Decimal, IsRequired = 0, Source = "退货数量", Target = "Qty" });
            //退款金额
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 14, DataType = DataType.Decimal, IsRequired = 0, Source = "退款金额", Target = "Amount" });

            //序列号
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 15, MaxLength = 50, IsRequired = 0, Source = "序列号", Target = "Serial" });

            //退买家运费
            tableCfg.ColumnsData.Add(new ColumnCfg { ColumnID = 16, IsRequired = 0, DataType = DataType.Decimal, Source = "退买家运费", Target = "FreightTotal" });

            // This is the column map that FilterData receives through TableCfg.
            return tableCfg;
        }
        #endregion
    }

}
