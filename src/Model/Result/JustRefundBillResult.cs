/*
 * Defines the import result for just-refund (仅退单) rows: JustRefundBillResult is ImportResult
 * closed over JustRefundBillItemResult. Each item carries the order code, after-sale number,
 * reason, counterparty and salesperson codes, shop goods name, SKU and merchant code, plus amount
 * and freight. Required and MaxLength come from the CallaRa.Import.Entity namespace. Display is
 * aliased to the DataAnnotations attribute, so its Name gives each column's Chinese caption.
 */
using CallaRa.Import.Entity;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// Declares no members of its own; the generic argument alone fixes which item type the result
    /// holds.
    /// </summary>
    public class JustRefundBillResult : ImportResult<JustRefundBillItemResult>
    {

    }

    /// <summary>
    /// 导入仅退单结果
    /// </summary>
    public class JustRefundBillItemResult : ImportItemResult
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
        /// 商品金额
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 物流费
        /// </summary>
        public decimal FreightTotal { get; set; }

    }
}
