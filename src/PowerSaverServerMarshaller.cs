/*
 * Converts a power-saver server reference to and from a single Int32 stub id on the IPC
 * connection. The IsServer test is the reverse of the client marshaller's. The server side
 * registers its local object as a stub and writes that stub's id. A client writes the id of the
 * proxy it holds, and decodes ids into proxies.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    public static class PowerSaverServerMarshaller
    {
        public static int SizeOf(IPowerSaverServer value)
        {
            // One Int32 id per reference, regardless of the value.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IPowerSaverServer powerSaverServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                // On the client the value must be a proxy; its StubId identifies the server-side
                // stub.
                IProxy p = powerSaverServer as IProxy;
                toSend.Write(p.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(powerSaverServer, typeof(IPowerSaverServer), (key, id, handler) => brokers.Ssm2i.MakePowerSaverServerStub(key, id, handler, brokers, powerSaverServer));
                toSend.Write(stub.Id);
            }
        }

        public static IPowerSaverServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPowerSaverServer ret = null;
            int stubId = data.ReadInt32();

            if (!ch.IsServer)
            {
                ret = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakePowerSaverServerProxy(id, handler, brokers)) as IPowerSaverServer;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                ret = brokers.Ssm2i.GetPowerSaverServerInstance(stub);
            }
            return ret;
        }
    }
}
