/*
 * Converts an IShutdownServer reference to and from a 4-byte stub id, with the roles reversed from
 * the client marshallers. Here the server owns the real object and registers a stub, while the
 * client holds proxies. Encode and Decode branch on !ch.IsServer and must stay mirror images of
 * each other.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Common;

namespace Ixvera.IFace.Ssm2i
{
    public static class ShutdownServerMarshaller
    {
        public static int SizeOf(IShutdownServer value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, IShutdownServer shutdownServer, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // On the client the value is expected to be a proxy returned by Decode, and its stub
            // id is sent back unchanged.
            if(!ch.IsServer)
            {
                IProxy proxyObj = shutdownServer as IProxy;
                toSend.Write((int)proxyObj.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(shutdownServer, typeof(IShutdownServer), delegate (object key, int id, ConnectionHandler handler) { return brokers.Ssm2i.MakeShutdownServerStub(key, id, handler, brokers, shutdownServer); });
                toSend.Write(stub.Id);
            }
        }

        public static IShutdownServer Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IShutdownServer shutdownServer = null;

            int stubId = data.ReadInt32();
            if(!ch.IsServer)
            {
                shutdownServer = ch.GetOrCreateProxy(stubId, delegate
                    (int id, ConnectionHandler handler)
                    { return brokers.Ssm2i.MakeShutdownServerProxy(id, handler, brokers); }) as IShutdownServer;
            }
            else
            {
                // On the server the id names a stub that this side created in Encode, and the
                // broker returns the object that stub wraps.
                IStub stub = ch.GetStub(stubId);
                shutdownServer = brokers.Ssm2i.GetShutdownServerInstance(stub);
            }
            return shutdownServer;
        }
    }
}
