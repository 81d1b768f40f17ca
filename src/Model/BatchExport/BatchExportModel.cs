using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CallaRa.Import.Model.BatchExport
{
    /// <summary>
    /// State carried between the page requests of one export. NullValueHandling.Ignore drops only
    /// null references and empty nullables such as DecimalDigits. The int properties PageNo,
    /// PageSize, RowCount and ReportNumber are always written, even when they are 0.
    /// </summary>
    public class BatchExportModel
    {
        /// <summary>
        /// 每次获取的页数函数及参数
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "getPageParam")]
        public GetPageDataModel GetPageParam { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "pageNo")]
        public int PageNo { get; set; }

        /// <summary>
        /// 每页大小
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "pageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        [JsonIgnore]
        public int PageCount
        {
            get
            {
                // Ceiling division. With RowCount 101 and PageSize 20, 101 / 20 is 5 with
                // remainder 1, so there are 6 pages. With RowCount 0 there are 0 pages. PageSize
                // must be non-zero before PageCount or IsEnd is read, or a DivideByZeroException
                // is thrown.
                if (RowCount % PageSize > 0)  //不整除的时候
                    return RowCount / PageSize + 1;
                return RowCount / PageSize;
            }
        }

        /// <summary>
        /// 行总数
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "rowCount")]
        public int RowCount { get; set; }

        /// <summary>
        /// 临时文件路径
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "tempFilePath")]
        public string TempFilePath { get; set; }

        /// <summary>
        /// 分片文件路径
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "splitTempFilePath")]
        public List<string> SplitTempFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// 是否是第一次
        /// </summary>
        [JsonIgnore]
        public bool IsBegin
        {
            get
            {
                // The first round is detected by TempFilePath being empty, not by PageNo. Whatever
                // stores the temp file decides when this turns false.
                return string.IsNullOrEmpty(TempFilePath);
            }
        }
        /// <summary>
        /// 是否是最后一次
        /// </summary>
        [JsonIgnore]
        public bool IsEnd
        {
            get
            {
                // With 101 rows and 20 per page, this becomes true once PageNo reaches 6. When
                // RowCount is 0, PageCount is 0, so it is already true at PageNo 0.
                return PageNo >= PageCount;
            }
        }

        /// <summary>
        /// 报表名称
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "reportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// 报表编号
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "reportNumber")]
        public int ReportNumber { get; set; }

        /// <summary>
        /// 主表数据相关字段集
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "masterFields")]
        public List<object> MasterFields { get; set; }

        /// <summary>
        /// 明细表相关字段集
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "detailFields")]
        public List<DetailField> DetailFields { get; set; }

        /// <summary>
        /// 明细统计文本集
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "datailSumTexts")]
        public List<DatailSumText> DatailSumTexts { get; set; }

        /// <summary>
        /// Cookie相关
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "cookie")]
        public string Cookie { get; set; }

        /// <summary>
        /// 明细表数据的URL
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "detailDataUrl")]
        public string DetailDataUrl { get; set; }

        /// <summary>
        /// 明细表数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "detailData")]
        public DetailData DetailData { get; set; }

        /// <summary>
        /// 行号表达式
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "rowNoExpr")]
        public string RowNoExpr { get; set; }
    }

    /// <summary>
    /// 明细数据
    /// </summary>
    public class DetailField
    {
        /// <summary>
        /// 名称
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "caption")]
        public string Caption { get; set; }

        /// <summary>
        /// 数据字段
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "dataField")]
        public string DataField { get; set; }

        /// <summary>
        /// 尺寸
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "size")]
        public int Size { get; set; }

        /// <summary>
        /// 列宽大小
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "columnWidth")]
        public int ColumnWidth { get; set; }

        /// <summary>
        /// 标题部分文本对齐方式
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "headerAlign")]
        public string HeaderAlign { get; set; }

        /// <summary>
        /// 文本对齐方式
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "textAlign")]
        public string TextAlign { get; set; }

        /// <summary>
        /// 底部合计
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "footer")]
        public string Footer { get; set; }

        /// <summary>
        /// 替换文字
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "replaceText")]
        public string ReplaceText { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "groupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// 字段类型
        /// </summary>
        /// <remarks>
        /// Int			     = 'int';                //整数
        /// Float			= 'float';              //小数
        /// Currency		= 'currency';           //金额 保留两位小数点
        /// Bytes			= 'bytes';              //字节大小格式化
        /// Maxmin			= 'maxmin';             //最大最小 Math.round((value - old) / value * 100)
        /// UpDown			= 'updown';             //同降 value > old立即上升 尖括号 < value > old Math.round((value - old) / old * 100)
        /// TimeDuration	= 'timeduration';       //时间段 差值//返回耗时多久
        /// DateTime		= 'datetime';           //时间转字符串
        /// DateTime2		= 'datetime2';          //数值转带:的时间
        /// Percent		    = 'percent';            //以百分比的形式显示{value}%
        /// ItemData		= 'itemdata';           //项数据，数字转项数据文字
        /// Keep1		    = 'keep1';              //保留1位有效数字
        /// Keep2		    = 'keep2';              //保留2位有效数字
        /// KeepWith1		= 'keepwith1';          //将数字按小数点前第一位对齐(小数点前其它空白全部填充0) 如： 1200 -> 1.200  12000 -> 12.000 120000 -> 120.000
        /// KeepWith2		= 'keepwith2';          //将数字按小数点前第二位对齐(小数点前其它空白全部填充0) 如：  1200 -> 12.000  12000 -> 120.000 120000 -> 1200.000
        /// </remarks>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "columnType")]
        public string ColumnType { get; set; }


        /// <summary>
        /// 数据项数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "itemData")]
        public Dictionary<int, string> ItemData { get; set; }


        /// <summary>
        /// 使用小数精度 列的小数精度 正值时以列的为准 负值时以SystemConfig的为准
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "decimalDigits")]
        public int? DecimalDigits { get; set; }

        /// <summary>
        /// 使用小数精度范围 标记是否使用数量精度
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "decimalScale")]
        public int? DecimalScale { get; set; }
    }

    /// <summary>
    /// 导出统计的数据
    /// </summary>
    public class DatailSumText
    {
        /// <summary>
        /// 字段
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// 统计文字
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "sumText")]
        public string SumText { get; set; }
    }
}
