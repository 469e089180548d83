/*
 * Stands in for a remote IShutdownClient. Each call is packed as stub id, module id byte and
 * method id plus arguments, sent through the shared ConnectionHandler, and the reply stream is
 * freed. References handed out are counted, and the whole count is returned to the remote stub in
 * one message, either from an explicit ReleaseReferences call or from the finalizer.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class ShutdownClientProxy : IShutdownClient, IProxy
    {
        public int StubId { get; }
        bool mDisposed = false;
        /// <summary>
        /// Starts at 1 for the reference that created the proxy. ReleaseReferences sends the whole
        /// count so the remote stub can drop all of them at once.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        internal ShutdownClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
	{
           StubId = stubId;
           mConnectionHandler = connectionHandler;
           mBrokers = brokers;
           mModuleId = mConnectionHandler.GetModuleId("ssm2i");
       }

        ~ShutdownClientProxy()
        {
            try
            {
                // Exceptions are swallowed because one escaping a finalizer would end the process.
                // mDisposed keeps an explicit release from being repeated here.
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
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: 4 for the stub id, 1 for the module id, 4 for the method id and 4 for
                // the reference count.
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, 35, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                ByteStream dummy = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(dummy);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock(this)
            {
                mReferenceCount++;
            }
        }

public void PrepareForShutdown(ShutdownMode mode)
        {
            // 9 header bytes (4 stub id, 1 module id, 4 method id) plus the encoded size of the
            // mode.
            int messageSize = 9;
            messageSize += ShutdownModeMarshaller.SizeOf(mode);
            ByteStream toSend = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, 36, mConnectionHandler);
            ShutdownModeMarshaller.Encode(toSend.Writer, mode, mConnectionHandler);
            ByteStream dummy = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(dummy);
            // Keeps this proxy reachable until the send has finished, so the finalizer cannot
            // release its references in the middle of the call.
            GC.KeepAlive(this);
        }

    }
}
