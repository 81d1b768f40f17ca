using CallaRa.Import.Model;
using StructureMap;
using System;

namespace CallaRa.Import.BLL
{
    /// <summary>
    /// 业务管理类
    /// </summary>
    public class BusinessManager
    {
        /// <summary>
        /// 按 [PluginFamily] 和 [Pluggable] 注册本程序集的插件（只执行一次）
        /// </summary>
        static BusinessManager()
        {
            ObjectFactory.Initialize(x => x.Scan(s => s.AssemblyContainingType<Interfaces.IBusiness>()));
        }

        /// <summary>
        /// 创建一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="importMethod"></param>
        /// <returns></returns>
        public static T CreateInstance<T>(Model.Enumeration.ApiName importMethod)
        {
            // None has no named registration and is rejected before the container is asked.
            if (importMethod == Model.Enumeration.ApiName.None)
                throw new Exception("未实现");
            try
            {
                // Implementations are registered under the enum member's name, e.g. ApiName.X is
                // looked up as "X".
                return ObjectFactory.GetNamedInstance<T>(importMethod.ToString());
            }
            catch
            {
                // Any container failure becomes the same "未实现" exception, and the original cause
                // is dropped.
                throw new Exception("未实现");
            }

        }
    }
}
