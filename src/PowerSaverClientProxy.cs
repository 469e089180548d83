/*
 * Stands in for a power-saver client that lives across the connection. Each interface call is sent
 * as a request made of the stub id, the module id byte and the function id, and the call waits for
 * the reply. Remote references are counted locally and returned to the stub in one remove-ref
 * message, either from an explicit ReleaseReferences or from the finalizer.
 */
using System;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Ssm2i
{
    internal class PowerSaverClientProxy : IPowerSaverClient, IProxy
    {
        private bool mDisposed = false;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private Byte mModuleId;

        public int StubId { get; }

        /// <summary>
        /// Starts at 1 for the reference the proxy was created with. For example, after two
        /// IncreaseReferenceCount calls the release message sends 3.
        /// </summary>
        private Int32 mReferenceCount = 1;

        internal PowerSaverClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            this.StubId = stubId;
            this.mConnectionHandler = connectionHandler;
            this.mBrokers = brokers;
            this.mModuleId = mConnectionHandler.GetModuleId("ssm2i");
        }

        ~PowerSaverClientProxy()
        {
            try
            {
                // ReleaseReferences sets mDisposed, so an explicit release keeps the finalizer
                // from sending a second remove-ref. An exception escaping a finalizer would end
                // the process, so it is swallowed.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (System.Exception)
            {
                return;
            }   
        }

        public void ReleaseReferences()
        {
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: 4 for the stub id, 1 for the module id, 4 for the function id and 4
                // for the count. The message goes out only while connected, but the proxy is
                // removed from the handler either way.
                ByteStream msg = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(msg.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(msg.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, (int)FunctionID.POWERSAVERCLIENT__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(msg.Writer, mReferenceCount, mConnectionHandler);
                ByteStream ret__ = mConnectionHandler.Send(msg, true);
                mConnectionHandler.Free(ret__);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this)
            {
                ++mReferenceCount;
            }
        }

        public void EnterPowersavingMode()
        {
            int size = 9;

            ByteStream message = mConnectionHandler.Allocate(size);
            IntMarshaller.Encode(message.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(message.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(message.Writer, (int)FunctionID.POWERSAVERCLIENT_ENTER_POWERSAVING_MODE, mConnectionHandler);

            ByteStream ret__ = mConnectionHandler.Send(message, true);
            mConnectionHandler.Free(ret__);

            // Keeps the proxy reachable until the reply is back, so the finalizer cannot release
            // the remote stub in the middle of the call.
            GC.KeepAlive(this);
        }
    }
}
