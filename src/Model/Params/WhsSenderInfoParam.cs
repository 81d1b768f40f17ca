namespace CallaRa.Import.Model.Params
{
    /// <summary>
    /// 查询仓库相关的发件人信息
    /// </summary>
    public class WhsSenderInfoParam : ImportParam
    {

    }
}
