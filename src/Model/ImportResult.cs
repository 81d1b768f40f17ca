using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 发送给接口的一批数据
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string ZT { get; set; }

        /// <summary>
        /// 网店
        /// </summary>
        public string EShop { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// 会话标识
        /// </summary>
        public string LoginMark { get; set; }
    }

    /// <summary>
    /// 带明细的一批数据
    /// </summary>
    public class ImportResult<TItem> : ImportResult
    {
        /// <summary>
        /// 明细
        /// </summary>
        public List<TItem> Items { get; set; }
    }
}
