namespace CallaRa.Import.Model.Params
{
    /// <summary>
    /// 查询物流公司相关的发件人信息
    /// </summary>
    public class LogisticSenderInfoParam : ImportParam
    {

    }
}
