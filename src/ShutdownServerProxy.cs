/*
 * Stands in for a remote IShutdownServer. Its only call, ShutdownPrepared, sends a message with no
 * arguments after the stub id, module id byte and method id. References handed out are counted and
 * returned to the stub in one message, from ReleaseReferences or from the finalizer.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class ShutdownServerProxy : IShutdownServer, IProxy
    {
        public int StubId { get; }
        bool mDisposed = false;
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        internal ShutdownServerProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
	{
           StubId = stubId;
           mConnectionHandler = connectionHandler;
           mBrokers = brokers;
           mModuleId = mConnectionHandler.GetModuleId("ssm2i");
       }

        ~ShutdownServerProxy()
        {
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
            }
        }

        public void ReleaseReferences()
        {
            // Set first so the finalizer skips a second release even if the send below throws.
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, 33, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                ByteStream dummy = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(dummy);
            }
            // Runs whether or not the connection is up. When disconnected, no message is sent and
            // only the local registration is dropped.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock(this)
            {
                mReferenceCount++;
            }
        }

public void ShutdownPrepared()
        {
            // Only the 9-byte header: 4 bytes of stub id, 1 of module id and 4 of method id.
            int messageSize = 9;
            ByteStream toSend = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, 34, mConnectionHandler);
            ByteStream dummy = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(dummy);
            // Keeps the proxy from being finalized, and its references released, before the send
            // completes.
            GC.KeepAlive(this);
        }

    }
}
