namespace Ixvera.IFace.Ssm2i
{
    using System;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;

    internal class ServerSessionProxy : IServerSession, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Looked up once by name at construction and written into every outgoing message right
        /// after the stub id.
        /// </summary>
        private byte mModuleId;
        public int StubId { get; }
        /// <summary>
        /// Starts at 1 for the creating reference; it is incremented under lock and sent as a whole
        /// by ReleaseReferences.
        /// </summary>
        private int mReferenceCount = 1;

        internal ServerSessionProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("ssm2i");

        }

        ~ServerSessionProxy()
        {
            try
            {
                // Skips the release when ReleaseReferences already ran, which avoids sending the
                // count twice.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (System.Exception)
            {
                // can't log anything here, as it could lead to a potential crash
                // but ReleaseReferences() theoretically could throw inside a destructor
                // which would then definitely crash
                // since this only happens when we are probably shutting down anyway
                // it's ok
            }
        }

        public void ReleaseReferences()
        {
            // Set before any sending, so a later finalizer run does nothing even if the send below
            // throws.
            mDisposed = true;
            // With no connection, no message is sent, but the proxy is still removed below.
            if (mConnectionHandler.IsConnected)
            {
                // Must agree with FunctionID.SERVERSESSION__REMOVE_REF on the stub side, which
                // reads the count that follows and passes it to DecreaseStubReferenceCount.
                const int releaseRefMethodId = 4;
                // Three ints (stub id, method id, count) plus the module id byte: 13 bytes.
                ByteStream streamRemoveRef = mConnectionHandler.Allocate(sizeof(int) * 3 + sizeof(byte));
                IntMarshaller.Encode(streamRemoveRef.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(streamRemoveRef.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(streamRemoveRef.Writer, releaseRefMethodId, mConnectionHandler);
                IntMarshaller.Encode(streamRemoveRef.Writer, mReferenceCount, mConnectionHandler);
                ByteStream receivedLast = mConnectionHandler.Send(streamRemoveRef, sendOnly: true);
                mConnectionHandler.Free(receivedLast);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Locks on the proxy itself so that concurrent increments are not lost.
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        /// <summary>
        /// Sends the client reference and returns the module power server the remote session
        /// created for it.
        /// </summary>
        public IModulePowerServer RegisterPowerManagement(IModulePowerClient client)
        {
            // Must agree with FunctionID.SERVERSESSION_REGISTER_POWER_MANAGEMENT on the stub side;
            // the other methods pair ids 6 to 15 with their FunctionID members in the same way.
            const int functionId = 5;

            // 9 header bytes: stub id (4), module id (1) and function id (4); the client's
            // marshalled size is added on top.
            int sendSize = 9;

            sendSize += ModulePowerClientMarshaller.SizeOf(client);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            ModulePowerClientMarshaller.Encode(message.Writer, client, mConnectionHandler, mBrokers);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            // A null reply leaves nothing to decode, so the assertion reports it as a lost
            // connection instead of letting Decode fail later.
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterPowerManagement' has a return value or out params!");

            // Reads the stub id written by the stub side and maps it through
            // ModulePowerServerMarshaller.Decode, which yields a proxy when this handler is not
            // the server side.
            IModulePowerServer result = ModulePowerServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            // Freed only after decoding, since the result is read out of this buffer.
            mConnectionHandler.Free(receivedData);

            // Keeps the client object reachable until the reply is processed, so it cannot be
            // collected while the remote side is registering it.
            GC.KeepAlive(client);
            // Keeps this proxy reachable until the call finishes, so its finalizer cannot send the
            // remove-ref message mid-call.
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Same exchange as RegisterPowerManagement with function id 6: the power state client goes
        /// out and an IPowerStateServer reference comes back.
        /// </summary>
        public IPowerStateServer RegisterSystemPowerState(IPowerStateClient client)
        {
            const int functionId = 6;

            int sendSize = 9;

            sendSize += PowerStateClientMarshaller.SizeOf(client);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            PowerStateClientMarshaller.Encode(message.Writer, client, mConnectionHandler, mBrokers);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            // Each Register method needs a reply to decode, hence the same null check in each of
            // them.
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterSystemPowerState' has a return value or out params!");

            IPowerStateServer result = PowerStateServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(client);
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Function id 7: registers a system mode client and returns the system mode server
        /// reference decoded from the reply.
        /// </summary>
        public ISystemModeServer RegisterSystemMode(ISystemModeClient client)
        {
            const int functionId = 7;

            int sendSize = 9;

            sendSize += SystemModeClientMarshaller.SizeOf(client);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            SystemModeClientMarshaller.Encode(message.Writer, client, mConnectionHandler, mBrokers);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterSystemMode' has a return value or out params!");

            ISystemModeServer result = SystemModeServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(client);
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Function id 8: registers a shutdown client and returns the shutdown server reference
        /// decoded from the reply.
        /// </summary>
        public IShutdownServer RegisterPrepareShutdown(IShutdownClient client)
        {
            const int functionId = 8;

            int sendSize = 9;

            sendSize += ShutdownClientMarshaller.SizeOf(client);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            ShutdownClientMarshaller.Encode(message.Writer, client, mConnectionHandler, mBrokers);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterPrepareShutdown' has a return value or out params!");

            IShutdownServer result = ShutdownServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(client);
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Function id 9 takes no argument, so the message is the 9-byte header alone; the reply
        /// still carries a server reference.
        /// </summary>
        public ISystemBehaviorServer RegisterSystemBehavior()
        {
            const int functionId = 9;

            int sendSize = 9;

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterSystemBehavior' has a return value or out params!");

            // Decoded from the reply like the other Register calls, even though no client was
            // sent.
            ISystemBehaviorServer result = SystemBehaviorServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            mConnectionHandler.Free(receivedData);

            // Only this proxy needs keeping alive, since no client object is passed.
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Function id 10 has no argument and no result; the reply buffer is freed without being
        /// read.
        /// </summary>
        public void ToggleSystemPowerStatus()
        {
            const int functionId = 10;

            int sendSize = 9;


            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);


            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Function id 11: sends the requested system mode after the header; nothing is returned.
        /// </summary>
        public void SystemModeRequest(SystemMode requestedSystemMode)
        {
            const int functionId = 11;

            int sendSize = 9;

            sendSize += SystemModeMarshaller.SizeOf(requestedSystemMode);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            SystemModeMarshaller.Encode(message.Writer, requestedSystemMode, mConnectionHandler);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Function id 12: sends the requested shutdown mode after the header; nothing is returned.
        /// </summary>
        public void ShutdownRequest(ShutdownMode requestedShutdownMode)
        {
            const int functionId = 12;

            int sendSize = 9;

            sendSize += ShutdownModeMarshaller.SizeOf(requestedShutdownMode);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            ShutdownModeMarshaller.Encode(message.Writer, requestedShutdownMode, mConnectionHandler);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Function id 13: header only, with no result.
        /// </summary>
        public void RequestRebootRegardlessOfJobInQueue()
        {
            const int functionId = 13;

            int sendSize = 9;


            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);


            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(this);
        }
        /// <summary>
        /// Function id 14: registers a power saver client and returns the power saver server
        /// reference from the reply.
        /// </summary>
        public IPowerSaverServer RegisterPowerSaver(IPowerSaverClient client)
        {
            const int functionId = 14;

            int sendSize = 9;

            sendSize += PowerSaverClientMarshaller.SizeOf(client);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            PowerSaverClientMarshaller.Encode(message.Writer, client, mConnectionHandler, mBrokers);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            Dus.Assert(receivedData != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterPowerSaver' has a return value or out params!");

            // As with the other Register calls, the returned stub id becomes a reference through
            // the marshaller of the returned interface.
            IPowerSaverServer result = PowerSaverServerMarshaller.Decode(receivedData.Reader, mConnectionHandler, mBrokers);

            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(client);
            GC.KeepAlive(this);

            return result;
        }
        /// <summary>
        /// Function id 15: header only and no result, so the session to act on is identified only
        /// by the stub id in the header.
        /// </summary>
        public void UnregisterClient()
        {
            const int functionId = 15;

            int sendSize = 9;


            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);


            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            GC.KeepAlive(this);
        }
    }
}
