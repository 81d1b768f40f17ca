namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 获取配送禁区
    /// </summary>
    public class ForbidAreaResult : ImportResult<ForbidSendAreaItemResult>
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

    /// <summary>
    /// One blocked delivery area row. Province, City and District carry no Required or MaxLength
    /// checks, unlike the imported bill rows.
    /// </summary>
    public class ForbidSendAreaItemResult: ImportItemResult
    {
        /// <summary>
        /// 省
        /// </summary>
        public string Province { get; set; }

        /// <summary>
        /// 市
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// 区
        /// </summary>
        public string District { get; set; }
    }
}
