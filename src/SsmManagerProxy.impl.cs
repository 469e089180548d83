using System;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
	internal  class SsmManagerProxy : ISsmManager, IProxy
	{
		public int StubId { get; }
		/// <summary>
		/// Starts at 1 for the reference that created the proxy; IncreaseReferenceCount adds one
		/// under a lock, and the total is sent in the remove-ref message.
		/// </summary>
		private int mReferenceCount = 1;
		private bool mDisposed;
		private ConnectionHandler mConnectionHandler;
		private readonly IInterfaceBrokers mBrokers;
		private readonly byte mModuleId;

		internal SsmManagerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
		{
			StubId = stubId;
			mConnectionHandler = connectionHandler;
			mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("ssm2i");
		}

		/// <summary>
		/// Runs on the finalizer thread, so any exception from the send is swallowed; mDisposed
		/// stops a second release after an explicit ReleaseReferences call.
		/// </summary>
		~SsmManagerProxy()
		{
			try
			{
				if (!mDisposed)
				{
					ReleaseReferences();
				}
			}
			catch (Exception) { }
		}

		public void ReleaseReferences()
		{
			// Set first, so the finalizer skips this proxy even if the send below throws.
			mDisposed = true;

			if (mConnectionHandler.IsConnected)
			{
				// 13 bytes: the 9-byte header plus the 4-byte reference count; with a count of 2,
				// the server subtracts 2 in one call.
				ByteStream data = mConnectionHandler.Allocate(13);
				IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
				ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
				IntMarshaller.Encode(data.Writer, (int) (FunctionID.SSMMANAGER__REMOVE_REF), mConnectionHandler);
				IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
				ByteStream result = mConnectionHandler.Send(data, true);
				mConnectionHandler.Free(result);
			}

			mConnectionHandler.RemoveProxy(StubId);
		}

		public void IncreaseReferenceCount()
		{
			lock (this)
			{
				mReferenceCount++;
			}
		}

		public ConnectionHandler GetConnectionHandler()
		{
			return mConnectionHandler;
		}

		/// <summary>
		/// Returns the settings proxy with the supplied name.
		/// </summary>
		public ISettings GetSettingsServer(string name)
		{
			// The header takes 4 + 1 + 4 bytes, and the string's marshalled size is added to it.
			int dataSize = 9;
			dataSize += StringMarshaller.SizeOf(name);
			ByteStream data = mConnectionHandler.Allocate(dataSize);
			IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(data.Writer, (int) (FunctionID.SSMMANAGER_GET_SETTINGS_SERVER), mConnectionHandler);
			StringMarshaller.Encode(data.Writer, name, mConnectionHandler);
			ByteStream result = mConnectionHandler.Send(data, true);
			Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'SsmManager.GetSettingsServer' has a return value or out params!");
			ISettings decodedResult = SettingsMarshaller.Decode(result.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(result);
			// Keeps the proxy reachable until the reply is decoded, so its finalizer cannot send
			// remove-ref in the middle of the call.
			GC.KeepAlive(this);
			return decodedResult;
		}

		/// <summary>
		/// Register a new client and returns the created server session.
		/// </summary>
		public IServerSession RegisterClient(string clientName)
		{
			int dataSize = 9;
			dataSize += StringMarshaller.SizeOf(clientName);
			ByteStream data = mConnectionHandler.Allocate(dataSize);
			IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
			IntMarshaller.Encode(data.Writer, (int) (FunctionID.SSMMANAGER_REGISTER_CLIENT), mConnectionHandler);
			StringMarshaller.Encode(data.Writer, clientName, mConnectionHandler);
			ByteStream result = mConnectionHandler.Send(data, true);
			Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'SsmManager.RegisterClient' has a return value or out params!");
			IServerSession decodedResult = ServerSessionMarshaller.Decode(result.Reader, mConnectionHandler, mBrokers);
			mConnectionHandler.Free(result);
			GC.KeepAlive(this);
			return decodedResult;
		}
	}
}
