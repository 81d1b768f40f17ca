/*
 * Checks both CreateTplXls overloads, found by reflection, for four BLL types. Each overload is
 * run into a directory that already holds a larger file of the target name and into a location
 * with no prior file. The two outputs must match in size and show the configured header in black.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 生成模版：同名的旧文件（更大）被整个替换，表头文字可见（黑色）
    /// </summary>
    public class TemplateTests
    {
        [Theory]
        [InlineData(typeof(RelationBLL))]
        [InlineData(typeof(GoodsBLL))]
        [InlineData(typeof(SuiteBLL))]
        [InlineData(typeof(LogisticCostBLL))]
        public void TemplateReplacesALargerFileOfTheSameName(Type bllType)
        {
            var bll = Activator.CreateInstance(bllType);
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var fresh = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var byList = new List<TplCfg> { new TplCfg { SysFieldID = 1, CustomName = "单号" } };
            var byDictionary = new Dictionary<int, string> { { 1, "单号" } };
            foreach (var cfg in new object[] { byList, byDictionary })
            {
                // Picks the overload by its second parameter type, List<TplCfg> or
                // IDictionary<int, string>, to match the cfg being tried.
                var create = bllType.GetMethod("CreateTplXls", new[] { typeof(string), cfg is List<TplCfg> ? typeof(List<TplCfg>) : typeof(IDictionary<int, string>), typeof(string) });
                Directory.CreateDirectory(dir);
                // The 100000-byte file is rewritten on every pass, so each overload meets a larger
                // existing file. Equal lengths afterwards show the file was replaced as a whole
                // rather than written over in place with its tail left behind.
                File.WriteAllBytes(Path.Combine(dir, "模版.xls"), new byte[100000]);
                var path = (string)create.Invoke(bll, new object[] { dir, cfg, "模版" });
                var expected = (string)create.Invoke(bll, new object[] { fresh, cfg, "模版" });

                Assert.Equal(new FileInfo(expected).Length, new FileInfo(path).Length);
                IWorkbook workbook;
                using (var fs = File.OpenRead(path))
                {
                    workbook = WorkbookFactory.Create(fs);
                }
                var header = workbook.GetSheetAt(0).GetRow(0).GetCell(0);
                Assert.Equal("单号", header.StringCellValue);
                Assert.Equal(HSSFColor.Black.Index, header.CellStyle.GetFont(workbook).Color);
            }
            Directory.Delete(dir, true);
            Directory.Delete(fresh, true);
        }
    }
}
