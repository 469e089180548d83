using System;
using System.Net;
using Ixvera.IFace.Ssm2i;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Ssm2i.Tests
{
    public class ConnectionTests : SsmTest
    {
        [Fact]
        public void ModuleConnectsAndPartsAgain()
        {
            ISsmManager manager = Connect();
            // The manager's proxy is expected to carry stub id 0.
            Assert.Equal(0, ((IProxy) manager).StubId);
            manager.RegisterClient("Feeder");

            // Once disconnected, the old proxy must not work any more: a further call is expected
            // to fail with the lost-connection error.
            SsmManagerConnector.Disconnect(manager);
            AssertLostConnection(() => manager.RegisterClient("Feeder"));

            // With the server unregistered, a new Connect is expected to fail with a
            // SocketException.
            SsmManagerConnector.UnregisterServer();
            Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => SsmManagerConnector.Connect());
        }

        [Fact]
        public void ModuleConnectsByTheMachinesOwnName()
        {
            SsmManagerConnector.RegisterServer(mSsm, true);
            // Connects by the host name from Dns rather than through the parameterless Connect.
            ISsmManager manager = SsmManagerConnector.Connect(Dns.GetHostName());

            manager.RegisterClient("Feeder");

            Assert.Equal("Feeder", Assert.Single(mSsm.Sessions).Name);
        }

        [Fact]
        public void ClientRegistersAndUnregisters()
        {
            IServerSession session = Connect().RegisterClient("Stacker");
            Assert.Equal("Stacker", Assert.Single(mSsm.Sessions).Name);

            session.UnregisterClient();

            Assert.Empty(mSsm.Sessions);
            Assert.Contains("Stacker: UnregisterClient", mLog.ToString());
        }

        [Fact]
        public void ConnectFailsWhenTheServerAnswersAnotherVersion()
        {
            // Every manager stub of this server is an OtherVersionStub, so the client's connect
            // request gets "7.2.0" back; the client here is 7.2.1.
            SsmManagerConnector.RegisterServerUsingBrokers(mSsm, new Brokers(new OtherVersionBroker()));

            Exception e = Assert.Throws<InvalidOperationException>(() => SsmManagerConnector.Connect());

            Assert.Contains("Server version differs from client version (7.2.0 != 7.2.1)", e.Message);
        }

        [Fact]
        public void UnknownFunctionIdIsFatalAndTheCallerAssertsOnTheLostConnection()
        {
            // Only the server uses the odd broker; the client keeps the normal InterfaceBrokers,
            // so both sides disagree on what the session's stub is.
            SsmManagerConnector.RegisterServerUsingBrokers(mSsm, false, new Brokers(new OtherDefinitionBroker()));
            ISsmManager manager = SsmManagerConnector.ConnectUsingBrokers(new InterfaceBrokers());
            IServerSession session = manager.RegisterClient("Feeder");

            // The call goes to a settings stub on the server, and the test expects the
            // lost-connection error, not an answer.
            AssertLostConnection(() => session.RegisterSystemBehavior());
        }

        /// <summary>
        /// Serves the manager with a stub that answers CONNECT as a 7.2.0 server.
        /// </summary>
        private class OtherVersionBroker : InterfaceBroker
        {
            public override IStub MakeSsmManagerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISsmManager instance)
            {
                // The given manager instance is not used; the stub answers by itself.
                return new OtherVersionStub(key, id);
            }
        }

        private class OtherVersionStub : IStub
        {
            public OtherVersionStub(object key, int id)
            {
                Key = key;
                Id = id;
            }

            public int Id { get; }

            public object Key { get; }

            /// <summary>
            /// Ignores the request's content and always answers with its own Id followed by the
            /// version string "7.2.0".
            /// </summary>
            public ByteStream Receive(ByteStream data, ConnectionHandler ch)
            {
                // Four bytes for the encoded Id plus the marshalled size of the version string.
                ByteStream result = ch.Allocate(4 + StringMarshaller.SizeOf("7.2.0"));
                IntMarshaller.Encode(result.Writer, Id, ch);
                StringMarshaller.Encode(result.Writer, "7.2.0", ch);
                return result;
            }

            /// <summary>
            /// No count is kept here: increasing does nothing.
            /// </summary>
            public void IncreaseReferenceCount()
            {
            }

            public int DecreaseReferenceCount(int amount)
            {
                // Decreasing, by any amount, always reports 1.
                return 1;
            }
        }

        /// <summary>
        /// A server built from another interface definition: a settings stub gets the session's
        /// calls.
        /// </summary>
        private class OtherDefinitionBroker : InterfaceBroker
        {
            public override IStub MakeServerSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
            {
                // The session instance is dropped and a settings stub with a null instance takes
                // its place under the same key and id.
                return MakeSettingsStub(key, id, ch, brokers, null);
            }
        }
    }
}
