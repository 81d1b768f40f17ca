namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 网店关联寄件人信息
    /// </summary>
    public class EShopSenderInfoResult : ImportResult<EShopSenderInfoItemResult>
    {

    }

    /// <summary>
    /// 网店关联寄件人信息明细
    /// </summary>
    public class EShopSenderInfoItemResult : ImportItemResult
    {
        /// <summary>
        /// 网店名称
        /// </summary>
        public string EShopName { get; set; }

        /// <summary>
        /// 寄件人
        /// </summary>
        public string LinkMan { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string MTel { get; set; }

        /// <summary>
        /// 地区
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 寄件地址
        /// </summary>
        public string Address { get; set; }
    }
}
