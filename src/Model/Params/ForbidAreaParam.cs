namespace CallaRa.Import.Model.Params
{
    /// <summary>
    /// 获取配送禁区参数
    /// </summary>
    public class ForbidAreaParam : ImportParam
    {
        /// <summary>
        /// 物流公司往来单位ID
        /// </summary>
        public int LogistBTypeID { get; set; }

        /// <summary>
        /// 禁区ID
        /// </summary>
        public int ForbidID { get; set; }
    }
}
