using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 保存的自定义模板
    /// </summary>
    public class CustomTpl
    {
        /// <summary>
        /// 模板文件中的列名
        /// </summary>
        public List<string> ListCustomField { get; set; }

        /// <summary>
        /// 系统字段编号与自定义字段的对应
        /// </summary>
        public IDictionary<int, string> CustomCfg { get; set; }
    }
}
