/*
 * Turns an ISystemModeClient into a 4-byte stub id on the wire and back. The server side sends and
 * receives proxies for objects living on the client, while the client side registers its own
 * objects as stubs. Both methods therefore branch on ch.IsServer in matching ways.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Common;

namespace Ixvera.IFace.Ssm2i
{
    public static class SystemModeClientMarshaller
    {
        public static int SizeOf(ISystemModeClient value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, ISystemModeClient systemModeClient, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if(ch.IsServer)
            {
                IProxy proxyObj = systemModeClient as IProxy;
                toSend.Write((int)proxyObj.StubId);
            }
            else
            {
                // The delegate builds a stub wrapping this object when the connection needs a new
                // one, and that stub's id is what goes on the wire.
                IStub stub = ch.GetOrCreateStub(systemModeClient, typeof(ISystemModeClient), delegate (object key, int id, ConnectionHandler handler) { return brokers.Ssm2i.MakeSystemModeClientStub(key, id, handler, brokers, systemModeClient); });
                toSend.Write(stub.Id);
            }
        }

        public static ISystemModeClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ISystemModeClient systemModeClient = null;

            int stubId = data.ReadInt32();
            if(ch.IsServer)
            {
                systemModeClient = ch.GetOrCreateProxy(stubId, delegate
                    (int id, ConnectionHandler handler)
                    { return brokers.Ssm2i.MakeSystemModeClientProxy(id, handler, brokers); }) as ISystemModeClient;
            }
            else
            {
                // On the client the id refers back to a stub created here by Encode, and the
                // broker returns the object it wraps.
                IStub stub = ch.GetStub(stubId);
                systemModeClient = brokers.Ssm2i.GetSystemModeClientInstance(stub);
            }
            return systemModeClient;
        }
    }
}
