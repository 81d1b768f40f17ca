namespace CallaRa.Import.Model
{
    /// <summary>
    /// 明细行
    /// </summary>
    public class ImportItemResult
    {
        /// <summary>
        /// Excel中的行序号
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// 结果消息
        /// </summary>
        public string Message { get; set; }
    }
}
