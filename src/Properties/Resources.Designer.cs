namespace CallaRa.Import.Properties
{
    /// <summary>
    /// 强类型资源类（Properties/Resources.resx）
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// 资源管理器
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("CallaRa.Import.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 设置面板背景
        /// </summary>
        internal static global::System.Drawing.Bitmap background
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("background"); }
        }
    }
}
