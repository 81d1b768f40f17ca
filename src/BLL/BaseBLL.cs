/*
 * Writes each row's import outcome back into the user's Excel workbook, and can later strip those
 * outcomes out again. ExportResult and ClearImportResult follow the same path. Each checks that
 * the file exists and opens it with NPOI's WorkbookFactory. It takes the sheet name from the
 * TableCfg, or else from the import type via GetSheetName, then finds the sheet with GetFirstSheet
 * and the header row with GetDataBeginRow. Edits to the "导入结果" column are serialized to a
 * MemoryStream and written over the original file by SaveToFile. Both methods return null on
 * success and a message string for the user on failure.
 */
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Model.Params;
using CallaRa.Import.Model.Result;
using CallaRa.Import.Utils;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StructureMap;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// 导入基类
    /// </summary>
    public class BaseBLL
    {
        /// <summary>
        /// Excel最大列数
        /// </summary>
        private const int maxColumn = 500;
        /// <summary>
        /// Excel列名最大长度
        /// </summary>
        private const int maxColumnName = 100;
        /// <summary>
        /// 单次：发货单导入：最大导入1000个发货单。
        /// </summary>
        private const int maxPostBillCount = 1000;
        /// <summary>
        /// 单个发货单：发货单明细：最大导入500条。
        /// </summary>
        private const int maxBillDetailCount = 500;
        private const string filedXmlPath = @"ProfileImport/Fields/Field";
        /// <summary>
        /// 物流Sheet名称
        /// </summary>
        private const string logisticsSheetName = "物流信息明细";
        /// <summary>
        /// Both constants hold the same sheet name that GetSheetName returns as a literal for the
        /// relation, goods, conversion and e-shop goods imports.
        /// </summary>
        private const string relationSheetName = "导出数据";
        private const string goodsSheetName = "导出数据";

        /// <summary>
        /// 套餐
        /// </summary>
        private const string suiteSheetName = "套餐导入";

        /// <summary>
        /// 物流费用
        /// </summary>
        private const string logisticCostSheetName = "物流费用明细";

        /// <summary>
        /// 门店
        /// </summary>
        private const string storeSheetName = "门店导入明细";
        /// <summary>
        /// 表格名称
        /// </summary>
        private static string sheetName = "订单字段明细";

        /// <summary>
        /// Returns the sheet with the given name if it exists. Otherwise it takes the workbook's
        /// first sheet and renames it, so the saved file carries the expected name. A new sheet is
        /// created only when GetSheetAt(0) returns null.
        /// </summary>
        private ISheet GetFirstSheet(IWorkbook wk, string sheetName)
        {
            var sheet = wk.GetSheet(sheetName);
            if (sheet == null)
            {
                sheet = wk.GetSheetAt(0);
                if (sheet == null)
                {
                    sheet = wk.CreateSheet(sheetName);
                }
                else
                {
                    wk.SetSheetName(0, sheetName);
                }
            }
            return sheet;
        }
        /// <summary>
        /// Virtual hook that derived classes may override; the base returns row 0.
        /// </summary>
        protected virtual int GetBeginRow()
        {
            return 0;
        }

        /// <summary>
        /// 导入读取的表头所在行
        /// </summary>
        private int GetDataBeginRow(QqdImportMethod importType, TableCfg config)
        {
            //商品关联、商品、订单商品转换关系和网店商品的表头在第二行（第一行为标题）
            if (importType == QqdImportMethod.ERP_Goods_Import ||
                importType == QqdImportMethod.ERP_Relation_Import ||
                importType == QqdImportMethod.ERP_ConverSetRelation_Import ||
                importType == QqdImportMethod.OMS_EShopGoods_Import)
            {
                // These import types always keep their header at row index 1, where the import
                // reads it, overriding config.DataBeginRow.
                return 1;
            }
            // Other import types take the header row index from the config, or row 0 when no
            // config is passed.
            return config == null ? 0 : config.DataBeginRow;
        }

        /// <summary>
        /// 导出结果到Excel
        /// </summary>
        /// <returns></returns>
        public string ExportResult(string filePath, DataTable dt, QqdImportMethod importType, TableCfg config = null)
        {
            // A missing file is reported before anything is opened or modified.
            if (!File.Exists(filePath))
            {
                return "Excel文件不存在";
            }

            ImportUtils.IsFileInUse(filePath);
            // Computed once and shared by the header lookup and by the offset of every data row
            // written below.
            int dataBeginRow = GetDataBeginRow(importType, config);
            using (FileStream fs1 = System.IO.File.OpenRead(filePath))
            {
                IWorkbook hssfworkbook;
                try
                {
                    // WorkbookFactory.Create detects the workbook format from the stream. A parse
                    // failure is logged and reported to the user as a format error.
                    hssfworkbook = WorkbookFactory.Create(fs1);
                }
                catch (Exception ex)
                {
                    LogUtils.WriteLog(ex, ex.ToString());
                    return "Excel文件格式有误，请先保存一次文件";
                }

                // A SheetName in the config takes priority over the default for the import type
                // from GetSheetName.
                string sheetName = config == null || config.SheetName == null ? GetSheetName(importType) : config.SheetName;
                //sheetName这个变量Excel模版中必须存在
                var sheet = GetFirstSheet(hssfworkbook, sheetName);
                if (sheet == null)
                {
                    return "Excel工作表名不匹配";
                }
                int columnCount = 0;
                // The header sits at row dataBeginRow, and result i goes to row i + 1 +
                // dataBeginRow. For example, with dataBeginRow 1, the first result lands on row
                // index 2.
                IRow row = sheet.GetRow(dataBeginRow);
                //判断列里面是否存在“导入结果”这个字段
                bool isexist = row.Cells.ToArray().Any(x => x.ToString() == "导入结果");
                // The result column follows the last non-empty header cell, whatever its type and
                // even with empty columns before it. Headers in A..F give 6, so results go in
                // column G; a header row with no text gives column A.
                columnCount = (row.Cells.LastOrDefault(x => !string.IsNullOrEmpty(x.ToString()))?.ColumnIndex ?? -1) + 1;//获取列数
                // The bold 微软雅黑 style marks the header cell and successful rows; a separate red
                // style created below marks failures.
                ICellStyle cellstyle_succ = hssfworkbook.CreateCellStyle();//正确的情况样式
                cellstyle_succ.VerticalAlignment = VerticalAlignment.Center;
                IFont font_default = hssfworkbook.CreateFont();
                font_default.Boldweight = (short)FontBoldWeight.Bold;
                font_default.FontName = "微软雅黑";
                cellstyle_succ.SetFont(font_default);

                // Without an existing result column, the new header cell goes right after the last
                // non-empty header.
                if (!isexist)//新起一列导入结果存储结果
                {
                    ICell res_col = row.CreateCell(columnCount);//新起一列。
                    res_col.CellStyle = cellstyle_succ;//设置表头样式
                    res_col.SetCellValue("导入结果");
                }
                else//覆盖数据
                {
                    // With an existing result column, columnCount steps back one. The last
                    // non-empty header cell, taken to be 导入结果, is then removed and recreated with
                    // the current style.
                    columnCount--;
                    ICell res_col_del = row.GetCell(columnCount);//删除原来的元素；
                    row.RemoveCell(res_col_del);
                    ICell res_col = row.CreateCell(columnCount);//新起一列。
                    res_col.CellStyle = cellstyle_succ;//设置表头样式
                    res_col.SetCellValue("导入结果");
                }
                //错误的情况样式
                int errorIndex = 0;
                ICellStyle cellstyle_defErr = hssfworkbook.CreateCellStyle();
                cellstyle_defErr.VerticalAlignment = VerticalAlignment.Center;//垂直剧中
                IFont font_err = hssfworkbook.CreateFont();
                font_err.Boldweight = (short)FontBoldWeight.Bold;//加粗
                font_err.FontName = "微软雅黑";//微软雅黑
                font_err.Color = IndexedColors.Red.Index;//字体颜色
                cellstyle_defErr.SetFont(font_err);



                // Results are matched to rows by order, not by any key: the n-th row actually
                // written gets dt.Rows[n][0]. Example: with dataBeginRow 1 and LastRowNum 5, i
                // runs 0..3 and visits rows 2..5.
                for (int i = 0/*第一行*/; i + 1 + dataBeginRow <= sheet.LastRowNum; i++)//对所有数据行进行处理
                {
                    IRow col = sheet.GetRow(i + 1 + dataBeginRow);
                    if (col == null || col.LastCellNum <= 0)
                    {
                        continue;
                    }
                    // Rows whose cells are all blank are skipped and do not consume a result from
                    // dt.
                    bool hasExcelData = false;
                    for (int j = 0; j < col.LastCellNum; j++)
                    {
                        if (col.Cells[j] != null && !string.IsNullOrEmpty(col.Cells[j].ToString()))
                        {
                            hasExcelData = true;
                            break;
                        }
                    }
                    if (!hasExcelData)
                    {
                        continue;
                    }
                    // On a rerun, a row whose last cell reads 导入成功 keeps that value and also
                    // consumes no result. So dt lines up only with the rows still to be written.
                    if (isexist && col.GetCell(col.LastCellNum - 1) != null && (col.Cells[col.Cells.Count - 1]).ToString().Trim() == "导入成功")
                    {
                        continue;//成功就不覆盖了。
                    }
                    else
                    {
                        ICell cell = col.CreateCell(columnCount);//导入结果列的数据
                        // When dt runs out, the result cell is still created but left empty.
                        if (dt.Rows.Count > errorIndex)
                        {
                            string result = dt.Rows[errorIndex][0].ToString();
                            cell.SetCellValue(result);
                            // Only the exact text 导入成功 gets the success style; any other result is
                            // shown in red.
                            cell.CellStyle = (result == "导入成功" ? cellstyle_succ : cellstyle_defErr);
                            errorIndex++;
                        }
                    }
                }
                // The workbook is fully serialized to memory before SaveToFile opens the file, so
                // the file is truncated only after Write has finished.
                using (var ms = new MemoryStream())
                {
                    hssfworkbook.Write(ms);
                    ms.Flush();
                    SaveToFile(ms, filePath);
                }
                return null;
            }
        }

        /// <summary>
        /// 保存到文件
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="fileName"></param>
        private void SaveToFile(MemoryStream ms, string fileName)
        {
            // FileMode.Create truncates an existing file or creates a new one, so the saved
            // workbook replaces the previous content entirely.
            using (FileStream fileStream = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                byte[] data = ms.ToArray();
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
                data = null;
            }
        }

        /// <summary>
        /// 获取sheet名称
        /// </summary>
        /// <param name="importType"></param>
        /// <returns></returns>
        private string GetSheetName(QqdImportMethod importType)
        {
            // Import types not listed below return string.Empty.
            string sheetName = string.Empty;
            switch (importType)
            {
                case QqdImportMethod.ERP_Order_Import:
                    {
                        // Qualified with the class name because a local named sheetName would
                        // otherwise shadow this static field.
                        sheetName = BaseBLL.sheetName;
                    }
                    break;
                case QqdImportMethod.ERP_Logistics_Import:
                    {
                        sheetName = logisticsSheetName;
                    }
                    break;
                case QqdImportMethod.ERP_Relation_Import:
                case QqdImportMethod.ERP_Goods_Import:
                case QqdImportMethod.ERP_ConverSetRelation_Import:
                    {
                        sheetName = "导出数据";
                    }
                    break;
                case QqdImportMethod.ERP_Store_Import:
                    {
                        sheetName = storeSheetName;
                    }
                    break;
                case QqdImportMethod.ERP_Suite_Import:
                    {
                        sheetName = suiteSheetName;
                    }
                    break;
                case QqdImportMethod.ERP_LogisticCost_Import:
                    {
                        sheetName = logisticCostSheetName;
                    }
                    break;
                case QqdImportMethod.OMS_EShopGoods_Import:
                    {
                        sheetName = "导出数据";
                    }
                    break;

            }
            return sheetName;
        }




        /// <summary>
        /// 清除导入结果
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="importType"></param>
        /// <returns></returns>
        public string ClearImportResult(string filePath, QqdImportMethod importType, TableCfg config = null)
        {
            // The whole body is wrapped so that any exception, including those from reading or
            // saving, is logged and its message returned instead of thrown.
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    return "excel文件不存在";
                }
                ImportUtils.IsFileInUse(filePath);
                int dataBeginRow = GetDataBeginRow(importType, config);
                using (FileStream fs1 = System.IO.File.OpenRead(filePath))
                {
                    IWorkbook hssfworkbook;
                    try
                    {
                        hssfworkbook = WorkbookFactory.Create(fs1);
                    }
                    catch (Exception ex)
                    {
                        LogUtils.WriteLog(ex, ex.ToString());
                        return "Excel文件格式有误，请先保存一次文件";
                    }
                    string sheetName = config == null || config.SheetName == null ? GetSheetName(importType) : config.SheetName;
                    var sheet = GetFirstSheet(hssfworkbook, sheetName);
                    if (sheet == null)
                    {
                        return "Excel工作表名不匹配";
                    }
                    int colIndex = 0;
                    IRow row = sheet.GetRow(dataBeginRow);
                    bool exist = false;
                    // Unlike ExportResult, this search uses Contains and stops at the first
                    // matching header cell. So a header like 导入结果(旧) also matches.
                    for (int i = 0; i < row.LastCellNum; i++)
                    {
                        if (row.GetCell(i) != null)
                        {
                            if (row.GetCell(i).ToString().Contains("导入结果"))
                            {
                                colIndex = i;
                                exist = true;
                                break;
                            }
                        }
                    }
                    // When no result column is found, nothing is saved and null is returned.
                    if (exist)
                    {
                        // Starts at dataBeginRow, so the header cell is removed along with every
                        // row's result cell; other cells keep their positions.
                        for (int j = dataBeginRow; j <= sheet.LastRowNum; j++)
                        {
                            IRow row2 = sheet.GetRow(j);
                            if (row2 != null)
                            {
                                ICell cel = row2.GetCell(colIndex);
                                if (cel != null)
                                {
                                    row2.RemoveCell(cel);
                                }
                            }
                        }
                        using (var ms = new MemoryStream())
                        {
                            hssfworkbook.Write(ms);
                            ms.Flush();
                            SaveToFile(ms, filePath);
                        }
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogUtils.WriteLog(ex, ex.ToString());
                return ex.Message;
            }
        }

    }



}
