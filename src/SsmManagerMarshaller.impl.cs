/*
 * Carries an ISsmManager over the connection as its 4-byte id. Both the connect reply and returned
 * managers go through here. A client writes the stub id of its proxy and turns ids it receives
 * into proxies. A server writes the id of the stub it finds or creates for the local object and
 * maps ids it receives back to that stub's instance.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	public static class SsmManagerMarshaller
	{
		public static int SizeOf(ISsmManager value)
		{
			return 4; // An object is passed over as its id.
		}

		public static void Encode(BinaryWriter toSend, ISsmManager ssmManager, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			if (!ch.IsServer)
			{
				IProxy p = ssmManager as IProxy;
				toSend.Write(p.StubId);
				return;
			}
			IStub s = ch.GetOrCreateStub(ssmManager, typeof(ISsmManager), delegate(object key, int id, ConnectionHandler handler)
				{ return brokers.Ssm2i.MakeSsmManagerStub(key, id, handler, brokers, ssmManager); } );
			toSend.Write(s.Id);
		}

		public static ISsmManager Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
		{
			ISsmManager obj = null;
			int stubId = data.ReadInt32();
			if (!ch.IsServer)
			{
				obj = ch.GetOrCreateProxy(stubId, (int id, ConnectionHandler handler) =>
					{ return brokers.Ssm2i.MakeSsmManagerProxy(id, handler, brokers); }) as ISsmManager;
			}
			else
			{
				IStub s = ch.GetStub(stubId);
				obj = brokers.Ssm2i.GetSsmManagerInstance(s) as ISsmManager;
			}
	    	return obj;
		}
	}
}
