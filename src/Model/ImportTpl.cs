namespace CallaRa.Import.Model
{
    /// <summary>
    /// 模板列表项
    /// </summary>
    public class ImportTpl
    {
        /// <summary>
        /// 模板名称
        /// </summary>
        public string TplName { get; set; }

        /// <summary>
        /// 模板文件路径
        /// </summary>
        public string TplPath { get; set; }

        /// <summary>
        /// 是否系统模板
        /// </summary>
        public bool IsSys { get; set; }
    }
}
