namespace CallaRa.Import.Timer
{
    /// <summary>
    /// 处理内容
    /// </summary>
    public enum HandleType
    {
        /// <summary>
        /// 升级
        /// </summary>
        Upgrade
    }
}
