namespace CallaRa.Import.Model.Enumeration
{
    /// <summary>
    /// Members with an empty second EnumDescription argument are local actions with no
    /// QqdImportMethod counterpart. The rest carry that member's exact name, which often differs
    /// from the ApiName member name (ImportStoreRelation carries ERP_ConverSetRelation_Import).
    /// Ordinals also differ between the two enums, so an integer cast from one to the other gives
    /// the wrong member; pair them through the description string.
    /// </summary>
    public enum ApiName
    {

        /// <summary>
        /// 默认
        /// </summary>
        None,

        /// <summary>
        /// 获取版本号
        /// </summary>
        [EnumDescription("获取版本号", "")]
        GetVersion,

        /// <summary>
        /// 加载自定义模板
        /// </summary>
        [EnumDescription("加载自定义模板", "")]
        LoadTpl,

        /// <summary>
        /// 选择文件
        /// </summary>
        [EnumDescription("选择文件", "")]
        SelectFile,

        /// <summary>
        /// 下载自定义模板
        /// </summary>
        [EnumDescription("下载自定义模板", "")]
        DownTpl,

        /// <summary>
        /// 快速导入入口
        /// </summary>
        [EnumDescription("导入订单", "ERP_Order_Import")]
        ImportFile,

        /// <summary>
        /// 导入物流信息
        /// </summary>
        [EnumDescription("导入物流信息", "ERP_Logistics_Import")]
        ImportLogistics,

        /// <summary>
        /// 订单商品匹配验证入口
        /// </summary>
        [EnumDescription("导入对应关系", "ERP_Relation_Import")]
        ImportRelation,

        /// <summary>
        /// 订单商品【转换关系】导入
        /// </summary>
        [EnumDescription("导入订单商品转换关系设置", "ERP_ConverSetRelation_Import")]
        ImportStoreRelation,

        /// <summary>
        /// 导入商品信息
        /// </summary>
        [EnumDescription("导入商品信息", "ERP_Goods_Import")]
        importGoods,

        /// <summary>
        /// 导入商品套餐信息
        /// </summary>
        [EnumDescription("导入套餐", "ERP_Suite_Import")]
        importSuite,

        /// <summary>
        /// 导入物流费用
        /// </summary>
        [EnumDescription("导入物流费用", "ERP_LogisticCost_Import")]
        importLogisticCost,

        /// <summary>
        /// 导入门店信息
        /// </summary>
        [EnumDescription("导入门店", "ERP_Store_Import")]
        ImportStore,

        /// <summary>
        /// 禁发区域信息
        /// </summary>
        [EnumDescription("禁发区域导入", "ERP_ForbidSendArea_Import")]
        ForbidSendAreaImport,

        /// <summary>
        /// An export, not an import, so its second argument is empty like the other local actions.
        /// It splits the import members, so it shifts every later ordinal.
        /// </summary>
        [EnumDescription("导出大量数据", "")]
        BatchExport,

        /// <summary>
        /// 导入网店商品信息
        /// </summary>
        [EnumDescription("导入网店商品", "OMS_EShopGoods_Import")]
        ImportEShopGoods,

        /// <summary>
        /// 网店关联寄件人信息
        /// </summary>
        [EnumDescription("网店关联寄件人信息导入", "EShopSenderInfo_Import")]
        EShopSenderInfo,

        /// <summary>
        /// 仓库关联寄件人信息
        /// </summary>
        [EnumDescription("仓库关联寄件人信息导入", "WhsSenderInfo_Import")]
        WhsSenderInfo,

        /// <summary>
        /// 物流公司关联寄件人信息
        /// </summary>
        [EnumDescription("物流公司关联寄件人信息导入", "LogisticSenderInfo_Import")]
        LogisticSenderInfo,

        /// <summary>
        /// 退款单导入
        /// </summary>
        [EnumDescription("退款单导入", "JustRefund_Import")]
        JustRefundImport,

        /// <summary>
        /// 退款退货单导入
        /// </summary>
        [EnumDescription("退款退货单导入", "RefundAndGoods_Import")]
        RefundAndGoodsImport,

        /// <summary>
        /// 换货单导入
        /// </summary>
        [EnumDescription("换货单导入", "Exchange_Import")]
        ExchangeImport,

        /// <summary>
        /// 商品匹配仓库设置导入
        /// </summary>
        [EnumDescription("商品信息匹配仓库设置导入", "GoodsWhsMatch_Import")]
        GoodsWhsMatchImport,

    }
}
