namespace CallaRa.Import.Model.Result
{
    /// <summary>
    /// 换货单导入数据
    /// </summary>
    public class ExchangeBillResult : ImportResult<ExchangeBillItemResult>
    {

    }
}
