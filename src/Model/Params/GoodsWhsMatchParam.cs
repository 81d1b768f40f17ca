namespace CallaRa.Import.Model.Params
{
    /// <summary>
    /// 导入商品仓库分配情况参数
    /// </summary>
    public class GoodsWhsMatchParam : ImportParam
    {

    }
}
