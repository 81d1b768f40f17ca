namespace CallaRa.Import.Model.Enumeration
{
    /// <summary>
    /// Member names must stay spelled and cased exactly like the second EnumDescription arguments
    /// in ApiName, because that string is how the pairs match. Order differs from ApiName:
    /// ERP_ConverSetRelation_Import follows ERP_Store_Import here, but its ApiName partner follows
    /// ImportRelation, so ordinals never line up.
    /// </summary>
    public enum QqdImportMethod
    {
        /// <summary>
        /// 默认
        /// </summary>
        None,
        /// <summary>
        /// 导入订单
        /// </summary>
        ERP_Order_Import,
        /// <summary>
        /// 导入订单物流信息
        /// </summary>
        ERP_Logistics_Import,
        /// <summary>
        /// 订单商品匹配验证入口
        /// </summary>
        ERP_Relation_Import,
        /// <summary>
        /// 商品信息导入
        /// </summary>
        ERP_Goods_Import,
        /// <summary>
        /// 商品区域套餐配置导入
        /// </summary>
        ERP_Suite_Import,
        /// <summary>
        /// 物流费用套餐备案导入
        /// </summary>
        ERP_LogisticCost_Import,
        /// <summary>
        /// 门店信息导入
        /// </summary>
        ERP_Store_Import,
        /// <summary>
        /// 订单商品【转换关系】导入
        /// </summary>
        ERP_ConverSetRelation_Import,

        /// <summary>
        /// 禁发区域信息
        /// </summary>
        ERP_ForbidSendArea_Import,
        /// <summary>
        /// 网店商品导入
        /// </summary>
        OMS_EShopGoods_Import,

        /// <summary>
        /// 网店关联寄件人信息
        /// </summary>
        EShopSenderInfo_Import,

        /// <summary>
        /// 仓库关联寄件人信息
        /// </summary>
        WhsSenderInfo_Import,

        /// <summary>
        /// 物流公司关联寄件人信息
        /// </summary>
        LogisticSenderInfo_Import,

        /// <summary>
        /// 退款单导入
        /// </summary>
        JustRefund_Import,

        /// <summary>
        /// 退款退货单导入
        /// </summary>
        RefundAndGoods_Import,

        /// <summary>
        /// 换货单导入
        /// </summary>
        Exchange_Import,

        /// <summary>
        /// 商品匹配仓库信息匹配
        /// </summary>
        GoodsWhsMatch_Import

    }
}
