namespace CallaRa.Import.Model.Bill
{
    /// <summary>
    /// 订单导入失败的信息
    /// </summary>
    public class BillImportInfo
    {
        /// <summary>
        /// 网店订单编号
        /// </summary>
        public string EShopBillCode { get; set; }

        /// <summary>
        /// Excel中的行序号
        /// </summary>
        public int? Seq { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
    }
}
