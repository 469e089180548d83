/*
 * Converts an IModulePowerServer reference to and from a 4-byte stub id so it can cross the IPC
 * connection. The client side writes the stub id of an existing proxy and turns incoming ids into
 * proxies. The server side registers the local instance as a stub and maps incoming ids back to
 * that instance.
 */
namespace Ixvera.IFace.Ssm2i
{
    using System.IO;
    using Ixvera.Proglibs.Ipc2;

    public static class ModulePowerServerMarshaller
    {
        public static int SizeOf(IModulePowerServer value)
        {
            // BinaryWriter.Write(int) emits four bytes, which is the stub id and the whole
            // payload.
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IModulePowerServer modulePowerServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                IProxy proxy = modulePowerServer as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // Reuses the stub already registered for this instance; otherwise the factory
                // builds a new one around it.
                IStub stub = ch.GetOrCreateStub(modulePowerServer, typeof(IModulePowerServer), (key, id, handler) => brokers.Ssm2i.MakeModulePowerServerStub(key, id, handler, brokers, modulePowerServer));
                toSend.Write(stub.Id);
            }
        }

        public static IModulePowerServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IModulePowerServer result = null;
            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                result = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Ssm2i.MakeModulePowerServerProxy(id, handler, brokers)) as IModulePowerServer;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                result = brokers.Ssm2i.GetModulePowerServerInstance(stub);
            }

            return result;
        }
    }
}
