/*
 * Converts a system-behavior server reference to and from a single Int32 stub id on the IPC
 * connection. The server side registers its local object as a stub, reusing one if present, and
 * writes the stub's id. A client writes the StubId of the proxy it holds, and turns incoming ids
 * into proxies with GetOrCreateProxy.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class SystemBehaviorServerMarshaller
    {
        public static int SizeOf(ISystemBehaviorServer value)
        {
            // Each reference is one Int32 id, so the size is always 4.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ISystemBehaviorServer systemBehaviorServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                // On the client the value must be a proxy, whose StubId names the stub on the
                // server.
                IProxy p = systemBehaviorServer as IProxy;
                toSend.Write(p.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(systemBehaviorServer, typeof(ISystemBehaviorServer), (key, id, handler) => brokers.Ssm2i.MakeSystemBehaviorServerStub(key, id, handler, brokers, systemBehaviorServer));
                toSend.Write(stub.Id);
            }
        }

        public static ISystemBehaviorServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ISystemBehaviorServer ret = null;
            int stubId = data.ReadInt32();

            if (!ch.IsServer)
            {
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakeSystemBehaviorServerProxy(id, handler, brokers)) as ISystemBehaviorServer;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                // The stub is looked up by id, and the broker returns the object it wraps.
                ret = brokers.Ssm2i.GetSystemBehaviorServerInstance(stub);
            }
            return ret;
        }
    }
}
