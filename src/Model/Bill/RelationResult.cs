using System.Collections.Generic;

namespace CallaRa.Import.Model.Bill
{
    /// <summary>
    /// 分批导入的结果
    /// </summary>
    public class RelationResult : ResultBase
    {
        /// <summary>
        /// 导入失败的行
        /// </summary>
        public List<RelationImportInfo> Orders { get; set; }
    }

    /// <summary>
    /// 导入失败的行
    /// </summary>
    public class RelationImportInfo
    {
        /// <summary>
        /// Excel中的行序号
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
    }
}
