using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    /// <summary>
    /// Converts ISystemModeServer references to a 4-byte stub id. The server owns the real object
    /// and the client holds the proxy.
    /// </summary>
    public static class SystemModeServerMarshaller
    {
        public static Int32 SizeOf(ISystemModeServer value)
        {
            return 4; // An integer used to find the stub on the other side.
        }

        /// <summary>
        /// The client must pass a proxy received on this connection, while the server registers the
        /// instance once and reuses its stub id.
        /// </summary>
        public static void Encode(BinaryWriter toSend, ISystemModeServer systemModeServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                // Client sends a proxy.
                var proxy = systemModeServer as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Server sends a stub.
                var stub = ch.GetOrCreateStub(systemModeServer, typeof(ISystemModeServer), (key, id, handler) => brokers.Ssm2i.MakeSystemModeServerStub(key, id, handler, brokers, systemModeServer));

                toSend.Write(stub.Id);

            }
        }
    
        /// <summary>
        /// The id must come from the opposite role. The client wraps it in a proxy and the server
        /// maps it to its own instance.
        /// </summary>
        public static ISystemModeServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ISystemModeServer ret = null;

            var stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                // Client got something from the server, and it will be a proxy
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakeSystemModeServerProxy(id, handler, brokers)) as ISystemModeServer;
            }
            else
            {
                // Server got something from the client, and it will be a stub
                var stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetSystemModeServerInstance(stub);
            }
            return ret;
        }

    }
}
