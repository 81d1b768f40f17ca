using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 网页传入的导入参数
    /// </summary>
    public class ImportParam
    {
        /// <summary>
        /// 公司（账套）
        /// </summary>
        public string ZT { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 会话标识
        /// </summary>
        public string LoginMark { get; set; }

        /// <summary>
        /// 网店
        /// </summary>
        public string EShop { get; set; }

        /// <summary>
        /// 数据文件路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 模板名称
        /// </summary>
        public string TplName { get; set; }

        /// <summary>
        /// 后台服务端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 自定义模板的字段对应
        /// </summary>
        public List<TplCfg> CustomCfg { get; set; }

        /// <summary>
        /// 模板文件中的列名
        /// </summary>
        public List<string> ListField { get; set; }
    }
}
