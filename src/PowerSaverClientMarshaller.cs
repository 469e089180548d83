/*
 * Converts a power-saver client reference to and from a single Int32 stub id on the IPC
 * connection. On the non-server side, the local object is registered as a stub (or an existing one
 * is reused), and that stub's id is written. The server side writes the id of the proxy it holds,
 * and turns incoming ids back into proxies.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class PowerSaverClientMarshaller
    {
        public static int SizeOf(IPowerSaverClient value)
        {
            // Every reference travels as one Int32 id, so the size is 4 whatever the value.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IPowerSaverClient powerSaverClient, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // On this side the value must be a proxy; its StubId names the object on the other
                // end.
                IProxy p = powerSaverClient as IProxy;
                toSend.Write(p.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(powerSaverClient, typeof(IPowerSaverClient), (key, id, handler) => brokers.Ssm2i.MakePowerSaverClientStub(key, id, handler, brokers, powerSaverClient));
                toSend.Write(stub.Id);
            }
        }

        public static IPowerSaverClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPowerSaverClient ret = null;
            int stubId = data.ReadInt32();

            if (ch.IsServer)
            {
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakePowerSaverClientProxy(id, handler, brokers)) as IPowerSaverClient;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetPowerSaverClientInstance(stub);
            }
            return ret;
        }
    }
}
