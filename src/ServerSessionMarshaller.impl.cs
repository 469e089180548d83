/*
 * Sends an IServerSession across the connection as a 4-byte id and rebuilds it on the other side.
 * On a client the object must already be a proxy, and its stub id is written. On a server a stub
 * is fetched or created for the local session and its id is written. Decoding mirrors this:
 * clients get a proxy, and servers look up the stub's instance.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	public static class ServerSessionMarshaller
	{
		public static int SizeOf(IServerSession value)
		{
			return 4; // An object is passed over as its id.
		}

		public static void Encode(BinaryWriter toSend, IServerSession serverSession, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			if (!ch.IsServer)
			{
				IProxy p = serverSession as IProxy;
				toSend.Write(p.StubId);
				return;
			}
			IStub s = ch.GetOrCreateStub(serverSession, typeof(IServerSession), delegate(object key, int id, ConnectionHandler handler)
				{ return brokers.Ssm2i.MakeServerSessionStub(key, id, handler, brokers, serverSession); } );
			toSend.Write(s.Id);
		}

		public static IServerSession Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			IServerSession obj = null;
			int stubId = data.ReadInt32();
			if (!ch.IsServer)
			{
				obj = ch.GetOrCreateProxy(stubId, (int id, ConnectionHandler handler) =>
					{ return brokers.Ssm2i.MakeServerSessionProxy(id, handler, brokers); }) as IServerSession;
			}
			else
			{
				IStub s = ch.GetStub(stubId);
				obj = brokers.Ssm2i.GetServerSessionInstance(s) as IServerSession;
			}
	    	return obj;
		}
	}
}
