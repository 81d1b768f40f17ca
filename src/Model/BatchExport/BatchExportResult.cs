using System.Collections.Generic;

namespace CallaRa.Import.Model.BatchExport
{
    /// <summary>
    /// Export result that carries the temporary Excel path, paging values and, once the output is
    /// split into packages, the path of each part.
    /// </summary>
    public class BatchExportResult : ResultData
    {
        /// <summary>
        /// 临时excel文件路径
        /// </summary>
        public string TempFilePath { get; set; }

        /// <summary>
        /// 当前分页（默认1）
        /// </summary>
        public int PageNo { get; set; }

        /// <summary>
        /// 调用接口时上传的PageSize值
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 分包后的临时excel文件路径集合
        /// </summary>
        public List<string> SplitTempFilePath { get; set; }
    }
}
