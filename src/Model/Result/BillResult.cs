using CallaRa.Import.Model.Bill;
using CallaRa.Import.Model.Enumeration;
using System.Collections.Generic;

namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 订单导入结果
    /// </summary>
    public class BillResult:ResultBase
    {
        /// <summary>
        /// 订单导入方式
        /// </summary>
        public QqdImportMethod Method { get; set; }

        /// <summary>
        /// 订单信息
        /// </summary>
        public List<BillImportInfo> Orders { get; set; }
    }
}
