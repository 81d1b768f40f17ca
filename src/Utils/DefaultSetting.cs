namespace CallaRa.Import.Utils
{
    /// <summary>
    /// 默认设置
    /// </summary>
    public static class DefaultSetting
    {
        /// <summary>
        /// 版本号（取程序集版本）
        /// </summary>
        public static string Version
        {
            get { return typeof(DefaultSetting).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// 后台服务所在的机器（本机）
        /// </summary>
        public static string Host = "127.0.0.1";
    }
}
