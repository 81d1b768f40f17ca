/*
 * Imports logistics data (order number, logistics company and logistics bill code) from a
 * DataTable read from a spreadsheet. It uses the same flow as the cost import: ConvertData copies
 * and checks the data through FilterData, then sends it in batches of at most 500 rows. Unlike the
 * cost import, the store order number and the all-channel order number are each optional, but at
 * least one must be filled. Every source row gets its own result row, tagged with its source index
 * in a "seq" column so that API results can be matched back to sheet rows.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CallaRa.Import.BLL
{
    public class LogisticsBLL
    {
        /// <summary>
        /// Built once in the static constructor and shared by every GetTplCfg call.
        /// </summary>
        private static TableCfg tplCfg;
        private const string sheetName = "物流信息明细";
        private const int maxColumn = 500;

        static LogisticsBLL()
        {
            tplCfg = new TableCfg() { ColumnsData = new List<ColumnCfg>(), SheetName = sheetName };

            // The first two columns name each other as AlternateSource and neither is required, so
            // FilterData only reports an error when both cells of a row are empty.
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = 50, AlternateSource = "BillCode", Tip = "网店订单编号和全渠道订单编号至少填一个", Source = "网店订单编号", Target = "EShopBillCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 2, MaxLength = 50, Source = "全渠道订单编号", Target = "BillCode", AlternateSource = "EShopBillCode", Tip = "网店订单编号和全渠道订单编号至少填一个" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 100, IsRequired = 1, Source = "物流公司", Target = "LogistBType", Tip = "将检测物流公司是否存在。如果导入系统不存在的物流公司，将保存为空值" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 4, MaxLength = 50, IsRequired = 1, Source = "物流单号", Target = "LogistBillCode", Tip = "如果导入错误的物流单号，将保存为空值" });
        }

        /// <summary>
        /// Not read in this class's FilterData.
        /// </summary>
        private static readonly List<string> listDetailCheck = new List<string>() { "BillCode", "EShopBillCode", "LogistBType", "LogistBillCode" };

        /// <summary>
        /// The parameter is not read; every caller gets the shared static configuration.
        /// </summary>
        public TableCfg GetTplCfg(ImportParam param)
        {
            return tplCfg;
        }
        /// <summary>
        /// 数据转换并验证
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportLigistModel> apiData)
        {
            // Same contract as LogisticCostBLL.ConvertData: when FilterData returns false, no batches
            // are built.
            DataTable dtSource = new DataTable();
            if (dt != null)
            {
                dtSource = dt.Copy();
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
                DataTable dtResult = null;
                if (!FilterData(cfg, ref dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportLigistModel>();

                    // Same paging as the cost import. For example, 1001 rows give batches of 500,
                    // 500 and 1.
                    if (dtResult != null && dtResult.Rows.Count > maxColumn)
                    {
                        var data1 = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                        //分页
                        DataTable orders = dtResult.Clone();
                        foreach (DataRow row in dtResult.Rows)
                        {
                            orders.Rows.Add(row.ItemArray);
                            if (orders.Rows.Count == maxColumn)
                            {
                                data1.Orders = orders;
                                apiData.Add(data1);
                                data1 = new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark };
                                orders = new DataTable();
                                orders = dtResult.Clone();
                            }
                        }
                        if (orders != null && orders.Rows.Count > 0)
                        {
                            apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = orders });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportLigistModel() { ZT = param.ZT, User = param.User, LoginMark = param.LoginMark, Orders = dtResult });
                    }
                }
            }
            return dtSource;

        }

        /// <summary>
        /// 全渠道订单编号和网店订单编号至少一个不为空
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dtResult"></param>
        /// <param name="dtSource"></param>
        /// <returns></returns>
        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            //导入结果的数据
            DataTable dtSourceByClone = dtSource.Copy();
            //加一列，显示导入的结果
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0); //放在第一列
            DataTable dtFilter = new DataTable();
            bool isPass = true;

            List<ColumnCfg> listCfg = cfg.ColumnsData;
            //列名改为系统枚举值，以防转excel转时发生错误
            dtResult = new DataTable();
            var type = typeof(object);
            foreach (DataColumn column in dtSourceByClone.Columns)
            {
                var src = listCfg.Find(c => c.Source == column.ColumnName);
                if (src != null)
                {
                    column.ColumnName = src.Target.ToLower();
                    dtResult.Columns.Add(column.ColumnName, type);
                }
            }

            // seq is added after the renamed columns, so it is the last column of every batch sent
            // to the API.
            dtResult.Columns.Add("seq", typeof(object)); //将原始行数据一起带入，方便返回显示

            for (int i = 0; i < dtSourceByClone.Rows.Count; i++)
            {
                DataRow dr = dtSourceByClone.Rows[i];

                // Every source row gets a result row, so result row i always matches source row i.
                DataRow drSet = dtResult.NewRow();
                dtResult.Rows.Add(drSet);

                DataRow drSource = dtSource.Rows[i];//用来记录报错内容
                StringBuilder errMsg = new StringBuilder(maxColumn);
                for (int j = 0; j < dtSourceByClone.Columns.Count; j++)
                {
                    string fieldName = dtSourceByClone.Columns[j].ColumnName;
                    var columnCfg = listCfg.Find(c => c.Target.ToLower() == fieldName);//用检测列名
                    if (columnCfg == null)
                    {
                        continue;
                    }
                    var val = dr[j] != DBNull.Value && dr[j] != null ? dr[j].ToString() : string.Empty;
                    bool isEmpty = string.IsNullOrEmpty(val);
                    var source = columnCfg.Source;
                    StringBuilder errorMsg = new StringBuilder();
                    string displayErrText = string.Format("【{0}】列：", source);
                    //正则表达用，如验证email可在系统配置文件中配置：[^@]+@[^@\.]+\.[^@]+，如果转换值，赋值给该变量
                    Object matchVal = null;
                    //验证长度
                    if (columnCfg.MaxLength != 0 && !isEmpty)
                    {
                        if (columnCfg.MaxLength < Encoding.Default.GetBytes(val).Length)
                        {
                            errorMsg.Append("数据长度超过了系统允许长度；");
                        }
                    }

                    //验证数据类型
                    if (columnCfg.DataType == Model.Enumeration.DataType.None)
                    {
                        string regex = columnCfg.Regex;
                        if (!isEmpty && !Regex.IsMatch(val, regex))
                        {
                            errorMsg.Append("数据格式不对；");
                        }
                    }
                    else if (!isEmpty && !ImportUtils.CheckDataType(val, columnCfg.DataType, ref matchVal))
                    {
                        errorMsg.Append("数据类型不对；");
                    }

                    //必输项
                    if ((columnCfg.IsRequired == 1 && string.IsNullOrEmpty(columnCfg.AlternateSource)) && isEmpty)//不能为空
                    {
                        errorMsg.Append("不能为空；");
                    }
                    else if (!string.IsNullOrEmpty(columnCfg.AlternateSource) && isEmpty)//且有替代项
                    {
                        // The alternate column is looked up by its lower-cased Target, which
                        // exists only when its header was matched and renamed above.
                        string altTarget = columnCfg.AlternateSource.ToLower();
                        if (dtSourceByClone.Columns.IndexOf(altTarget) >= 0)
                        {
                            var altVal = dr[altTarget];
                            // Both order numbers empty gives an error on each of the two columns.
                            // Such a row therefore shows the tip twice, once under each header.
                            if (altVal == DBNull.Value || altVal == null || string.IsNullOrEmpty(altVal.ToString()))
                            {
                                // The tip is added without a trailing separator here, while the
                                // branch below adds ";" after it.
                                errorMsg.AppendFormat(columnCfg.Tip);
                            }
                        }
                        else
                        {
                            // When the alternate column is not in the sheet, an empty cell fails
                            // on its own.
                            errorMsg.AppendFormat("{0};", columnCfg.Tip);
                        }


                    }

                    // Duplicate all-channel order numbers are flagged only for non-empty values,
                    // so many rows may leave it empty and rely on the store order number.
                    if (fieldName.Equals("billcode"))
                    {
                        for (int index = 0; index < dtResult.Rows.Count; index++)
                        {
                            var dr1 = dtResult.Rows[index];
                            if (!string.IsNullOrEmpty(val) && dr1["billcode"].Equals(val))
                            {
                                errorMsg.Append("全渠道订单编号重复；");
                                break;
                            }
                        }
                    }
                    if (errorMsg.Length > 0)
                    {
                        errMsg.AppendFormat("{0}{1}", displayErrText, errorMsg.ToString());
                        isPass = false;
                    }
                    // The current source row always has its own last result row here, so no values
                    // are merged across rows.
                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = (matchVal != null ? matchVal : dr[fieldName]);
                    // Set inside the column loop, so seq is filled for any row that has at least
                    // one configured column; it holds the zero-based source row index.
                    dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = i;
                }//验证列结束

                // Every source row gets either a failure message listing its failing columns or
                // the success text.
                drSource["导入结果"] = errMsg.Length > 0 ? string.Format("验证失败:{0}", errMsg.ToString()) : "验证成功";
            }

            // True only when no cell in any row failed; every row is still checked first.
            return isPass;
        }

    }
}
