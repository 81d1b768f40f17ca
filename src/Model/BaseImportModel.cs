namespace CallaRa.Import.Model
{
    /// <summary>
    /// 分批导入的数据
    /// </summary>
    public class BaseImportModel
    {
        /// <summary>
        /// 批次序号（从0开始）
        /// </summary>
        public int SepIndex { get; set; }
    }
}
