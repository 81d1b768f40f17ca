using System.Collections.Generic;

namespace CallaRa.Import.Model
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class ResultBase
    {
        /// <summary>
        /// 是否出错
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 出错的明细
        /// </summary>
        public List<object> Items { get; set; }
    }
}
