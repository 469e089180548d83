/*
 * Registers a local ISsmManager as the SSM2I server and opens client connections to it, both
 * through one static Connector instance. Registration records the protocol checksum, the offered
 * module list and a factory that builds the root stub. Connecting sends a connect request
 * addressed to stub 0, decodes the returned ISsmManager proxy and checks the server's version
 * string. The overloads only fill in defaults: no remote access, a null host and a fresh
 * InterfaceBrokers.
 */
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	public class SsmManagerConnector :  Connector
	{
		private const string CLIENT_VERSION = "7.2.1";

		private static SsmManagerConnector sInstance = new SsmManagerConnector();

		public static void RegisterServer(ISsmManager instance)
		{
			RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
		}

		public static void RegisterServer(ISsmManager instance, bool allowRemote)
		{
			RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
		}

		public static void RegisterServerUsingBrokers(ISsmManager instance, IInterfaceBrokers brokers)
		{
			RegisterServerUsingBrokers(instance, false, brokers);
		}

		public static void RegisterServerUsingBrokers(ISsmManager instance, bool allowRemote, IInterfaceBrokers brokers)
		{
			sInstance.SetProtocolChksum("9C82CA2B68C38B167FFEE21FA9ECBBD6");
			List<string> moduleVersions = new List<string>();
			moduleVersions.Add("ssm2i");
			sInstance.RegisterServerImpl("SSM2I", allowRemote, typeof(ISsmManager), instance, (key, id, ch) => {
				return brokers.Ssm2i.MakeSsmManagerStub(key, id, ch, brokers, instance); }, moduleVersions);
		}

		public static void UnregisterServer()
		{
			sInstance.UnregisterServerImpl();
		}

		public static ISsmManager Connect()
		{
			return ConnectUsingBrokers(null, new InterfaceBrokers());
		}

		public static ISsmManager Connect(string host)
		{
			return ConnectUsingBrokers(host, new InterfaceBrokers());
		}

		public static ISsmManager ConnectUsingBrokers(IInterfaceBrokers brokers)
		{
			return ConnectUsingBrokers(null, brokers);
		}

		public static ISsmManager ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
		{
			List<string> requiredModuleVersions = new List<string>();
			requiredModuleVersions.Add("ssm2i");
			ConnectionHandler ch = sInstance.ConnectImpl("SSM2I", host, requiredModuleVersions);
			// The 9 bytes hold the request header: a 4-byte id, a 1-byte module id and a 4-byte
			// function id, matching the three encodes below; both ids are 0 because no stub id is
			// known yet.
			ByteStream toSend = ch.Allocate((int) 9);
			IntMarshaller.Encode(toSend.Writer, 0 /* Id */, ch);
			ByteMarshaller.Encode(toSend.Writer, 0 /* Module Id */, ch);
			IntMarshaller.Encode(toSend.Writer, (int) (FunctionID.SSMMANAGER__CONNECT), ch);
			ByteStream data = ch.Send(toSend, true);
			ISsmManager decodedResult = SsmManagerMarshaller.Decode(data.Reader, ch, brokers);
			string theirVersion = StringMarshaller.Decode(data.Reader, ch);
			ch.Free(data);
			// Compared with the stub's SERVER_VERSION, which the connect reply carries after the
			// ISsmManager id.
			Dus.Assert((theirVersion == CLIENT_VERSION), "Server version differs from client version (" + theirVersion + " != 7.2.1)");
			return decodedResult;
		}

		public static void Disconnect(ISsmManager connectorProxy)
		{
			// Only a proxy returned by Connect works here; a local ISsmManager makes the cast null
			// and the call throws.
			sInstance.DisconnectImpl((connectorProxy as SsmManagerProxy).GetConnectionHandler());
		}
	}
}
