using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Ixvera.IFace.Ssm2i;
using Ixvera.Proglibs.Ipc2;
using Ssm;
using Xunit;

// The connector is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Ssm2i.Tests
{
    /// <summary>
    /// Server and module in one process over loopback, on a free port put into IPC2_PORT; the SSM
    /// stand-in prints into mLog.
    /// </summary>
    public abstract class SsmTest : IDisposable
    {
        protected readonly StringWriter mLog = new StringWriter();
        protected readonly SsmManager mSsm;

        protected SsmTest()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Environment.SetEnvironmentVariable("IPC2_PORT", ((IPEndPoint) probe.LocalEndpoint).Port.ToString());
            probe.Stop();
            mSsm = new SsmManager(mLog);
        }

        public void Dispose()
        {
            SsmManagerConnector.UnregisterServer();
        }

        protected ISsmManager Connect()
        {
            SsmManagerConnector.RegisterServer(mSsm);
            return SsmManagerConnector.Connect();
        }

        protected static void AssertLostConnection(Action call)
        {
            Exception e = Assert.Throws<InvalidOperationException>(call);
            Assert.Contains("connection was lost", e.Message);
        }

        /// <summary>
        /// A set of brokers with one broker of the test's own.
        /// </summary>
        protected class Brokers : IInterfaceBrokers
        {
            public Brokers(InterfaceBroker broker)
            {
                Ssm2i = broker;
            }

            public InterfaceBroker Ssm2i { get; }
        }
    }
}
