/*
 * Converts an IShutdownClient reference to and from a 4-byte stub id on the wire. The client side
 * owns the real object and registers it as a stub, while the server side only holds proxies.
 * Encode and Decode therefore each branch on ch.IsServer, and the two branches must stay mirror
 * images of each other.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Common;

namespace Ixvera.IFace.Ssm2i
{
    public static class ShutdownClientMarshaller
    {
        /// <summary>
        /// Always 4, whatever the value, because only the int stub id is written.
        /// </summary>
        public static int SizeOf(IShutdownClient value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IShutdownClient shutdownClient, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // On the server the value is expected to be a proxy obtained from Decode, so its
            // existing stub id is sent back rather than a new stub being created.
            if(ch.IsServer)
            {
                IProxy proxyObj = shutdownClient as IProxy;
                toSend.Write((int)proxyObj.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(shutdownClient, typeof(IShutdownClient), delegate (object key, int id, ConnectionHandler handler) { return brokers.Ssm2i.MakeShutdownClientStub(key, id, handler, brokers, shutdownClient); });
                toSend.Write(stub.Id);
            }
        }

        public static IShutdownClient Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IShutdownClient shutdownClient = null;

            int stubId = data.ReadInt32();
            if(ch.IsServer)
            {
                shutdownClient = ch.GetOrCreateProxy(stubId, delegate
                    (int id, ConnectionHandler handler)
                    { return brokers.Ssm2i.MakeShutdownClientProxy(id, handler, brokers); }) as IShutdownClient;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                shutdownClient = brokers.Ssm2i.GetShutdownClientInstance(stub);
            }
            return shutdownClient;
        }
    }
}
