namespace CallaRa.Import.Model
{
    /// <summary>
    /// 系统字段与自定义字段的对应
    /// </summary>
    public class TplCfg
    {
        /// <summary>
        /// 系统字段编号
        /// </summary>
        public int SysFieldID { get; set; }

        /// <summary>
        /// 自定义字段名
        /// </summary>
        public string CustomName { get; set; }
    }
}
