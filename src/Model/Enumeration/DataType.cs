/*
 * Value kinds a field can be limited to; None comes first, so it is the zero default.
 */
namespace CallaRa.Import.Model.Enumeration
{
    /// <summary>
    /// 数据类型限制
    /// </summary>
    public enum DataType
    {
        None,
        String,
        Int,
        Long,
        DateTime,
        Decimal,
        Bool
    }
}
