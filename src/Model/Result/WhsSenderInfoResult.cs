namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 获取仓库相关的发件人信息
    /// </summary>
    public class WhsSenderInfoResult : ImportResult<WhsSenderInfoItemResult>
    {

    }

    /// <summary>
    /// 出库仓库结果
    /// </summary>
    public class WhsSenderInfoItemResult : ImportItemResult
    {
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string WhsCode { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string WhsName { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string LinkMan{ get; set; }

        /// <summary>
        /// 手机
        /// </summary> 
        public string MTel { get; set; }

        /// <summary>
        /// 固定电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 仓库区域
        /// </summary>
        public string AreaName { get; set; }

        /// <summary>
        /// 仓库地址
        /// </summary>
        public string Address { get; set; }
    }

}
