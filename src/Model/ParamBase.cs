using CallaRa.Import.Model.Enumeration;
using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 接口参数
    /// </summary>
    public class ParamBase
    {
        /// <summary>
        /// 数据
        /// </summary>
        public List<ImportResult> Items { get; set; }

        /// <summary>
        /// 导入方式
        /// </summary>
        public QqdImportMethod Method { get; set; }
    }
}
