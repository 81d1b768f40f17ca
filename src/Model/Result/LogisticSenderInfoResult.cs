namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 获取物流公司相关的发件人信息
    /// </summary>
    public class LogisticSenderInfoResult : ImportResult<LogisticSenderInfoItemResult>
    {

    }

    /// <summary>
    /// Sender details tied to a carrier. Unlike the warehouse sender row it has a single phone
    /// field, Tel, documented as the mobile number.
    /// </summary>
    public class LogisticSenderInfoItemResult : ImportItemResult
    {
        /// <summary>
        /// 物流名称
        /// </summary>
        public string BTypeName{ get; set; }

        /// <summary>
        /// 物流编号
        /// </summary>
        public string BTypeCode{ get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string LinkMan{ get; set; }

        /// <summary>
        /// 手机
        /// </summary> 
        public string Tel { get; set; }

        /// <summary>
        /// 物流公司区域
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 物流公司地址
        /// </summary>
        public string Address { get; set; }
    }
}
