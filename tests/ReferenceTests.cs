/*
 * Tests reference counting across the connection. A proxy that is asked for twice is the same
 * object until all its references are released at once. After that, a new request yields a proxy
 * to another stub. A test broker keeps the server's settings stub, so the test can lower its count
 * too far and check the error.
 */
using Ixvera.IFace.Ssm2i;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Ssm2i.Tests
{
    public class ReferenceTests : SsmTest
    {
        [Fact]
        public void ProxyHandsBackAllItsReferencesInOneRelease()
        {
            ISsmManager manager = Connect();
            IProxy settings = (IProxy) manager.GetSettingsServer("Machine");
            // Both requests are expected to give the same proxy object.
            Assert.Same(settings, manager.GetSettingsServer("Machine"));

            settings.ReleaseReferences();

            IProxy again = (IProxy) manager.GetSettingsServer("Machine");
            // A new stub id shows that the release dropped the old stub.
            Assert.NotEqual(settings.StubId, again.StubId);
        }

        [Fact]
        public void StubCountBelowZeroAsserts()
        {
            RecordingBroker broker = new RecordingBroker();
            SsmManagerConnector.RegisterServerUsingBrokers(mSsm, new Brokers(broker));
            SsmManagerConnector.Connect().GetSettingsServer("Machine");

            // After a single hand-out, lowering the count by 2 is expected to take it below zero
            // and throw.
            System.Exception e = Assert.Throws<System.InvalidOperationException>(() => broker.SettingsStub.DecreaseReferenceCount(2));

            Assert.Contains("Negative reference count", e.Message);
        }

        /// <summary>
        /// Keeps the last settings stub that the server made.
        /// </summary>
        private class RecordingBroker : InterfaceBroker
        {
            public IStub SettingsStub { get; private set; }

            public override IStub MakeSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISettings instance)
            {
                // Keeps the stub the base broker built and returns it unchanged.
                SettingsStub = base.MakeSettingsStub(key, id, ch, brokers, instance);
                return SettingsStub;
            }
        }
    }
}
