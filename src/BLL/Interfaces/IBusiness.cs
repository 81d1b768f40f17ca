using System.Collections.Generic;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using System.Data;
using StructureMap;

namespace CallaRa.Import.BLL.Interfaces
{
    /// <summary>
    /// 业务逻辑层接口
    /// </summary>
    [PluginFamily]
    public interface IBusiness
    {
        /// <summary>
        /// Read-only; identifies the import this implementation performs. For import members, the
        /// second EnumDescription argument equals a QqdImportMethod member name, and that string is
        /// the only link between the two enums.
        /// </summary>
        ApiName ApiName { get;}
        /// <summary>
        /// ApiParam
        /// </summary>
        ImportParam ApiParam { get; set; }
        /// <summary>
        /// TableCfg
        /// </summary>
        TableCfg TableCfg { get;}
        /// <summary>
        /// 转化
        /// </summary>
        /// <param name="tmpXlsDt"></param>
        /// <returns></returns>
        DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<ImportResult> apiData);
        /// <summary>
        /// 获取配置
        /// </summary>
        /// <returns></returns>
        TableCfg GetConfig();

        /// <summary>
        /// 获取结果
        /// </summary>
        /// <param name="result"></param>
        DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result);

        /// <summary>
        /// 解析参数
        /// </summary>
        ImportParam GetParam(string param);
    }
}
