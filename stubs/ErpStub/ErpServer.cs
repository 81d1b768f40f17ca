// 替身（stand-in）：ERP后台服务无法获得，这是它的小型替代。它按 ImportUtils.DoPost 和
// ImportUtils.Post 的协议应答，运行期间把各导入提交的数据保存在内存中，并据此判断每一行的结果。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ErpStub
{
    /// <summary>
    /// http://127.0.0.1:{端口}/{方法}?isForce=0|1 接收导入；/PageData 按 first/count 分页返回已导入的订单
    /// </summary>
    public class ErpServer
    {
        /// <summary>
        /// 分批导入的方法及其每批行数（与各导入一致）
        /// </summary>
        private static readonly Dictionary<string, int> batchSizes = new Dictionary<string, int>
        {
            { "ERP_Relation_Import", 5000 },
            { "ERP_Goods_Import", 500 },
            { "ERP_Suite_Import", 5000 },
            { "ERP_LogisticCost_Import", 500 },
            { "ERP_Store_Import", 500 },
            { "ERP_ConverSetRelation_Import", 5000 },
            { "OMS_EShopGoods_Import", 500 }
        };

        /// <summary>
        /// 按明细（Items）导入的方法
        /// </summary>
        private static readonly HashSet<string> itemMethods = new HashSet<string>
        {
            "ERP_ForbidSendArea_Import", "EShopSenderInfo_Import", "WhsSenderInfo_Import", "LogisticSenderInfo_Import",
            "JustRefund_Import", "RefundAndGoods_Import", "Exchange_Import", "GoodsWhsMatch_Import"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly object lockObj = new object();

        /// <summary>
        /// 已导入的订单（按导入顺序）及按网店订单编号的索引
        /// </summary>
        private readonly List<JObject> orders = new List<JObject>();
        private readonly Dictionary<string, JObject> ordersByCode = new Dictionary<string, JObject>();

        /// <summary>
        /// 各方法已导入的行
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> storedRows = new Dictionary<string, HashSet<string>>();

        public ErpServer(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(x => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                lock (lockObj)
                {
                    reply = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.QueryString["isForce"] == "1",
                        context.Request.Headers["Cookie"], body);
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                reply = ex.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string Answer(string method, bool isForce, string cookie, string body)
        {
            var data = JObject.Parse(body);
            if (method == "PageData")
            {
                return string.IsNullOrEmpty(cookie) ? string.Empty : PageData(data);
            }
            if (method == "ERP_Order_Import")
            {
                return ImportOrders(data, isForce);
            }
            if (method == "ERP_Logistics_Import")
            {
                return ImportLogistics(data);
            }
            if (batchSizes.ContainsKey(method))
            {
                return ImportRows(method, data);
            }
            if (itemMethods.Contains(method))
            {
                return ImportItems(method, data);
            }
            throw new Exception("未知的方法：" + method);
        }

        /// <summary>
        /// 订单：编号已存在的失败；省或市为空的失败，强制导入时除外
        /// </summary>
        private string ImportOrders(JObject data, bool isForce)
        {
            var failed = new JArray();
            foreach (var order in Rows(data, "Orders"))
            {
                string code = Text(order, "eshopbillcode");
                string error = ordersByCode.ContainsKey(code) ? "订单已存在"
                    : !isForce && (Text(order, "province") == string.Empty || Text(order, "city") == string.Empty) ? "地址信息异常" : null;
                if (error == null)
                {
                    ordersByCode[code] = order;
                    orders.Add(order);
                }
                else
                {
                    failed.Add(new JObject { ["EShopBillCode"] = code, ["Seq"] = order["seq"], ["ErrorMsg"] = error });
                }
            }
            return Reply(failed, "Orders");
        }

        /// <summary>
        /// 物流信息：订单不存在的失败，其余记在订单上
        /// </summary>
        private string ImportLogistics(JObject data)
        {
            var failed = new JArray();
            foreach (var row in Rows(data, "Orders"))
            {
                string code = Text(row, "eshopbillcode");
                JObject order;
                if (ordersByCode.TryGetValue(code, out order))
                {
                    order["logistbtype"] = row["logistbtype"];
                    order["logistbillcode"] = row["logistbillcode"];
                }
                else
                {
                    failed.Add(new JObject { ["EShopBillCode"] = code, ["Seq"] = row["seq"], ["ErrorMsg"] = "订单不存在" });
                }
            }
            return Reply(failed, "Orders");
        }

        /// <summary>
        /// 分批导入的行：与已导入的行相同的失败，Seq = 批次序号 × 每批行数 + 行在本批中的位置
        /// </summary>
        private string ImportRows(string method, JObject data)
        {
            var failed = new JArray();
            int start = ((int?)data["SepIndex"] ?? 0) * batchSizes[method];
            var rows = Rows(data, "Orders").ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                if (!Stored(method).Add(Key(rows[i])))
                {
                    failed.Add(new JObject { ["Seq"] = start + i, ["ErrorMsg"] = "数据已存在" });
                }
            }
            return Reply(failed, "Orders");
        }

        /// <summary>
        /// 按明细导入：与已导入的明细相同的失败
        /// </summary>
        private string ImportItems(string method, JObject data)
        {
            var failed = new JArray();
            foreach (var item in Rows(data, "Items"))
            {
                if (!Stored(method).Add(Key(item)))
                {
                    failed.Add(new JObject { ["Seq"] = item["Seq"], ["Message"] = "数据已存在" });
                }
            }
            return Reply(failed, "Items");
        }

        /// <summary>
        /// 批量导出的分页数据：已导入订单的简单字段
        /// </summary>
        private string PageData(JObject query)
        {
            int first = (int?)query["first"] ?? 0;
            int count = (int?)query["count"] ?? orders.Count;
            var fields = orders.SelectMany(o => o.Properties()).Where(p => p.Value is JValue).Select(p => p.Name).Distinct().ToList();
            var rows = orders.Skip(first).Take(count).Select(o => new JArray(fields.Select(f => o[f] as JValue ?? JValue.CreateNull())));
            return new JObject
            {
                ["itemCount"] = orders.Count,
                ["itemList"] = new JObject { ["fields"] = new JArray(fields), ["rows"] = new JArray(rows) }
            }.ToString(Formatting.None);
        }

        private static string Reply(JArray failed, string listName)
        {
            return new JObject
            {
                ["IsError"] = failed.Count > 0,
                ["Message"] = failed.Count > 0 ? string.Format("{0}行导入失败", failed.Count) : null,
                [listName] = failed
            }.ToString(Formatting.None);
        }

        private static IEnumerable<JObject> Rows(JObject data, string name)
        {
            return (data[name] as JArray ?? new JArray()).OfType<JObject>();
        }

        private static string Text(JObject row, string name)
        {
            return ((string)row[name] ?? string.Empty).Trim();
        }

        private HashSet<string> Stored(string method)
        {
            HashSet<string> set;
            if (!storedRows.TryGetValue(method, out set))
            {
                storedRows[method] = set = new HashSet<string>();
            }
            return set;
        }

        /// <summary>
        /// 行的内容（不含行序号和消息），用于判断是否相同
        /// </summary>
        private static string Key(JObject row)
        {
            var skip = new[] { "seq", "message" };
            return new JObject(row.Properties().Where(p => !skip.Contains(p.Name.ToLower())).OrderBy(p => p.Name, StringComparer.Ordinal)).ToString(Formatting.None);
        }
    }
}
