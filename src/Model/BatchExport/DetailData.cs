/*
 * Carries a detail list and its count for JSON under the names itemCount and itemList; a null list
 * is left out when serialized.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CallaRa.Import.Model.BatchExport
{
    public class DetailData
    {
        /// <summary>
        /// 明细数据条数
        /// </summary>
        [JsonProperty(PropertyName = "itemCount", NullValueHandling = NullValueHandling.Ignore)]
        public int ItemCount { get; set; }

        /// <summary>
        /// 明细数据
        /// </summary>
        [JsonProperty(PropertyName = "itemList", NullValueHandling = NullValueHandling.Ignore)]
        public List<Dictionary<string, object>> ItemList { get; set; }
    }
}
