using CallaRa.Import.Model.Enumeration;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 列配置
    /// </summary>
    public class ColumnCfg
    {
        /// <summary>
        /// 列编号
        /// </summary>
        public int ColumnID { get; set; }

        /// <summary>
        /// Excel中的列名
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 接口字段名
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// 可代替本列的字段
        /// </summary>
        public string AlternateSource { get; set; }

        /// <summary>
        /// 提示
        /// </summary>
        public string Tip { get; set; }

        /// <summary>
        /// 正则（默认匹配任何内容）
        /// </summary>
        public string Regex { get; set; } = ".*";

        /// <summary>
        /// 最大长度（字节），0为不限
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// 是否必填：1必填
        /// </summary>
        public int IsRequired { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public DataType DataType { get; set; }

        /// <summary>
        /// 是否允许为零
        /// </summary>
        public bool IsAllowZero { get; set; }

        /// <summary>
        /// 是否允许为负数
        /// </summary>
        public bool IsAllowNegtive { get; set; }
    }
}
