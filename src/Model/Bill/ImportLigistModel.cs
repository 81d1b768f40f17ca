using System.Data;

namespace CallaRa.Import.Model.Bill
{
    /// <summary>
    /// 一批物流信息（及其他分批导入的数据）
    /// </summary>
    public class ImportLigistModel : BaseImportModel
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string ZT { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 会话标识
        /// </summary>
        public string LoginMark { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public DataTable Orders { get; set; }
    }
}
