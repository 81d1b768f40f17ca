/*
 * Base for import handlers that read a JSON parameter, check its required fields, and convert
 * sheet data into typed results through the subclass. GetParam fills Param and ApiParam only once
 * every check passes. The untyped ConvertTo adapts a list of ImportResult to the subclass's typed
 * ConvertTo and back. TableCfg caches the result of the subclass's GetConfig.
 */
using CallaRa.Import.BLL.Interfaces;
using CallaRa.Import.Model;
using CallaRa.Import.Model.Enumeration;
using CallaRa.Import.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// DefaultBLL
    /// </summary>
    public abstract class DefaultBLL<TIn, TOut, TItem>:DefaultBLL<TIn,TOut>
        where TIn : CallaRa.Import.Model.ImportParam
        where TOut : CallaRa.Import.Model.ImportResult<TItem>
        where TItem : CallaRa.Import.Model.ImportItemResult
    {

    }

    public abstract class DefaultBLL<TIn, TOut> : IBusiness
        where TIn : ImportParam
        where TOut : ImportResult
    {
        /// <summary>
        /// Static in a generic class, so one cache exists per closed DefaultBLL&lt;TIn, TOut&gt;;
        /// subclasses with the same TIn and TOut share whichever config was loaded first.
        /// </summary>
        static TableCfg tplCfg;
        public abstract ApiName ApiName { get; }
        public TableCfg TableCfg
        {
            get
            {
                // Built on first access only; later reads return the cached config without calling
                // GetConfig again.
                if (tplCfg == null)
                {
                    tplCfg = GetConfig();
                }
                return tplCfg;
            }
        }
        public ImportParam ApiParam { get; set; }
        protected TIn Param { get; set; }
        protected const int maxPostBillCount = 500;
        public DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<ImportResult> apiData)
        {
            // Casts each item to TOut, so an element of another type throws InvalidCastException;
            // a null list stays null in both directions.
            List<TOut> items = apiData == null ? null : apiData.Select(x => (TOut)x).ToList();
            DataTable res = ConvertTo(tmpXlsDt, ref errMsg, ref items);
            apiData = items == null ? null : items.Select(x => (ImportResult)x).ToList();
            return res;
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ImportParam GetParam(string param)
        {
            try
            {
                // This local shadows the Param property, which is assigned only after every check
                // below passes.
                TIn Param = JsonConvert.DeserializeObject<TIn>(param);
                // DeserializeObject returns null for input such as the JSON literal null, so a
                // default instance is created and still has to pass the same required checks.
                if (Param == null)
                {
                    Param = Activator.CreateInstance<TIn>();
                }
                ImportUtils.CheckMustParam(Param.User, "操作员");
                ImportUtils.CheckMustParam(Param.LoginMark, "会话");
                ImportUtils.CheckMustParam(Param.ZT, "公司");
                ImportUtils.CheckFile(Param.Path);
                this.Param = Param;
                this.ApiParam = Param;
                return Param;
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and shown in a dialog, and null is returned;
                // Param and ApiParam keep their previous values.
                LogUtils.WriteLog(ex, ex.ToString());
                MessageBox.Show(string.Format("初始化参数失败:{0}，请重试！", ex.Message), "管家婆全渠道服务工具", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
        }
        /// <summary>
        /// 转换数据
        /// </summary>
        /// <param name="tmpXlsDt">转换前数据</param>
        /// <param name="errMsg">错误信息</param>
        /// <param name="apiData">返回转换后数据</param>
        public abstract DataTable ConvertTo(DataTable tmpXlsDt, ref string errMsg, ref List<TOut> apiData);
        /// <summary>
        /// 获取处理结果 只负责添加相关列
        /// </summary>
        /// <param name="tmpXlsForceDt"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public abstract DataTable GetResult(DataTable tmpXlsForceDt, ResultBase result);
        public abstract TableCfg GetConfig();
    }
}
