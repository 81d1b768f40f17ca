using CallaRa.Import.Entity;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 导入换货单结果
    /// </summary>
    public class ExchangeBillItemResult : ImportItemResult
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        [Required()]
        [MaxLength(50)]
        [Display(Name = "订单编号")]
        public string BillCode { get; set; }

        /// <summary>
        /// 网店售后单号
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "网店售后单号")]
        public string RefundID { get; set; }

        /// <summary>
        /// 售后原因
        /// </summary>
        [Required()]
        [MaxLength(50)]
        [Display(Name = "售后原因")]
        public string Reason { get; set; }

        /// <summary>
        /// 往来单位编号
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "往来单位编号")]
        public string BTypeCode { get; set; }

        /// <summary>
        /// 业务员编号
        /// </summary>
        [Required()]
        [MaxLength(20)]
        [Display(Name = "业务员编号")]
        public string ElyCode { get; set; }

        /// <summary>
        /// 退货仓库编号
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "退货仓库编号")]
        public string WhsCode { get; set; }

        /// <summary>
        /// 退货物流公司编号
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "退货物流公司编号")]
        public string LogistCode { get; set; }

        /// <summary>
        /// 退货物流单号
        /// </summary>
        [MaxLength(100)]
        [Display(Name = "退货物流单号")]
        public string LogistBillCode { get; set; }

        /// <summary>
        /// 网店商品名称
        /// </summary>
        [MaxLength(200)]
        [Display(Name = "网店商品名称")]
        public string EShopGoodsName { get; set; }

        /// <summary>
        /// 网店商品规格
        /// </summary>
        [MaxLength(150)]
        [Display(Name = "网店商品规格")]
        public string EShopSKUName { get; set; }

        /// <summary>
        /// 商家编码
        /// </summary>
        [MaxLength(50)]
        [Display(Name = "商家编码")]
        public string MCCode { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal Qty { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// 物流费
        /// </summary>
        public decimal FreightTotal { get; set; }

        /// <summary>
        /// 补寄数量
        /// </summary>
        public decimal SendQty { get; set; }

        /// <summary>
        /// 补寄金额
        /// </summary>
        public decimal SendAmount { get; set; }

        /// <summary>
        /// 买家实际运费
        /// </summary>
        public decimal BuyFreight { get; set; }

        /// <summary>
        /// 优惠
        /// </summary>
        public decimal Privilege { get; set; }

    }
}
