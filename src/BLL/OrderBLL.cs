/*
 * Validates spreadsheet order rows, groups them into orders with nested detail tables and batches
 * them for upload, and manages user column templates that map sheet headers onto the fixed system
 * fields. The static constructor builds the default field configuration and a mapping grid.
 * GetTplCfg returns that default, or a copy whose Source names are the custom headers. ConvertData
 * passes that config to FilterData, which writes a message on each source row, and
 * CheckDetailCount then caps line counts per order. GetResultShow later maps the server's
 * per-order errors back onto the sheet rows. The static sheetName is shared state: GetTplCfg and
 * ReadCustomTpl overwrite it with a workbook's first sheet name, and both CreateTplXls overloads
 * name their new sheet with it.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;

namespace CallaRa.Import.BLL
{
    public class OrderBLL
    {
        /// <summary>
        /// Default field configuration shared by every instance; GetTplCfg returns this same object
        /// for the default template and ReadCustomTpl changes its SheetName, so its state is not
        /// per call.
        /// </summary>
        private static TableCfg tplCfg;

        /// <summary>
        /// Static and mutable: it starts as the default sheet name and is replaced by a workbook's
        /// first sheet name whenever GetTplCfg reads a custom file or ReadCustomTpl reads a
        /// template, and the last value written names the sheet created by CreateTplXls.
        /// </summary>
        private static string sheetName = "订单字段明细";
        /// <summary>
        /// Upper limit on columns in a custom template's header row, checked in ReadCustomTpl.
        /// </summary>
        private const int maxColumn = 500;
        /// <summary>
        /// Byte limit for a custom header name, measured in gb2312 in ReadCustomTpl, and also the
        /// MaxLength of two text fields in the default configuration.
        /// </summary>
        private const int maxColumnName = 100;
        /// <summary>
        /// Orders per upload batch; ConvertData splits the validated orders into ImportOrderModel
        /// objects of at most this many rows.
        /// </summary>
        private const int maxPostBillCount =500;
        /// <summary>
        /// Lines allowed in one order; CheckDetailCount fails the import and marks every row of an
        /// order that has more.
        /// </summary>
        private const int maxBillDetailCount= 500;
        private const string filedXmlPath = "ProfileImport/Fields/Field";

        public static TableCfg TplCfg { get { return OrderBLL.tplCfg; } }

        /// <summary>
        /// Target names of the line-level fields. On continuation rows only these fields are
        /// validated, and their values are copied into each order's details table; all other fields
        /// are taken from the order's first row only.
        /// </summary>
        private static readonly List<string> listDetailCheck = new List<string>()
        {
            "EShopGoodsName", "EShopSKUName", "MCCode", "Qty", "Price", "Total", "EShopQty"
        };

        /// <summary>
        /// Mapping grid with one row per system field; LoadCustomTpl and ReadCustomTpl hand out
        /// copies, the user fills CustomField, and SaveCustomTpl reads it back by SysFieldID.
        /// </summary>
        private static DataTable dtSetSource = null;

        static OrderBLL()
        {
            // ColumnID, not list position, identifies a field: IDs 27 and 31 sit out of sequence,
            // and custom templates store their mappings keyed by this ID. A field with an
            // AlternateSource fails as empty only when its partner is empty too, and FilterData
            // ignores IsRequired for such fields.
            tplCfg = new TableCfg()
            {
                ColumnsData = new List<ColumnCfg>(),
                SheetName = sheetName
            };
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 1, MaxLength = 50, IsRequired = 1, Source = "网店订单编号", Target = "EShopBillCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 2, MaxLength = 84, IsRequired = 1, Source = "买家账号", Target = "BuyerAccount" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 3, MaxLength = 50, Source = "省", Target = "Province", AlternateSource = "Address", Tip = "如果收货地址不包含，则必须填写" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 4, MaxLength = 50, Source = "市", Target = "City", AlternateSource = "Address", Tip = "如果收货地址不包含，则必须填写" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 5, MaxLength = 50, Source = "区", Target = "District", AlternateSource = "Address", Tip = "<p>如果省市区列为空，则此列必填省市区，省、市、区请以空格隔开</p><p>如：四川省 成都市 武侯区 天府软件园D2</p>" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 6, MaxLength = 300, IsRequired = 0, Source = "收货地址", Target = "Address", Tip = "如果收货地址不包含，则必须填写" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 7, MaxLength = 10, DataType = DataType.None, Source = "邮政编码", Regex = "[1-9]\\d{5}(?!\\d)", Target = "PostCode",Tip="为空将自动获取" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 8, MaxLength = 84, Source = "买家姓名", Target = "Receiver" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 9, MaxLength = 48, Source = "买家电话", Target = "Tel", AlternateSource = "MTel", Tip = "买家电话和手机不能同时为空" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 10, MaxLength = 36, DataType = DataType.None, Regex = "^(13[0-9]|14[0-9]|15[0-9]|16[0-9]|17[0-9]|18[0-9]|19[0-9])\\d{8}$|^(5|6|8|9)\\d{7}$", Source = "买家手机", Target = "MTel", AlternateSource = "Tel", Tip = "买家电话和手机不能同时为空" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 11, MaxLength = 50, Source = "业务员", Target = "Ely", Tip = "业务员名称" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 12, MaxLength = 200, Source = "网店商品名称", Target = "EShopGoodsName",AlternateSource="MCCode",Tip="网店商品和商家编码至少填一个" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 13, MaxLength = maxColumnName, Source = "网店商品规格", Target = "EShopSKUName" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 14, MaxLength = 50, Source = "商家编码", Target = "MCCode",AlternateSource="EShopGoodsName",Tip= "网店商品和商家编码至少填一个，没有商家编码（SKU码）需要手动选择本地对应商品" });
            // Quantity must be a non-zero number, while EShopQty below also accepts zero.
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 15, DataType = DataType.Decimal, IsRequired = 1, Source = "数量", Target = "Qty", IsAllowZero = false });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 31, DataType = DataType.Decimal,  Source = "网店商品数量", Target = "EShopQty", IsAllowZero = true });
            // Price and Total are alternates of each other; when one of them is zero, FilterData
            // derives it from the other and the quantity.
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 16, DataType = DataType.Decimal, Source = "单价", Target = "Price", AlternateSource="Total",Tip="单价金额至少填一个" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 27, DataType = DataType.Decimal, Source = "金额", Target = "Total", AlternateSource="Price", Tip="单价金额至少填一个" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 17, MaxLength = 2, Source = "货到付款", Target = "IsCod", DataType = DataType.None, Regex = "[是]|[否]" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 18, DataType = DataType.DateTime, MaxLength = 50, Source = "交易拍下时间", Target = "ECreateTime", Tip = "为空则取导入系统时间" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 19, DataType = DataType.DateTime, MaxLength = 50, Source = "交易付款时间", Target = "PayTime", Tip = "为空则取导入系统时间" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 20, MaxLength = maxColumnName, Source = "物流公司", Target = "LogistBType",Tip="将检测物流公司是否存在。如果导入系统不存在的物流公司，将保存为空值" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 21, MaxLength = 20, Source = "物流单号", Target = "LogistBillCode",Tip="如果导入错误的物流单号，将保存为空值" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 22, DataType = DataType.Decimal, Source = "买家运费", Target = "BuyFreight" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 23, DataType = DataType.Bool, Source = "是否开票", Target = "IsInvoiceStr" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 24, MaxLength = 150, Source = "发票抬头", Target = "InvoiceTitle" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 25, MaxLength = 256, Source = "买家留言", Target = "BuyMessage" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 26, MaxLength = 256, Source = "卖家备注", Target = "Remark" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 28, DataType = DataType.Decimal, Source = "优惠金额", Target = "Privilege" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 29, MaxLength = 50, Source = "仓库编号", Target = "WhsCode" });
            tplCfg.ColumnsData.Add(new ColumnCfg() { ColumnID = 30, MaxLength = 50, Source = "往来单位编号", Target = "BTypeCode" });


            // Fills the grid from the default config: Required shows an asterisk for mandatory
            // fields, and CustomField starts empty for the user to fill.
            dtSetSource = new DataTable();
            dtSetSource.Columns.Add("Required", typeof(string));
            dtSetSource.Columns.Add("SysFieldID", typeof(string));
            dtSetSource.Columns.Add("SysField", typeof(string));
            dtSetSource.Columns.Add("SysFieldTip", typeof(string));
            dtSetSource.Columns.Add("IsRequired", typeof(int));
            dtSetSource.Columns.Add("CustomField", typeof(string));
            foreach (var item in tplCfg.ColumnsData)
            {
                var newRow = dtSetSource.NewRow();
                newRow["Required"] = item.IsRequired == 1 ? "*" : string.Empty;
                newRow["SysFieldID"] = item.ColumnID;
                newRow["SysField"] = item.Source;
                newRow["SysFieldTip"] = item.Tip;
                newRow["IsRequired"] = item.IsRequired;
                dtSetSource.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// 获取当前选择模版的结构
        /// </summary>
        public TableCfg GetTplCfg(ImportParam param)
        {
            // The default template returns the shared static config itself, after resetting its
            // SheetName so a sheet name left by an earlier custom read does not carry over.
            if (param.TplName == "系统默认")
            {
                tplCfg.SheetName = "订单字段明细";
                return tplCfg;
            }
            if (param.CustomCfg == null)
            {
                throw new Exception("当前模板数据异常，请重新操作");
            }
            // Every required system field must be mapped by some custom entry; in the default
            // config those are the bill code, buyer account and quantity IDs.
            if (OrderBLL.TplCfg.ColumnsData.Exists(c => !param.CustomCfg.Exists(b => b.SysFieldID == c.ColumnID) && c.IsRequired == 1))
            {
                throw new Exception("当前模板数据异常，必填字段必须选择对应的自定义字段");
            }
            // Only the first sheet's name is taken from the uploaded file, and it is stored in the
            // static sheetName, so later calls see it too.
            using (FileStream fs = File.OpenRead(param.Path))
            {
                IWorkbook workbook = WorkbookFactory.Create(fs);
                if (workbook.NumberOfSheets > 0)
                {
                    sheetName = workbook.GetSheetAt(0).SheetName;
                }
            }
            var result = new TableCfg()
            {
                SheetName = sheetName,
                ColumnsData = new List<ColumnCfg>()
            };

            // Each custom mapping becomes a copy of the matching system column with Source
            // replaced by the user's header text. FilterData then matches the sheet's own headers
            // while keeping the system Target, type and limits. Example: mapping ID 15 to a header
            // 件数 yields a Qty column whose Source is 件数.
            foreach (var item in param.CustomCfg)
            {
                var sys = OrderBLL.TplCfg.ColumnsData.FindAll(c => c.ColumnID == item.SysFieldID);
                // A system ID that matches more than one default column is rejected as corrupt
                // template data.
                if (sys != null && sys.Count > 1)
                {
                    throw new Exception("当前模板数据异常，请重新操作");
                }
                if (sys != null)
                {
                    var neededColumn = sys[0];
                    result.ColumnsData.Add(new ColumnCfg()
                    {

                        AlternateSource = neededColumn.AlternateSource,
                        ColumnID = neededColumn.ColumnID,
                        DataType = neededColumn.DataType,
                        IsAllowNegtive = neededColumn.IsAllowNegtive,
                        IsAllowZero = neededColumn.IsAllowZero,
                        IsRequired = neededColumn.IsRequired,
                        MaxLength = neededColumn.MaxLength,
                        Regex = neededColumn.Regex,
                        Source = item.CustomName,
                        Target = neededColumn.Target,
                        Tip = neededColumn.Tip
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// 获取指定公司下面的模版<template path="Template/Bill/{公司}"/>
        /// </summary>
        public List<ImportTpl> GetCurrentTpl(string zt, bool isAddSys, bool isCheckZT)
        {
            // The list starts with an optional built-in entry, followed by each .xls or .xlsx file
            // in the company folder under the application's Template/Bill directory, named by its
            // file name without the extension.
            var list = new List<ImportTpl>();
            if (isAddSys)
            {
                list.Add(new ImportTpl()
                {
                    TplName = "系统预置",
                    IsSys = true
                });
            }
            // Any exception is logged and swallowed, including the one GetFiles raises when the
            // company folder does not exist. The caller then gets the entries added before the
            // failure, which includes the built-in one when isAddSys is set.
            try
            {
                if (isCheckZT)
                {
                    ImportUtils.CheckMustParam(zt, "公司");
                }
                var di = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt)));
                foreach (var fi in di.GetFiles())
                {
                    // The extension test is case-sensitive, so a file ending in .XLS is not
                    // listed.
                    if (fi.Extension == ".xls" || fi.Extension == ".xlsx")
                    {
                        list.Add(new ImportTpl()
                        {
                            TplName = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length),
                            TplPath = fi.FullName,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
            }
            return list;
        }

        /// <summary>
        /// 根据导入的订单适配数据
        /// </summary>
        /// <param name="dt">导入源</param>
        public DataTable ConvertData(ImportParam param, TableCfg cfg, DataTable dt, ref string errMsg, ref List<ImportOrderModel> apiData)
        {
            // The returned table is always a copy of the input, or an empty table when dt is null;
            // after FilterData has run it carries the 导入结果 column with a message for each row.
            var dtSource = dt != null ? dt.Copy() : new DataTable();
            if (dt == null || dt.Rows.Count == 0)
            {
                errMsg = "没有可导入的数据。";
            }
            else if (dt.Columns.Contains("导入结果"))
            {
                // An existing 导入结果 column marks a table that was already processed, so it is not
                // validated again.
                errMsg = "数据已导入。";
            }
            else
            {
                DataTable dtResult = null;
                // FilterData reports failure when any cell fails validation or an order has too
                // many lines. apiData is then left as passed in, while dtSource still carries the
                // per-row messages.
                if (!FilterData(cfg, ref dtResult, ref dtSource))
                {
                    errMsg = "客户端验证未通过，导入失败。请修改错误数据后刷新重试！";
                }
                else
                {
                    apiData = new List<ImportOrderModel>();
                    // With more than maxPostBillCount orders, rows are copied into cloned tables
                    // that are flushed every 500 rows, and a final partial batch is added if any
                    // rows remain. Example: 1200 orders give batches of 500, 500 and 200, while
                    // exactly 1000 give two batches because the table is replaced right after each
                    // flush. With 500 or fewer orders, a single model wraps dtResult itself.
                    if (dtResult != null && dtResult.Rows.Count > maxPostBillCount)
                    {
                        var newBill = new ImportOrderModel()
                        {
                            ZT = param.ZT,
                            EShop = param.EShop,
                            User = param.User,
                            LoginMark = param.LoginMark,
                        };
                        var newDtResult = dtResult.Clone();
                        foreach (DataRow dr in dtResult.Rows)
                        {
                            // ItemArray copies the row's values into the clone's schema, including
                            // the reference to the order's details table.
                            newDtResult.Rows.Add(dr.ItemArray);
                            if (newDtResult.Rows.Count == maxPostBillCount)
                            {
                                newBill.Orders = newDtResult;
                                apiData.Add(newBill);
                                newBill = new ImportOrderModel()
                                {
                                    ZT = param.ZT,
                                    EShop = param.EShop,
                                    User = param.User,
                                    LoginMark = param.LoginMark,
                                };
                                newDtResult = new DataTable();
                                // A new clone is needed after each flush because the previous
                                // table now belongs to the batch just added.
                                newDtResult = dtResult.Clone();
                            }

                        }
                        if (newDtResult != null && newDtResult.Rows.Count > 0)
                        {
                            apiData.Add(new ImportOrderModel()
                            {
                                ZT = param.ZT,
                                EShop = param.EShop,
                                User = param.User,
                                LoginMark = param.LoginMark,
                                Orders = newDtResult
                            });
                        }
                    }
                    else
                    {
                        apiData.Add(new ImportOrderModel()
                        {
                            ZT = param.ZT,
                            EShop = param.EShop,
                            User = param.User,
                            LoginMark = param.LoginMark,
                            Orders = dtResult
                        });
                    }
                }
            }
            return dtSource;
        }

        private bool FilterData(TableCfg cfg, ref DataTable dtResult, ref DataTable dtSource)
        {
            // dt is a working copy whose columns get renamed to lower-case targets. dtSource keeps
            // the original headers and receives the 导入结果 column at position 0, so row k of both
            // tables is the same sheet row.
            var dt = dtSource.Copy();
            dtSource.Columns.Add("导入结果", typeof(string));
            dtSource.Columns["导入结果"].SetOrdinal(0);

            // Schema for each order's nested line table; every order row in dtResult gets its own
            // clone.
            DataTable dtDetails = new DataTable();
            dtDetails.Columns.Add("eshopgoodsname", typeof(object));
            dtDetails.Columns.Add("eshopskuname", typeof(object));
            dtDetails.Columns.Add("mccode", typeof(object));
            dtDetails.Columns.Add("qty", typeof(object));
            dtDetails.Columns.Add("price", typeof(object));
            dtDetails.Columns.Add("total", typeof(object));
            dtDetails.Columns.Add("eshopqty", typeof(object));

            bool result = true;

            List<ColumnCfg> colCfgList = cfg.ColumnsData;
            dtResult = new DataTable();
            // Only sheet columns whose header matches a configured Source appear in dtResult,
            // renamed to the lower-cased Target; for example, a 数量 column becomes qty. Unmatched
            // columns keep their header in dt and are skipped later.
            foreach (DataColumn col in dt.Columns)
            {
                ColumnCfg colCfg = colCfgList.Find(c => c.Source == col.ColumnName);
                if (colCfg != null)
                {
                    col.ColumnName = colCfg.Target.ToLower();
                    dtResult.Columns.Add(col.ColumnName, typeof(object));
                }
            }
            // seq holds the sheet row index of the order's first row, used by CheckDetailCount and
            // returned by the server as Seq; billqty and billtotal accumulate line sums, and
            // details holds the nested line table.
            dtResult.Columns.Add("seq", typeof(object));
            dtResult.Columns.Add("billqty", typeof(object));
            dtResult.Columns.Add("billtotal", typeof(object));
            dtResult.Columns.Add("details", typeof(DataTable));

            for (int k = 0; k < dt.Rows.Count; k++)
            {
                DataRow dr = dt.Rows[k];
                bool isDetail = false;
                // A row continues the previous order when its bill code is blank, except the first
                // row, which always starts an order. The lookup finds the renamed lower-case
                // column because DataTable falls back to a case-insensitive name match, so the
                // bill code column must be mapped for this to work.
                isDetail = k != 0 && (dr["EShopBillCode"] == null || dr["EShopBillCode"] == DBNull.Value || string.IsNullOrEmpty(dr["EShopBillCode"].ToString().Trim()));
                if (!isDetail)
                {
                    DataRow newRow = dtResult.NewRow();
                    dtResult.Rows.Add(newRow);
                    // Each new order row records k and gets its own empty details table before any
                    // field is read.
                    dtResult.Rows[dtResult.Rows.Count - 1]["seq"] = k;
                    dtResult.Rows[dtResult.Rows.Count - 1]["details"] = dtDetails.Clone();
                }
                DataRow drOut = dtSource.Rows[k];
                // Collects this row's errors across all columns; if it is still empty after the
                // loop, the row passed.
                StringBuilder sb = new StringBuilder(8000);
                // A line row is built for every sheet row, order-start rows included, so an
                // order's first row is also its first detail line.
                DataRow details = ((DataTable)dtResult.Rows[dtResult.Rows.Count - 1]["details"]).NewRow();
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    DataColumn col = dt.Columns[j];
                    string fieldName = col.ColumnName;
                    // Only mapped, renamed columns take part; columns with unmatched headers are
                    // ignored.
                    if (dtResult.Columns.IndexOf(fieldName) >= 0)
                    {

                        ColumnCfg cfgField = colCfgList.Find(c => c.Target.ToLower() == fieldName);
                        if (cfgField != null)
                        {
                            // On continuation rows only the line fields are checked, so
                            // order-level fields such as phone numbers may stay blank there.
                            if (isDetail == false || listDetailCheck.Contains(cfgField.Target)) // 修正明细买家手机和买家电话不能为空
                            {
                                // Tabs and line breaks are removed anywhere in the text and the
                                // ends are trimmed before any check, so a cell holding only
                                // whitespace counts as empty.
                                string value = dr[j] != DBNull.Value && dr[j] != null ? dr[j].ToString() : String.Empty;
                                string regexStr = @"[\t\n\r]";
                                value = Regex.Replace(value, regexStr, string.Empty, RegexOptions.IgnoreCase);
                                value = value.Trim();
                                bool isEmpty = string.IsNullOrEmpty(value);
                                // A mobile value longer than 11 characters that fails the pattern
                                // is cut to its first run of digits and written back to dr, then
                                // validated in that form; for example, 13812345678-1 becomes
                                // 13812345678.
                                if (fieldName == "mtel" && !isEmpty)
                                {
                                    if (!Regex.IsMatch(value, cfgField.Regex) && value.Length > 11)
                                    {
                                        value = new Regex("\\d+").Match(value)?.Value ?? value;
                                        dr[j] = value;
                                    }
                                }
                                string key = cfgField.Source;
                                StringBuilder sbItemError = new StringBuilder();
                                string errKey = string.Format("【{0}】列：", key);
                                Object convertValue = null;
                                // Length limits count bytes in Encoding.Default, so on a code page
                                // with two-byte Chinese characters a 50-byte limit holds 25 of
                                // them; a MaxLength of 0 means no limit.
                                if (cfgField.MaxLength != 0 && !isEmpty)
                                {
                                    if (cfgField.MaxLength < Encoding.Default.GetBytes(value).Length)
                                    {
                                        sbItemError.Append("数据长度超过了系统允许长度；");
                                    }
                                }
                                // Text fields (DataType.None) are checked only against their
                                // Regex. Typed fields go through ImportUtils.CheckDataType, whose
                                // converted value is later preferred over the raw text.
                                if (cfgField.DataType == DataType.None)
                                {
                                    string strRegex = cfgField.Regex;
                                    if (!isEmpty && !Regex.IsMatch(value, strRegex))
                                    {
                                        sbItemError.Append("数据格式不对；");
                                    }
                                }
                                else if (!isEmpty && !ImportUtils.CheckDataType(value, cfgField.DataType, ref convertValue))
                                {
                                    sbItemError.Append("数据类型不对；");
                                }
                                else if (!isEmpty)
                                {
                                    // Numbers pass the type check first and then the sign rules;
                                    // negatives are tested before zero, so a cell gets at most one
                                    // of the two messages.
                                    if ((cfgField.DataType == DataType.Decimal || cfgField.DataType == DataType.Int))
                                    {
                                        decimal iValue = Convert.ToDecimal(value);
                                        if (!cfgField.IsAllowNegtive && iValue < 0)
                                        {
                                            sbItemError.Append("不能为负数；");
                                        }
                                        else if (!cfgField.IsAllowZero && iValue == 0)
                                        {
                                            sbItemError.Append("不能为零；");
                                        }
                                    }
                                }

                                // A required field without a partner fails outright when empty. A
                                // field with an AlternateSource fails with its Tip when its
                                // partner column is blank or absent from the sheet, and passes
                                // when the partner holds a value. Example: an empty 买家电话 with a
                                // filled 买家手机 is accepted.
                                if (cfgField.IsRequired == 1 && string.IsNullOrEmpty(cfgField.AlternateSource) && isEmpty)
                                {
                                    sbItemError.Append("不能为空；");
                                }
                                else if (!string.IsNullOrEmpty(cfgField.AlternateSource) && isEmpty)
                                {
                                    string lowerAlternateSource = cfgField.AlternateSource.ToLower();
                                    if (dt.Columns.IndexOf(lowerAlternateSource) >= 0)
                                    {
                                        object altValue = dr[lowerAlternateSource];
                                        if (altValue == null || altValue == DBNull.Value || string.IsNullOrEmpty(altValue.ToString()))
                                        {
                                            sbItemError.AppendFormat(cfgField.Tip);
                                        }
                                    }
                                    else
                                    {
                                        sbItemError.AppendFormat("{0};", cfgField.Tip);
                                    }
                                }
                                // The price, quantity and total cross check runs once per row: on
                                // the price column if the sheet has one, otherwise on total. It
                                // fires only when all three values are non-zero; for example, qty
                                // 2, price 3 and total 7 fails because 2 x 3 is 6.
                                if ((dt.Columns.Contains("price") && fieldName == "price") || (!dt.Columns.Contains("price") && fieldName == "total"))
                                {
                                    decimal qty_ = new decimal();
                                    if (dr["qty"] != null && dr["qty"] != DBNull.Value)
                                    {
                                        decimal.TryParse(dr["qty"].ToString(), out qty_);
                                    }
                                    decimal price_ = new decimal();
                                    if (dt.Columns.Contains("price") && dr["price"] != null && dr["price"] != DBNull.Value)
                                    {
                                        decimal.TryParse(dr["price"].ToString(), out price_);
                                    }
                                    decimal total_ = new decimal();
                                    if (dt.Columns.Contains("total") && dr["total"] != null && dr["total"] != DBNull.Value)
                                    {
                                        decimal.TryParse(dr["total"].ToString(), out total_);
                                    }
                                    if (qty_ != 0 && price_ != 0 && total_ != 0 && qty_ * price_ != total_)
                                    {
                                        sbItemError.Append("单价x数量不等于金额；");
                                    }
                                }
                                // Errors are prefixed with the column's own header text, as in
                                // 【数量】列：不能为零；. Any error fails the whole import, but the loop
                                // continues so that every row gets its message.
                                if (sbItemError.Length > 0)
                                {
                                    sb.AppendFormat("{0}{1}", errKey, sbItemError.ToString());
                                    result = false;
                                }
                                if (sbItemError.Length == 0 && !isEmpty)
                                {
                                    // Only values that passed validation are reformatted, and the
                                    // test is on the cell's runtime type, so phone numbers held as
                                    // text keep their converted value.
                                    if (fieldName == "mtel" || fieldName == "tel")
                                    {
                                        if (dr[j] is Decimal || dr[j] is float || dr[j] is double)
                                        {
                                            convertValue = Convert.ToDecimal(dr[j]).ToString("0");          //      !!! 这个类似 "1.1234564E+11" 的可以让C#解析 JAVA 会报错 
                                        }
                                    }
                                }
                                // Codes are sent as trimmed strings even when the type check
                                // produced another value, so a numeric-looking code stays text.
                                if (!isEmpty && Contains(new string[] { "mccode", "btypecode", "whscode" }, fieldName))
                                {
                                    convertValue = dr[j].ToString().Trim();
                                }
                                // The COD flag becomes a boolean: only the exact text 是 is true,
                                // and empty or any other text is false.
                                if (fieldName == "iscod")
                                {
                                    if (isEmpty || dr[j].ToString() != "是")
                                    {
                                        convertValue = false;
                                    }
                                    else
                                    {
                                        convertValue = true;
                                    }
                                }
                                // Line fields are stored in the detail row, preferring the
                                // converted value over the raw cell.
                                if (listDetailCheck.Contains(cfgField.Target))
                                {
                                    details[fieldName] = null != convertValue ? convertValue : dr[fieldName];
                                }
                                //避免汇总值不正确
                                if (!isDetail)
                                {
                                    // Order-level values are written only from the order's first
                                    // row, so blank cells on continuation rows cannot overwrite
                                    // them.
                                    dtResult.Rows[dtResult.Rows.Count - 1][fieldName] = null != convertValue ? convertValue : dr[fieldName];
                                }
                            }
                        }
                    }
                }
                //  避免汇总值不正确
                if (!isDetail)
                {
                    // The sums restart at zero for each new order, before its first line is added
                    // below.
                    dtResult.Rows[dtResult.Rows.Count - 1]["billtotal"] = 0;
                    dtResult.Rows[dtResult.Rows.Count - 1]["billqty"] = 0;
                }
                if (sb.Length == 0)    //  如果一明细行中有金额/数量错误 跳过此行即可避免其他行数据被汇总到明细上去了 金额/数量列为文本格式的问题没有解决导致
                {
                    // Only values already stored as decimal are counted; anything else is taken as
                    // 0. Quantity is rounded to 4 places, and price and total to 8, with
                    // ImportUtils.Round.
                    decimal qty_ = details["qty"] != null && details["qty"] != DBNull.Value && details["qty"] is decimal ? ImportUtils.Round(Convert.ToDecimal(details["qty"]), 4) : 0;
                    decimal price_ = details["price"] != null && details["price"] != DBNull.Value && details["price"] is decimal ? ImportUtils.Round(Convert.ToDecimal(details["price"]), 8) : 0;
                    decimal total_ = details["total"] != null && details["total"] != DBNull.Value && details["total"] is decimal ? ImportUtils.Round(Convert.ToDecimal(details["total"]), 8) : 0;
                    // A missing price or total is derived from the other: qty 2 with total 10
                    // gives price 5, and qty 2 with price 3.5 gives total 7.00, rounded to 2
                    // places.
                    if (price_ == 0 && total_ != 0)
                    {
                        price_ = ImportUtils.Round((total_ / qty_), 8);
                    }
                    if (total_ == 0 && price_ != 0)
                    {
                        total_ = ImportUtils.Round((price_ * qty_), 2);
                    }
                    details["qty"] = qty_;
                    details["price"] = price_;
                    details["total"] = total_;
                    // Each valid line adds to its order's sums; for example, lines with totals 10
                    // and 7 and quantities 2 and 1 give billtotal 17 and billqty 3.
                    dtResult.Rows[dtResult.Rows.Count - 1]["billtotal"] = ImportUtils.Round(Convert.ToDecimal(dtResult.Rows[dtResult.Rows.Count - 1]["billtotal"]), 2) + total_;
                    dtResult.Rows[dtResult.Rows.Count - 1]["billqty"] = ImportUtils.Round(Convert.ToDecimal(dtResult.Rows[dtResult.Rows.Count - 1]["billqty"]), 2) + qty_;
                    ((DataTable)dtResult.Rows[dtResult.Rows.Count - 1]["details"]).Rows.Add(details);
                }
                else
                {
                    //有金额/数量错误时直接添加不汇总 让其他服务器解析报错  即便有金额/数量错误 当前行的数据还是要上传的 避免被压入上一行
                    ((DataTable)dtResult.Rows[dtResult.Rows.Count - 1]["details"]).Rows.Add(details);
                }
                // The message goes on the original sheet row and joins every column error found
                // for that row.
                drOut["导入结果"] = sb.Length > 0 ? string.Format("验证失败:{0}", sb.ToString()) : "验证成功";
            }

            //添加订单汇总金额
            if (!dtResult.Columns.Contains("total"))
            {
                // A total column is created when the sheet had none, so every order can carry its
                // sum.
                dtResult.Columns.Add("total", typeof(object));
            }
            // Any total read from the first row is replaced by the summed line totals, so each
            // order's total equals its billtotal.
            foreach (DataRow row in dtResult.Rows)
            {
                row["total"] = row["billtotal"];
            }
            // The detail count check runs after every message is written because it appends to
            // those messages.
            var order_detail_check = CheckDetailCount(dtSource, dt, dtResult);
            return result && order_detail_check;
        }

        /// <summary>
        /// Exact, case-sensitive match of fieldName against the given names.
        /// </summary>
        private bool Contains(string[] arr, string filedName)
        {
            foreach(var filed in arr)
            {
                if(filedName == filed)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the result view after upload: a copy of the source rows with a 导入结果 column at
        /// position 0. Orders reported by the server are matched to a sheet row by bill code, using
        /// the mapped header or 网店订单编号 by default, or by Seq when the code does not match exactly
        /// one row.
        /// </summary>
        public DataTable GetResultShow(TableCfg cfg, DataTable dtSource, BillResult result)
        {
            DataTable dt = dtSource.Copy();
            var dc = new DataColumn("导入结果");
            dc.DataType = typeof(string);
            dt.Columns.Add(dc);
            dt.Columns["导入结果"].SetOrdinal(0);
            var cfgField = cfg.ColumnsData.Find(c => c.Target.Equals("EShopBillCode", StringComparison.OrdinalIgnoreCase));
            string sourceFiledName = cfgField == null ? "网店订单编号" : cfgField.Source;
            List<DataRow> setedRow = new List<DataRow>();
            bool hasOrder = result.Orders != null && result.Orders.Count > 0;
            bool containsCode = dt.Columns.IndexOf(sourceFiledName) >= 0;
            if (hasOrder && containsCode)
            {
                foreach (var item in result.Orders)
                {
                    DataRow[] rows = null;
                    // Single quotes in the code are doubled so the Select filter stays a valid
                    // string literal; for example, A'1 becomes 'A''1'.
                    rows = dt.Select(string.Format("[{0}] = '{1}'", sourceFiledName, (item.EShopBillCode ?? string.Empty).Replace("'", "''")));
                    // Only a unique code match is used. With duplicates or no match, the server's
                    // Seq is used when it is in range; Seq is the sheet row index of the order's
                    // first row.
                    if (rows != null && rows.Length == 1)
                    {
                        rows[0]["导入结果"] = string.Format("导入失败：{0}", item.ErrorMsg);
                        setedRow.AddRange(rows);
                    }
                    else if (item.Seq >= 0 && item.Seq < dt.Rows.Count)
                    {
                        var row = dt.Rows[item.Seq.Value];
                        row["导入结果"] = string.Format("导入失败：{0}", item.ErrorMsg);
                        setedRow.Add(row);
                    }
                }
            }
            // With no per-order errors, every row gets the same text: the overall failure message
            // when result.IsError is set, otherwise 导入成功.
            string matchValue = result.IsError ? string.Format("导入失败：{0}", result.Message) : (hasOrder ? null : "导入成功");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                if (!hasOrder)
                {
                    row["导入结果"] = matchValue;
                }
                else
                {
                    var hasResult = row["导入结果"] != DBNull.Value && row["导入结果"] != null && !string.IsNullOrEmpty(row["导入结果"].ToString());
                    // For rows the server did not name: without a bill code column, all are marked
                    // failed. Otherwise, a row with a blank code after the first copies the
                    // message of the row above, so each line shows its order's result; other rows
                    // keep existing text or default to 导入成功.
                    if (!setedRow.Exists(c => c == row))
                    {
                        if (!containsCode)
                        {
                            row["导入结果"] = "导入失败";
                        }
                        else
                        {
                            if (i != 0)
                            {
                                if (row[sourceFiledName] == DBNull.Value || row[sourceFiledName] == null || string.IsNullOrEmpty(row[sourceFiledName].ToString()))
                                {
                                    row["导入结果"] = dt.Rows[i - 1]["导入结果"];
                                    continue;
                                }
                            }
                            row["导入结果"] = hasResult ? row["导入结果"] : "导入成功";
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Loads a saved template's mapping into a copy of the grid.
        /// </summary>
        public DataTable LoadCustomTpl(string filePath, ref List<string> listCustomField, ref string errMsg)
        {
            var newTplCfg = dtSetSource.Copy();
            try
            {
                // The config path replaces the extension letters with cfg: a.xlsx drops 4
                // characters to a. and becomes a.cfg, while a.xls drops 3.
                int i = filePath.EndsWith(".xls") ? 3 : 4;
                string configPath = string.Format("{0}cfg", filePath.Substring(0, filePath.Length - i));
                // Only the spreadsheet's existence is checked here; a missing .cfg file makes
                // FileInfo.Length throw, and the catch below reports that exception's message.
                if (!File.Exists(filePath))
                {
                    errMsg = "找不到当前选择的模板";
                    return null;
                }
                string fileContent = string.Empty;
                FileInfo fii = new FileInfo(configPath);
                Int64 n = fii.Length;
                // The whole file is read in one call as Encoding.Default text, the same encoding
                // SaveCustomTpl writes with.
                using (FileStream fs = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] bs = new byte[n];
                    fs.Read(bs, 0, (int)n);
                    fileContent = Encoding.Default.GetString(bs);
                }

                // The content is the Base64 text of the JSON written by SaveCustomTpl; an empty
                // decode result is treated as a missing template.
                fileContent = CryptoUtils.DecodeBase64(fileContent);                    //base  64 解码
                if (string.IsNullOrEmpty(fileContent))
                {
                    errMsg = "找不到当前选择的模板";
                    return null;
                }
                CustomTpl stCustomField = JsonConvert.DeserializeObject<CustomTpl>(fileContent);
                listCustomField = stCustomField.ListCustomField;
                // Each grid row takes the custom header saved under its SysFieldID, or null when
                // that field was not mapped.
                foreach (DataRow row in newTplCfg.Rows)
                {
                    int sysFieldID = Convert.ToInt32(row["SysFieldID"]);
                    row["CustomField"] = stCustomField.CustomCfg.ContainsKey(sysFieldID) ? stCustomField.CustomCfg[sysFieldID] : null;
                }
                return newTplCfg;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                errMsg = string.Format("载入模板发生错误:{0}", ex.Message);
                return null;
            }
            
        }

        /// <summary>
        /// Reads the header row of a user's spreadsheet so its columns can be offered as mapping
        /// choices. The first sheet's name is stored in both the static sheetName and the default
        /// config, so later calls use it.
        /// </summary>
        public DataTable ReadCustomTpl(string filePath, ref List<string> listCustomField, ref string errMsg)
        {
            try
            {
                ImportUtils.IsFileInUse(filePath);
                using (FileStream fs = File.OpenRead(filePath))
                {
                    IWorkbook workbook = WorkbookFactory.Create(fs);
                    if (workbook.NumberOfSheets > 0)
                    {
                        sheetName = workbook.GetSheetAt(0).SheetName;
                    }
                }
                tplCfg.SheetName = sheetName;
                var dtReadedSource = XlsHelper.ReadExcel(filePath, sheetName, 0);
                // An empty read, with no rows or no columns, is rejected before any header checks.
                if (dtReadedSource == null || dtReadedSource.Rows.Count == 0 || dtReadedSource.Columns.Count == 0)
                {
                    errMsg = "未读取到所选模版的字段，请确认excel文档是否正确";
                    return null;
                }
                if (dtReadedSource.Columns.Count > maxColumn)
                {
                    errMsg = string.Format("选择的模版有效列不能超过{0}列", maxColumn);
                    return null;
                }
               
                // Each header is trimmed and checked. 导入结果 is reserved because ConvertData uses
                // that column to detect processed data, and names over 100 gb2312 bytes are
                // rejected. Valid names are appended to listCustomField once each, so the caller
                // must pass a non-null list.
                foreach (DataColumn dc  in dtReadedSource.Columns)
                {
                    var columnName = dc.ColumnName.Trim();
                    if (columnName == "导入结果")
                    {
                        errMsg = "模版列名中不能包括【导入结果】";
                        return null;
                    }
                    if (Encoding.GetEncoding("gb2312").GetBytes(columnName).Length > maxColumnName)
                    {
                        errMsg = string.Format("选择的模版列名长度不能超过{0}", maxColumnName);
                        return null;
                    }
                    if (!listCustomField.Contains(columnName))
                    {
                        listCustomField.Add(columnName);
                    }
                }
                // An empty first entry in the choice list lets a system field be left unmapped.
                listCustomField.Insert(0, string.Empty);
                return dtSetSource.Copy();
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                errMsg = string.Format("读取当前选择的模版发生异常:{0}", ex.Message);
                return null;
            }
            
        }
        /// <summary>
        /// Saves the grid mapping as a template; it returns null on success, or a message saying
        /// why nothing was saved.
        /// </summary>
        public string SaveCustomTpl(DataTable dt, List<string> listCustomField, string zt, string tplName)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            IDictionary<int, string> cfg = new Dictionary<int, string>();
            List<int> listRequired = new List<int>();
            foreach (DataRow row in dt.Rows)
            {
                var customFiled = row["CustomField"] != null ? Convert.ToString(row["CustomField"]) : null;
                if (!string.IsNullOrEmpty(customFiled))
                {
                    // A custom header may back only one system field, so a second use of the same
                    // header stops the save.
                    if (cfg.Values.Contains(customFiled))
                    {
                        return "不能多个系统字段对应一个自定义字段";
                    }
                    int sysFieldID = Convert.ToInt32(row["SysFieldID"]);
                    listRequired.Add(sysFieldID);
                    cfg.Add(sysFieldID, customFiled);
                }
            } 
            // The IDs of mapped rows are collected above, so every required default field must
            // appear among them.
            if (TplCfg.ColumnsData.Exists(c => !listRequired.Contains(c.ColumnID) && c.IsRequired == 1))
            {
                return "必填字段必须选择对应的自定义字段";
            }
            var cfgData = new CustomTpl()
            {
                ListCustomField = listCustomField,
                CustomCfg = cfg
            };
            try
            {
                // The .cfg file holds the Base64 text of the JSON mapping, written with
                // Encoding.Default and overwritten if it exists. The header-only .xls is written
                // after it under the same name.
                string strJson = JsonConvert.SerializeObject(cfgData);

                strJson = CryptoUtils.ConvertToBase64(strJson);

                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Template/Bill/{0}", zt));
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (FileStream fs = new FileStream(Path.Combine(path, string.Format("{0}.cfg", tplName)), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    byte[] bs = Encoding.Default.GetBytes(strJson);
                    fs.Write(bs, 0, bs.Length);
                }
                CreateTplXls(path, cfg, tplName);
                return null;
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                return string.Format("保存模版失败:{0}", ex.Message);
            }

        }

        /// <summary>
        /// 根据模版字段配置导出模版Excel
        /// </summary>
        public string CreateTplXls(string directoryPath, List<TplCfg> cfg, string tplName)
        {
            // Writes a header-only .xls with one centered cell per entry, in list order, on a
            // sheet named by the static sheetName; any file with the same name is overwritten.
            HSSFWorkbook workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(sheetName);
            var row = sheet.CreateRow(0);
            ICellStyle cellStyle = workbook.CreateCellStyle();
            IFont font = workbook.CreateFont();
            font.Color = HSSFColor.Black.Index;
            cellStyle.SetFont(font);
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            row.HeightInPoints = 25;
            int i = 0;
            int maxByteLen = 0;
            foreach (var item in cfg)
            {
                var text = item.CustomName;
                var byteLen = System.Text.Encoding.Default.GetByteCount(text);
                maxByteLen = maxByteLen >= byteLen ? maxByteLen : byteLen;
                // SetColumnWidth takes units of 1/256 of a character, and each width uses the
                // largest byte count seen so far, so widths never shrink from left to right:
                // headers of 4, 8 and 6 bytes give 1024, 2048 and 2048.
                var columnWidth = 256 * maxByteLen;
                sheet.SetColumnWidth(i, columnWidth);
                var textCell = row.CreateCell(i);
                textCell.CellStyle = cellStyle;
                textCell.SetCellType(CellType.String);
                textCell.SetCellValue(text);

                i++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            // The file is created or truncated as the template name plus .xls inside the folder,
            // and its full path is returned.
            var path = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                workbook.Write(fs);
            }
            return path;
        }

        /// <summary>
        /// 根据传入的字段配置生成excel
        /// </summary>
        public string CreateTplXls(string directoryPath, IDictionary<int, string> cfg, string tplName)
        {
            // Same layout as the list overload, with header texts taken from the mapping values in
            // the dictionary's enumeration order; SaveCustomTpl calls this one.
            HSSFWorkbook workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet(sheetName);
            var row = sheet.CreateRow(0);
            ICellStyle cellStyle = workbook.CreateCellStyle();
            IFont font = workbook.CreateFont();
            font.Color = HSSFColor.Black.Index;
            cellStyle.SetFont(font);
            cellStyle.Alignment = HorizontalAlignment.Center;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            row.HeightInPoints = 25;
            int i = 0;
            int maxByteLen = 0;
            foreach (var item in cfg)
            {
                var text = item.Value;
                var byteLen = System.Text.Encoding.Default.GetByteCount(text);
                maxByteLen = maxByteLen >= byteLen ? maxByteLen : byteLen;
                // Widths follow the same running maximum of byte counts as the list overload.
                var columnWidth = 256 * maxByteLen;
                sheet.SetColumnWidth(i, columnWidth);
                var textCell = row.CreateCell(i);
                textCell.CellStyle = cellStyle;
                textCell.SetCellType(CellType.String);
                textCell.SetCellValue(text);

                i++;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            var path = Path.Combine(directoryPath, string.Format("{0}.xls", tplName));
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                workbook.Write(fs);
            }
            return path;
        }

        /// <summary>
        /// Second pass over the rows that fails orders with more than maxBillDetailCount lines. It
        /// tracks the current order the way FilterData does: a row with a bill code, or the first
        /// row, starts an order, which is found in dtResult by its seq value.
        /// </summary>
        private bool CheckDetailCount(DataTable dtSource, DataTable dt, DataTable dtResult)
        {
            bool result = true;
            DataRow order = null;
            bool contains = false;
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                DataRow drOut = dtSource.Rows[k];
                DataRow dr = dt.Rows[k];
                bool isRow = k == 0 ? false : dr["EShopBillCode"] == null || dr["EShopBillCode"] == DBNull.Value || string.IsNullOrEmpty(dr["EShopBillCode"].ToString().Trim());
                if (!isRow)
                {
                    var rows = dtResult.Select(string.Format("seq={0}", k));
                    if (rows != null && rows.Length > 0)
                    {
                        order = rows[0];
                        // contains stays set across the order's continuation rows, so the first
                        // row and every line of an oversized order get the message; an order with
                        // 501 lines has all 501 rows marked.
                        contains = order["details"] != null && ((DataTable)order["details"]).Rows.Count > maxBillDetailCount;
                        if (contains) result = false;
                    }
                    else
                    {
                        order = null;
                        contains = false;
                    }
                }
                if (contains)
                {
                    string buffer = drOut["导入结果"] != DBNull.Value && drOut["导入结果"] != null ? drOut["导入结果"].ToString() : string.Empty;
                    // A row that had passed becomes 验证失败: followed by the limit message, while a
                    // row that already failed keeps its errors and gets the message appended.
                    buffer = buffer == "验证成功" ? "验证失败:" : buffer;
                    drOut["导入结果"] = string.Format("{0}订单明细不能超过{1}行。", buffer, maxBillDetailCount);
                }
            }
            return result;
        }
    }
}
