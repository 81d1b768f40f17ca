namespace CallaRa.Import.Model.Params
{
    /// <summary>
    /// 查询发件店铺相关的发件人信息
    /// </summary>
    public class EShopSenderInfoParam : ImportParam
    {

    }
}
