/*
 * Validates rows read from a shop-goods sheet against a fixed column configuration, groups the
 * valid rows into request batches, and maps a server response back onto the rows. ConvertData
 * copies the input and calls FilterData, which adds a per-row result column and builds a table of
 * renamed, type-converted values. Only when every row passes does ConvertData split that table
 * into ImportStoreRelationModel batches of at most 500 rows, each carrying the session fields from
 * the parameter. GetResultShow later marks each row of a fresh copy as failed or succeeded from a
 * RelationResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Utils;

namespace CallaRa.Import.BLL
{
    public class EShopGoodsBLL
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
        /// <summary>
        /// 明细导数据入重复数据校验
        /// </summary>
        static List<string> listDetailCheck = new List<string>() { "GoodsCode" };

        /// <summary>
        /// Shop goods name and shop goods ID are required and the SKU name is optional; MaxLength
        /// is a byte limit enforced in FilterData.
        /// </summary>
        static EShopGoodsBLL()
        {
            tplCfg = new TableCfg();

            tplCfg.ColumnsData = new List<ColumnCfg>();
            tplCfg.SheetName = sheetName;

            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 1, MaxLength = maxColumnName, Source = "网店商品名称", Target = "EShopGoodsName", IsRequired = 1 });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 2, MaxLength = maxColumnName, Source = "网店SKU名称", Target = "EShopSKUName" });
            tplCfg.ColumnsData.Add(new CallaRa.Import.Model.ColumnCfg { ColumnID = 3, MaxLength = 50, Source = "网店商品ID（货品ID）", Target = "EShopGoodsID", IsRequired = 1 });

        }

        public TableCfg GetTplCfg(ImportParam param)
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

        public CallaRa.Import.Model.TableCfg TableCfg()
        {
            return tplCfg;
        }

        /// <summary>
        /// 客户端验证数据
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dt"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportStoreRelationModel> apiData)
        {
            // The caller always gets back a copy of dt, never dt itself; in the two early-exit
            // cases below only errMsg is set and apiData is left as passed in.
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

                // If any row fails, apiData is not touched, so no batches come back with the error
                // message.
                if (!this.FilterData(cfg, ref result, ref clickResult))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportStoreRelationModel>();
                    // For example, 1,200 valid rows give batches of 500, 500 and 200; exactly
                    // 1,000 rows give two full batches and the empty trailing table is not added.
                    // 500 rows or fewer go as one batch holding the whole table.
                    if (result != null && result.Rows.Count > maxColumn)
                    {
                        ImportStoreRelationModel st = new ImportStoreRelationModel();
                        st.ZT = param.ZT;
                        st.User = param.User;
                        st.EShop = param.EShop;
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
                                st = new ImportStoreRelationModel();
                                st.ZT = param.ZT;
                                st.User = param.User;
                                st.EShop = param.EShop;
                                st.LoginMark = param.LoginMark;
                                temp = new DataTable();
                                temp = result.Clone();
                            }
                        }
                        if (temp != null && temp.Rows.Count > 0)
                        {
                            apiData.Add(new ImportStoreRelationModel() { ZT = param.ZT, EShop = param.EShop, User = param.User, LoginMark = param.LoginMark, Orders = temp });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportStoreRelationModel() { ZT = param.ZT, EShop = param.EShop, User = param.User, LoginMark = param.LoginMark, Orders = result });
                    }
                }
            }
            return clickResult;
        }

        /// <summary>
        /// Checks every row without stopping at the first failure, writes a message into each row's
        /// result column in dtSource, and returns false if any cell failed. dtResult gets one row
        /// per source row, holding only configured columns named by lower-cased Target.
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
                DataRow drResult = dtResult.NewRow();
                dtResult.Rows.Add(drResult);
                //显示错误列
                DataRow drRusult = dtSource.Rows[i];
                StringBuilder errorCell = new StringBuilder(8000);
                for (int j = 0; j < dtForCheck.Columns.Count; j++)
                {
                    string fieldName = dtForCheck.Columns[j].ColumnName;
                    var col = colCfg.Find(c => c.Target.ToLower() == fieldName);
                    if (col != null)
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
                            errorInfo.Append(string.Format("数据长度超过了系统允许长度({0}字节)；", col.MaxLength));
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
                        DataRow rNew = dtResult.Rows[dtResult.Rows.Count - 1];
                        
                        rNew[fieldName] = outCheckDataType != null ? outCheckDataType : dr[fieldName];
                    }
                }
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
            // Rows listed in result.Orders are failures, located by Seq as a zero-based row index;
            // every other row is marked successful. With no Orders, every row gets the failure
            // text with result.Message if IsError is set, otherwise success. A Seq outside the row
            // range is logged and rethrown.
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
    }
}
