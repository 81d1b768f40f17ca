/*
 * Models the paged-data call: GetPageDataModel is the request, which BatchExportModel carries in
 * GetPageParam, and GetPageData is the reply. The reply wraps a PageItemList of column names,
 * sizes, types and rows, plus an itemCount. JsonProperty pins each member to a fixed camelCase
 * JSON name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CallaRa.Import.Model.BatchExport
{
  public  class GetPageDataModel
    {
        [JsonProperty("pagerId")]
        public string PagerId { get; set; }

        [JsonProperty("queryParams")]
        public Dictionary<string,object> QueryParams { get; set; }

        /// <summary>
        /// Orders and Filter are untyped, so Newtonsoft.Json writes whatever object is assigned, in
        /// that object's own shape.
        /// </summary>
        [JsonProperty("orders")]
        public object Orders { get; set; }

        [JsonProperty("filter")]
        public object Filter { get; set; }

        [JsonProperty("first")]
        public int First { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }
    }

    public class GetPageData
    {
        [JsonProperty("itemList")]
        public PageItemList ItemList { get; set; }

        [JsonProperty("itemCount")]
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// Rows deserialize as lists of object, so Newtonsoft.Json leaves each cell as a primitive or
    /// JToken rather than as a typed value.
    /// </summary>
    public class PageItemList
    {
        [JsonProperty("dataType")]
        public int DataType { get; set; }

        /// <summary>
        /// 列名称
        /// </summary>
        [JsonProperty("fields")]
        public List<string> Fields { get; set; }

        /// <summary>
        /// 应该是Json行数据
        /// </summary>
        [JsonProperty("rows")]
        public List<List<object>> Rows { get; set; }

        /// <summary>
        /// 列宽
        /// </summary>
        [JsonProperty("fieldSizes")]
        public List<int> FieldSizes { get; set; }

        /// <summary>
        /// 和rows相关
        /// </summary>
        [JsonProperty("fieldTypes")]
        public List<int> FieldTypes { get; set; }
    }

}
