using System.Data;

namespace CallaRa.Import.Model.Bill
{
    /// <summary>
    /// 一批订单
    /// </summary>
    public class ImportOrderModel
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string ZT { get; set; }

        /// <summary>
        /// 网店
        /// </summary>
        public string EShop { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 会话标识
        /// </summary>
        public string LoginMark { get; set; }

        /// <summary>
        /// 订单
        /// </summary>
        public DataTable Orders { get; set; }
    }
}
