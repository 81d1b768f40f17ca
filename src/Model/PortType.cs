namespace CallaRa.Import.Model
{
    /// <summary>
    /// 端口类型
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// TCP is the zero value, so an unset PortType reads as TCP.
        /// </summary>
        TCP,
        UDP
    }
}
