namespace Ixvera.IFace.Ssm2i
{
    using System;

    using Ixvera.Proglibs.Ipc2;
    using Ixvera.Proglibs.Dus;

    internal class ModulePowerServerProxy : IModulePowerServer, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        public int StubId { get; }
        /// <summary>
        /// Starts at 1 for the creating reference; ReleaseReferences sends the whole count, so the
        /// remote stub drops all of them at once.
        /// </summary>
        private int mReferenceCount = 1;

        internal ModulePowerServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
			mModuleId = mConnectionHandler.GetModuleId("ssm2i");

        }

        ~ModulePowerServerProxy()
        {
            try
            {
                // ReleaseReferences sets mDisposed first, so a proxy that was already released
                // explicitly sends nothing more from here.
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
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                const int releaseRefMethodId = 16;
                // Room for three ints (stub id, method id, count) plus the one-byte module id: 13
                // bytes.
                ByteStream streamRemoveRef = mConnectionHandler.Allocate(sizeof(int) * 3 + sizeof(byte));
                IntMarshaller.Encode(streamRemoveRef.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(streamRemoveRef.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(streamRemoveRef.Writer, releaseRefMethodId, mConnectionHandler);
                IntMarshaller.Encode(streamRemoveRef.Writer, mReferenceCount, mConnectionHandler);
                ByteStream receivedLast = mConnectionHandler.Send(streamRemoveRef, sendOnly: true);
                mConnectionHandler.Free(receivedLast);
            }
            // Runs whether or not the message could be sent, so the handler drops this proxy in
            // both cases.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public void ModuleStateChanged(ModuleStatus moduleStatus)
        {
            const int functionId = 17;

            // Header of 9 bytes: int stub id, byte module id and int function id, followed by the
            // status payload.
            int sendSize = 9;

            sendSize += ModuleStatusMarshaller.SizeOf(moduleStatus);

            // form query message
            ByteStream message = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
			ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, functionId, mConnectionHandler);

            ModuleStatusMarshaller.Encode(message.Writer, moduleStatus, mConnectionHandler);

            // send query to server
            ByteStream receivedData = mConnectionHandler.Send(message, sendOnly: true);
            mConnectionHandler.Free(receivedData);

            // Keeps the proxy reachable until the send completes, so the finalizer cannot release
            // its remote references in the middle of the call.
            GC.KeepAlive(this);
        }
    }
}
