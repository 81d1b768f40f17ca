// 替身（stand-in）：ERP后台服务无法获得，这是它的小型替代，只为本地运行和测试。
using System;
using System.Threading;

namespace ErpStub
{
    /// <summary>
    /// mono ErpStub.exe 端口：在 127.0.0.1 的该端口上启动替身
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length == 0 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("用法：ErpStub.exe <端口>");
                return 1;
            }
            new ErpServer(port).Start();
            Console.WriteLine("ERP替身已启动：http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
