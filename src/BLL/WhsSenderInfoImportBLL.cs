/*
 * Imports warehouse sender records from a sheet: it checks each row against a six-column config,
 * packs the valid rows into one request, and maps the server's per-row errors back onto the sheet.
 * The StructureMap Pluggable key and the ApiName override tie the class to its import type.
 * ConvertTo validates against the inherited TableCfg member and takes ZT, EShop, User and
 * LoginMark from the inherited Param. Inside ConvertTo, FilterData renames columns, cleans and
 * checks each cell and records a seq column, and then more than maxPostBillCount rows are refused.
 * GetResult uses each returned item's Seq as a row index to show failures, and GetConfig builds
 * the column config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using StructureMap;
using System.Web;
using System.Resources;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using CallaRa.Import.Model;
using CallaRa.Import.Utils;
using System.Text.RegularExpressions;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Model.Params;
using Newtonsoft.Json;
using CallaRa.Import.Model.Enumeration;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// 仓库关联寄件人信息导入
    /// </summary>
    [Pluggable("WhsSenderInfo")]//插件化标识符
    public class WhsSenderInfoImportBLL : DefaultBLL<WhsSenderInfoParam, WhsSenderInfoResult, WhsSenderInfoItemResult>
    {
        /// <summary>
        /// Upper bound on rows in one import: 9999 rows are accepted, while 10000 are rejected with
        /// a message in ConvertTo.
        /// </summary>
        protected const int maxPostBillCount = 9999;
        public override ApiName ApiName
        {
            get
            {
                return ApiName.WhsSenderInfo;
            }
        }
        public override DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<WhsSenderInfoResult> apiData)
        {
            // Works on a copy so the caller's table is left untouched; FilterData adds 导入结果 to
            // this copy.
            DataTable dtResult = tmpXlsDt.Copy();
             if (dtResult == null || dtResult.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dtResult.Columns.Contains("导入结果"))
            {
                // An existing 导入结果 column means the table has already been processed. On this path
                // and the other error paths, apiData is left as the caller passed it.
                errMsg = "数据已导入。";
            }
            else
            {

                DataTable newDtResult = null;
                // FilterData writes a verdict for each row into dtResult and returns the converted
                // rows in newDtResult.
                if (!FilterData(TableCfg, out newDtResult, ref dtResult))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else if (newDtResult != null && newDtResult.Rows.Count > maxPostBillCount)
                {
                    // The row limit is checked only after validation passes, so an oversized sheet
                    // still shows its per-row verdicts.
                    errMsg = string.Format("导入数量已超过最大行数【{0}】，请修改后刷新重试！", maxPostBillCount);
                }
                else
                {
                    apiData = new List<WhsSenderInfoResult>();
               
                    if (newDtResult != null && newDtResult.Rows.Count > maxPostBillCount)
                    {
                        WhsSenderInfoResult data = new WhsSenderInfoResult()
                        {
                            ZT = Param.ZT,
                            EShop = Param.EShop,
                            User = Param.User,
                            LoginMark = Param.LoginMark
                        };
                        var lstDetail = ConvertUtils.DataTableToList<WhsSenderInfoItemResult>(newDtResult);
                        int partNum = (lstDetail.Count % maxPostBillCount == 0) ? (lstDetail.Count / maxPostBillCount) : (lstDetail.Count / maxPostBillCount + 1);
                        //item
                        apiData = Enumerable.Range(1, partNum).Select(i => lstDetail.Skip((i - 1) * maxPostBillCount).Take(maxPostBillCount)).Select(x =>
                        {
                            data.Items = x.ToList();
                            return data;
                        }).ToList();
                    }
                    else
                    {

                        #region 单据
                        // Turns the converted rows into WhsSenderInfoItemResult items, which are
                        // all sent in one request together with the caller's ZT, EShop, User and
                        // LoginMark.
                        var lstDetail = ConvertUtils.DataTableToList<WhsSenderInfoItemResult>(newDtResult);
                        apiData.Add(new WhsSenderInfoResult()
                        {
                            ZT = Param.ZT,
                            EShop = Param.EShop,
                            User = Param.User,
                            LoginMark = Param.LoginMark,
                            Items = lstDetail.ToList()
                        });
                        #endregion
                    }
                }
            }
            // Returned to the caller for display, carrying the verdict column whenever FilterData
            // ran.
            return dtResult;
        }
        /// <summary>
        /// 过滤并验证数据
        /// </summary>
        /// <param name="tplCfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg tplCfg, out DataTable dtResult, ref DataTable dtSource)
        {
            #region  单条数据
            // Columns are renamed on the copy. dtSource keeps its headers and gains the result
            // column at position 0, so row i in both tables is the same sheet row.
            DataTable dtResource = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);
            bool finalPass = true;
            List<ColumnCfg> lstCols = tplCfg.ColumnsData;
            //过滤后数据

            dtResult = new DataTable();
            // seq records the sheet row index i, so that results can be matched to sheet rows.
            // GetResult later reads it back as Seq.
            dtResult.Columns.Add("seq", typeof(object));
            Type t = typeof(object);
            foreach (DataColumn column in dtResource.Columns)
            {
                // Header matching is exact; unmatched sheet columns get no output column.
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
                DataRow dr = dtSource.Rows[i];
                StringBuilder sbErrMsg = new StringBuilder(8000);
                // Each sheet row opens exactly one output row, so seq and the output row index
                // always agree.
                DataRow newRow = dtResult.NewRow();
                dtResult.Rows.Add(newRow);

                //循环需要整理的数据列
                for (int j = 0; j < dtResource.Columns.Count; j++)
                {
                    string fieldName = dtResource.Columns[j].ColumnName;
                    // Only columns that matched a Source exist in dtResult; all other columns are
                    // skipped.
                    if (dtResult.Columns.IndexOf(fieldName) >= 0)
                    {
                        #region 通用处理
                        ColumnCfg newCols = lstCols.Find(c => c.Target.ToLower() == fieldName);
                        if (newCols != null)
                        {
                            #region 通用处理
                            string val = drRow[j] != DBNull.Value && drRow[j] != null ? drRow[j].ToString() : string.Empty;
                            // Tabs and line breaks are removed and outer spaces trimmed before any
                            // check, so "  Shanghai\r\n" is checked as "Shanghai". The cleaned
                            // text is used only for checking; the output still receives newval or
                            // the raw cell.
                            val = System.Text.RegularExpressions.Regex.Replace(val, "[\\t\\n\\r]", string.Empty, RegexOptions.IgnoreCase);
                            val = val.Trim();
                            bool isNullOrEmptyVal = string.IsNullOrEmpty(val);
                            string sourceColName = newCols.Source;
                            StringBuilder sbErrMsgCell = new StringBuilder();
                            string errMsgPrefix = string.Format("【{0}】列：", sourceColName);
                            object newval = null;
                            //检查长度 
                            if (newCols.MaxLength != 0 && !isNullOrEmptyVal && newCols.MaxLength < System.Text.Encoding.Default.GetBytes(val).Length)
                            {
                                // The limit counts Encoding.Default bytes, so a multi-byte
                                // character uses up more than one unit of MaxLength.
                                sbErrMsgCell.Append("数据长度超过了系统允许长度；");
                            }
                            //检查用户输入的数据
                            if (newCols.DataType == DataType.None)//检测是否符合正则表达式
                            {
                                // A column without a DataType is checked against its Regex
                                // pattern, while a typed column goes through
                                // ImportUtils.CheckDataType, which may return a converted value in
                                // newval.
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
                            else if (!isNullOrEmptyVal)//类型匹配 大于0
                            {
                                //验证是否为正数
                                if (newCols.DataType == DataType.Decimal || newCols.DataType == DataType.Int)
                                {
                                    // Numeric columns that passed the type check are also tested
                                    // for sign. -1 is reported as negative unless IsAllowNegtive
                                    // is set, and 0 is reported as zero unless IsAllowZero is set.
                                    // Because the negative test comes first, only one of the two
                                    // messages can appear.
                                    decimal val1 = Convert.ToDecimal(val);
                                    if (!newCols.IsAllowNegtive && val1 < 0)
                                    {
                                        sbErrMsgCell.Append("不能为负数；");
                                    }
                                    else if (!newCols.IsAllowZero && val1 == 0)
                                    {
                                        sbErrMsgCell.Append("不能为零；");
                                    }
                                }
                            }
                            //必填列检查是否为空
                            if ((newCols.IsRequired == 1 && string.IsNullOrEmpty(newCols.AlternateSource)) && isNullOrEmptyVal)
                            {
                                // A required column that has no AlternateSource must hold a value.
                                sbErrMsgCell.Append("不能为空；");
                            }
                            else if (!string.IsNullOrEmpty(newCols.AlternateSource) && isNullOrEmptyVal)
                            {
                                // A column with an AlternateSource may be empty only when the
                                // alternate column exists and has a value in the same row;
                                // IsRequired plays no part here. With 仓库编号 empty and 仓库名称 set to
                                // "A", nothing is reported, but when both are empty each column
                                // reports its Tip.
                                string dptAlterLower = newCols.AlternateSource.ToLower();
                                if (dtResource.Columns.IndexOf(dptAlterLower) >= 0)
                                {
                                    object dptVal = drRow[dptAlterLower];
                                    if (dptVal == DBNull.Value || dptVal == null || string.IsNullOrEmpty(dptVal.ToString()))
                                    {
                                        sbErrMsgCell.AppendFormat("{0};", newCols.Tip);
                                    }
                                }
                                else
                                {
                                    // If the alternate column is missing from the sheet, an empty
                                    // cell is always reported.
                                    sbErrMsgCell.AppendFormat("{0};", newCols.Tip);
                                }
                            }

                            #endregion
                            // Problems in one cell are joined after a single 【header】 prefix, and
                            // any failing cell fails the whole sheet.
                            if (sbErrMsgCell.Length > 0)
                            {
                                sbErrMsg.AppendFormat("{0}{1}", errMsgPrefix, sbErrMsgCell.ToString());
                                finalPass = false;
                            }
                            dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = i;
                            // When type conversion produced newval it is stored; otherwise the
                            // original, uncleaned cell value is copied.
                            dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = newval != null ? newval : drRow[fieldName];
                        }
                        #endregion
                    }
                }
                // Every row gets a verdict, including rows that pass.
                dr["导入结果"] = sbErrMsg.Length > 0 ? string.Format("验证失败:{0}", sbErrMsg.ToString()) : "验证成功";
            }
            return finalPass;
            #endregion
        }
        public override DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result)
        {
            // Works on a copy with the result column placed first, so the caller's table stays
            // unchanged.
            DataTable dtResult = tmpXlsForceDt.Copy();
            DataColumn colErrMsg = new DataColumn("导入结果");
            colErrMsg.DataType = typeof(string);
            dtResult.Columns.Add(colErrMsg);
            dtResult.Columns["导入结果"].SetOrdinal(0);
            List<DataRow> lstErrRow = new List<DataRow>();
         
            // Items carries per-row results, but they are read for errors only when IsError is
            // also set.
            bool isBillResult = result.Items != null && result.Items.Count > 0;
            if (isBillResult && result.IsError)
            {
                // Each item is serialised with ConvertUtils.ToJson and read back as
                // ForbidSendAreaItemResult only to obtain its Seq and Message.
                var errorOrders = result.Items.Select(x => JsonConvert.DeserializeObject<ForbidSendAreaItemResult>(ConvertUtils.ToJson(x)));
                foreach (ForbidSendAreaItemResult errOrder in errorOrders)
                {
                    // Items whose Seq falls outside the table, or that carry no Message, are
                    // skipped instead of throwing.
                    if (errOrder.Seq >= 0 && errOrder.Seq < dtResult.Rows.Count && !string.IsNullOrEmpty(errOrder.Message))
                    {
                        DataRow drError = dtResult.Rows[errOrder.Seq];
                        drError["导入结果"] = string.Format("导入失败：{0}", errOrder.Message);
                        lstErrRow.Add(drError);
                    }
                }
            }
            // msg is used only when there are no items; in that case every row gets the failure
            // message or 导入成功.
            var msg = result.IsError ? string.Format("导入失败：{0}", result.Message) : isBillResult ? null : "导入成功";
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                DataRow row = dtResult.Rows[i];
                if (!isBillResult)
                {
                    row["导入结果"] = msg;
                }
                else
                {
                    // Rows that already hold text keep it, and any other row not in lstErrRow
                    // becomes 导入成功. When Items exist but IsError is false, no errors are recorded,
                    // so every row is marked 导入成功.
                    bool haveErrMsg = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());
                    if (!lstErrRow.Exists(c => { return c == row; }))
                    {
                        row["导入结果"] = haveErrMsg ? row["导入结果"] : "导入成功";
                    }

                }
            }
            return dtResult;
        }

        public override TableCfg GetConfig()
        {
            // A new config is built on every call, so one caller's changes do not reach another.
            TableCfg cfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                DataBeginRow = 1,
                SheetName = "仓库关联寄件人信息明细",
            };
            // 仓库编号 and 仓库名称 name each other as AlternateSource and are not marked required, so
            // FilterData accepts a row as long as either of them is filled.
            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 1,
                MaxLength = 50,
                AlternateSource = "WhsName",
                Source = "仓库编号",
                Target = "WhsCode",
                Tip = "仓库编号和仓库名称二选一必填"
            });
            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 2,
                MaxLength = 50,
                AlternateSource = "WhsCode",
                Source = "仓库名称",
                Target = "WhsName",
                Tip = "仓库编号和仓库名称二选一必填"
            });
            // The remaining four columns are all required, with byte limits ranging from 20 to
            // 200.
            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 3,
                MaxLength = 40,
                IsRequired = 1,
                Source = "寄件人",
                Target = "LinkMan"
            });
            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 4,
                MaxLength = 20,
                IsRequired = 1,
                Source = "电话",
                Target = "MTel"
            });
            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 5,
                MaxLength = 50,
                IsRequired = 1,
                Source = "地区",
                Target = "AreaName"
            });

            cfg.ColumnsData.Add(new ColumnCfg()
            {
                ColumnID = 6,
                MaxLength = 200,
                IsRequired = 1,
                Source = "寄件地址",
                Target = "Address"
            });
            return cfg;
        }
    }
}
