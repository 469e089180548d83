/*
 * Stands in, on the server side, for a remote ISystemModeClient with two calls, PrepareModuleMode
 * and SystemModeChanged. Each sends a SystemMode argument after a header of stub id, module id
 * byte and method id. Messages go through the shared ConnectionHandler, and the reply stream is
 * freed unread. References handed out are counted and returned to the remote stub in a single
 * message, either when ReleaseReferences is called or from the finalizer.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
 using Ixvera.Proglibs.Common;
namespace Ixvera.IFace.Ssm2i
{
    internal class SystemModeClientProxy : ISystemModeClient, IProxy
    {
        public int StubId { get; }
        /// <summary>
        /// Prevents a double release: ReleaseReferences sets it and the finalizer checks it.
        /// </summary>
        bool mDisposed = false;
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        byte mModuleId;

        internal SystemModeClientProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
	{
           StubId = stubId;
           mConnectionHandler = connectionHandler;
           mBrokers = brokers;
           mModuleId = mConnectionHandler.GetModuleId("ssm2i");
       }

        ~SystemModeClientProxy()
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
            mDisposed = true;
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: the 9-byte header plus the 4-byte count of references for the stub to
                // drop.
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, 30, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                ByteStream dummy = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(dummy);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // Guards the increment with a lock on the proxy itself. ReleaseReferences reads the
            // count without taking this lock.
            lock(this)
            {
                mReferenceCount++;
            }
        }

public void PrepareModuleMode(SystemMode moduleMode)
        {
            // Example: if SystemModeMarshaller.SizeOf returns n, the buffer is 9 + n bytes,
            // matching the header plus the encoded mode.
            int messageSize = 9;
            messageSize += SystemModeMarshaller.SizeOf(moduleMode);
            ByteStream toSend = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, 31, mConnectionHandler);
            SystemModeMarshaller.Encode(toSend.Writer, moduleMode, mConnectionHandler);
            ByteStream dummy = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(dummy);
            GC.KeepAlive(this);
        }

public void SystemModeChanged(SystemMode systemMode)
        {
            // Same layout as PrepareModuleMode; only the method id written differs.
            int messageSize = 9;
            messageSize += SystemModeMarshaller.SizeOf(systemMode);
            ByteStream toSend = mConnectionHandler.Allocate(messageSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, 32, mConnectionHandler);
            SystemModeMarshaller.Encode(toSend.Writer, systemMode, mConnectionHandler);
            ByteStream dummy = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(dummy);
            // Prevents finalization, and with it ReleaseReferences, while the call is still using
            // this proxy.
            GC.KeepAlive(this);
        }

    }
}
