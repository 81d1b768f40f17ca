using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 导入表格配置
    /// </summary>
    public class TableCfg
    {
        /// <summary>
        /// 工作表名称
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// 表头所在行（从0开始）
        /// </summary>
        public int DataBeginRow { get; set; }

        /// <summary>
        /// 列配置
        /// </summary>
        public List<ColumnCfg> ColumnsData { get; set; }
    }
}
