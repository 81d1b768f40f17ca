/*
 * Binds a TcpListener to loopback port 0, reads the port the system assigned, and stops the
 * listener. It then starts ErpServer on that port once for the whole ErpStub collection.
 */
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 在本进程内启动ERP替身（一个空闲端口），使用它的测试依次运行
    /// </summary>
    public class ErpStubFixture
    {
        public int Port { get; private set; }

        public ErpStubFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new ErpStub.ErpServer(Port).Start();
        }
    }

    [CollectionDefinition("ErpStub")]
    public class ErpStubCollection : ICollectionFixture<ErpStubFixture>
    {
    }
}
