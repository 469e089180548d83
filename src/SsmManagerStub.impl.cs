/*
 * Server-side dispatcher for one local ISsmManager. Receive reads the function id from a request,
 * runs the matching method on Instance and returns a reply buffer sized from the marshalled
 * results. It also answers the connect handshake with its own id and version string. It handles
 * remove-ref by passing the amount to ConnectionHandler.DecreaseStubReferenceCount.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	internal  class SsmManagerStub : IStub
	{
		public int Id { get; }
		public object Key { get; }
		internal ISsmManager Instance { get; }
		private int mReferenceCount = 1;
		private readonly byte mModuleId;
		private readonly ConnectionHandler mConnection;
		private readonly IInterfaceBrokers mBrokers;
		private const string SERVER_VERSION = "7.2.1";

		internal SsmManagerStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISsmManager instance)
		{
			mModuleId = ch.GetModuleId("ssm2i");
			Key = key;
			Id = id;
			mConnection = ch;
			mBrokers = brokers;
			Instance = instance;
		}

		public bool LogCall(int methodId)
		{
			return true;
		}

		public ByteStream Receive(ByteStream data, ConnectionHandler ch)
		{
			ByteStream result = null;
			// The module id byte is read only to move the reader on to the function id.
			ByteMarshaller.Decode(data.Reader, ch);
			int calledMethodId = IntMarshaller.Decode(data.Reader, ch);
			switch ((FunctionID) calledMethodId)
			{
				case FunctionID.SSMMANAGER__CONNECT:
				{
					int dataSize = 0;
					dataSize += SsmManagerMarshaller.SizeOf(Instance);
					dataSize += StringMarshaller.SizeOf(SERVER_VERSION);
					result = ch.Allocate(dataSize);
					// The connect request carries nothing after the function id, so it is freed
					// once the reply buffer exists.
					ch.Free(data);
					SsmManagerMarshaller.Encode(result.Writer, Instance, ch, mBrokers);
					StringMarshaller.Encode(result.Writer, SERVER_VERSION, ch);
					break;
				}
				case FunctionID.SSMMANAGER__REMOVE_REF:
				{
					int amount = IntMarshaller.Decode(data.Reader, ch);
					DecreaseReferenceCountLocked(amount);
					result = ch.Allocate(0);
					ch.Free(data);
					break;
				}
				case FunctionID.SSMMANAGER_GET_SETTINGS_SERVER:
				{
					string name = StringMarshaller.Decode(data.Reader, ch);
					// Arguments are decoded and the request is freed before Instance runs, so the
					// request buffer is not held during the user method.
					ch.Free(data);
					ISettings returnValue = Instance.GetSettingsServer(name);
					int dataSize = 0;
					dataSize += SettingsMarshaller.SizeOf(returnValue);
					result = ch.Allocate(dataSize);
					SettingsMarshaller.Encode(result.Writer, returnValue, ch, mBrokers);
					break;
				}
				case FunctionID.SSMMANAGER_REGISTER_CLIENT:
				{
					string clientName = StringMarshaller.Decode(data.Reader, ch);
					ch.Free(data);
					IServerSession returnValue = Instance.RegisterClient(clientName);
					int dataSize = 0;
					dataSize += ServerSessionMarshaller.SizeOf(returnValue);
					result = ch.Allocate(dataSize);
					ServerSessionMarshaller.Encode(result.Writer, returnValue, ch, mBrokers);
					break;
				}
				default:
				{
					// For an unknown id, result stays null.
					Dus.Fatal("Unsupported method: " + calledMethodId);
					break;
				}
			}
			return result;
		}

		public void IncreaseReferenceCount()
		{
			mReferenceCount++;
		}

		public int DecreaseReferenceCount(int amount)
		{
			// Example: after two increments the count is 3, and a remove-ref of 3 gives 0; any
			// larger amount goes negative and fails the assert.
			mReferenceCount -= amount;
			Dus.Assert(mReferenceCount >= 0, "Negative reference count");
			return mReferenceCount;
		}

		private void DecreaseReferenceCountLocked(int amount)
		{
			mConnection.DecreaseStubReferenceCount(this, amount, typeof (ISsmManager));
		}
	}
}
