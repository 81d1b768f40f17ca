/*
 * Three sort orders; Default comes first, so it is the enum's zero value.
 */
namespace CallaRa.Import.Model.Enumeration
{
    /// <summary>
    /// 排序规则
    /// </summary>
    public enum SortType
    {
        Default,
        DisplayText,
        Rank
    }
}
