using CallaRa.Import.Model;
using CallaRa.Import.Utils;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// DefaultBLL
    /// </summary>
    public abstract class DefaultBLL<TIn, TOut, TItem>:DefaultBLL<TIn,TOut>
        where TIn : CallaRa.Import.Model.ImportParam
        where TOut : CallaRa.Import.Model.ImportResult<TItem>
        where TItem : CallaRa.Import.Model.ImportItemResult
    {

    }
}
